using System;

namespace StandardHelper.Enum
{
    public enum NerpAppType
    {
        [NerpAppTypeDescriptor(ProcessName = "NerpDashboardServer", ServiceName = "NerpDashboardServer.exe")]
        NerpDashboardServer = 0,
        [NerpAppTypeDescriptor(ProcessName = "NerpDashboardClient", FileName = "NerpDashboardClient.exe")]
        NerpDashboardClient = 1,
        [NerpAppTypeDescriptor(ProcessName = "NerpCashGestioneCassaServer", ServiceName = "NerpCashGestioneCassaServer.exe")]
        NerpCashGestioneCassaServer = 2,
        [NerpAppTypeDescriptor(ProcessName = "UpdateServer", ServiceName = "UpdateServer.exe")]
        UpdateServer = 3
    }

    /// <summary>
    /// How an app runs: its process name, and the program (FileName) or the service's exe (ServiceName) that starts it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class NerpAppTypeDescriptorAttribute : Attribute
    {
        public string ProcessName { get; set; }
        public string FileName { get; set; }
        public string ServiceName { get; set; }
    }
}
