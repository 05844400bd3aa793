/*
 * Makes sure a Windows service exists and is running by launching sc.exe as child processes. Start
 * queries the service, creates it only when the query exits non-zero, then starts it. Create and
 * start failures become exceptions naming the verb and the exit code.
 */
using System;
using System.Diagnostics;

namespace Common.Helper
{
    /// <summary>
    /// A Windows service, installed and started through Windows' service control program sc.exe.
    /// </summary>
    public class ServiceManager
    {
        private readonly string _servicePath;
        private readonly string _serviceName;
        private readonly string _displayName;

        public ServiceManager(string servicePath, string serviceName, string displayName)
        {
            _servicePath = servicePath;
            _serviceName = serviceName;
            _displayName = displayName;
        }

        /// <summary>
        /// Installs the service when it isn't installed, then starts it.
        /// </summary>
        public void Start()
        {
            // Any non-zero query exit counts as not installed; an existing service keeps its
            // registered path and display name.
            if (sc("query", _serviceName) != 0)
            {
                checkSc(sc("create", _serviceName, "binPath=", _servicePath, "DisplayName=", _displayName, "start=", "auto"), "create");
            }
            checkSc(sc("start", _serviceName), "start");
        }

        private void checkSc(int exitCode, string verb)
        {
            if (exitCode != 0)
            {
                throw new Exception($"sc.exe {verb} {_serviceName} failed with exit code {exitCode}");
            }
        }

        private static int sc(params string[] args)
        {
            // Output isn't redirected, so sc's own messages appear on the console; WaitForExit has
            // no timeout.
            var startInfo = new ProcessStartInfo("sc.exe") { UseShellExecute = false };
            foreach (var arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
