namespace DbManager.DbOperatons.DbDashboardUpdate
{
    /// <summary>
    /// One published update of an app: a PowerShell script, a SQL script or a folder of files on the FTP server.
    /// </summary>
    public class UpdateHistory
    {
        public long ID { get; set; }
        public int NerpAppType { get; set; }
        public int Version { get; set; }
        public int UpdateType { get; set; }
        public string PowershellCommand { get; set; }
        public string SQLCommand { get; set; }
        public string UpdateFolder { get; set; }
    }
}
