/*
 * Applies staged updates to several application types and restarts what it stopped. At start it
 * reads JSON descriptors (*.nerpCfg) from a checker folder on the executable's drive. It then
 * collects every Upd_* subfolder under each application's folder and, after the user confirms,
 * applies them in a fixed order of application types. Each update folder is processed in four
 * steps: ScriptPS scripts run through pwsh, SqlStruct then SqlData scripts are split on GO lines
 * and run against the dashboard or cash database, and Files are copied over the application's
 * directory after its process is killed. A polling path, startChecker, builds those folders from
 * UpdateHistory rows and FTP downloads, writing temp_ folders first and renaming them to Upd_ when
 * complete.
 */
using Common;
using Common.Enum;
using Common.GlobalProperties;
using Common.Helper;
using DbCashManager;
using DbManager.DbOperatons;
using DbManager.DbOperatons.DbDashboardUpdate;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using StandardHelper.Enum;
using ServiceStack;
using ServiceStack.Text;
using StandardHelper.Models.Internal;

namespace UpdateConsole
{
    class Program
    {
        /// <summary>
        /// Matches a line holding only GO, in any case and with optional surrounding whitespace;
        /// Multiline makes ^ and $ apply to each line, so "A\nGO\nB" splits into "A" and "B" while
        /// a GO inside other text on a line does not split.
        /// </summary>
        static readonly Regex _goBatchSeparator = new Regex(@"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);

        private const string _usernameFtp = "UpdateConsole";
        /// <summary>
        /// Read from AppSettings on every access, so a config change reaches the next FTP download
        /// without a restart.
        /// </summary>
        private static string _pswFtp => ConfigurationManager.AppSettings["FtpPassword"];
        private const string _ftpServerBase = "ftp://203.0.113.10:21/FtpServer";
        private const string _CashDbName = "NerpCash";



        /// <summary>
        /// Loop condition of startChecker; volatile so a write from another thread is seen by the
        /// polling loop.
        /// </summary>
        private static volatile bool _continue;

        /// <summary>
        /// Root holding the *.nerpCfg descriptors, one subfolder per application type with its
        /// temp_/Upd_ folders, and a {app}.nerpUpdID file per type storing the highest
        /// UpdateHistory ID already fetched.
        /// </summary>
        private static string _checkerPath;
        /// <summary>
        /// One descriptor per application type; when two files declare the same type, the one read
        /// last wins through AddOrUpdate.
        /// </summary>
        private static ConcurrentDictionary<NerpAppType, ServiceUpdateModel> _nerpAppToUpdate;
        /// <summary>
        /// Pairs of application type and Upd_ folder path, rebuilt on each checkPendingUpdate call
        /// and consumed by doUpdate.
        /// </summary>
        private static List<(NerpAppType, string)> _updateToDo;

        /// <summary>
        /// Types whose processes killProcess stopped in this run; each type is added once, so
        /// resumeProcesses restarts it once.
        /// </summary>
        private static List<NerpAppType> _killedProcess;

        /// <summary>
        /// Runs init, then checkPendingUpdate, then doUpdate only after a yes answer, and finally
        /// resumeProcesses after Enter; the resume step runs even when the update is declined or
        /// fails, restarting only what was actually killed.
        /// </summary>
        static void Main(string[] args)
        {


            System.Console.WriteLine($"Update Console v{GlobalConstString.UpdateConsoleVersion}");
            System.Console.WriteLine($"Init Console...");

            init();

            System.Console.WriteLine($"Check Pending Update...");
            // checkPendingUpdate returns bool?, so null (an error while scanning) lands in default
            // and nothing is applied.
            switch (checkPendingUpdate())
            {
                case true:
                    System.Console.WriteLine($"Are available {_updateToDo.Count} to do. Do you want continue?");
                    System.Console.Write($"Y/N?");
                    // The answer is trimmed and lowercased, so " Yes" or "y" both start the
                    // update; anything else aborts.
                    if (System.Console.ReadLine().ToLower().Trim().StartsWith("y"))
                    {
                        System.Console.WriteLine($"Update started.");
                        doUpdate();
                    }
                    else
                    {
                        System.Console.WriteLine($"Update abort.");
                    }
                    break;
                case false:
                    System.Console.WriteLine($"Update to do not found.");
                    break;
                default:
                    break;
            }

            System.Console.WriteLine($"Press a enter for exit and resume app and service...");
            System.Console.ReadLine();
            resumeProcesses();
        }

        #region Test

        /// <summary>
        /// Prepares state for the polling path: dashboard-update database, a fixed checker folder
        /// on C:, and _continue set so startChecker loops. Any exception is only printed, leaving
        /// later steps to run with whatever was set.
        /// </summary>
        private static void initTest()
        {
            try
            {
                _nerpAppToUpdate = new ConcurrentDictionary<NerpAppType, ServiceUpdateModel>();

                Common.Helper.ZZZHelper.InitZZZ();
                ServiceStack.Licensing.RegisterLicense("<SERVICESTACK_LICENSE_KEY>");
                DbManager.DbOperatons.DbDashboardUpdate.Entities.Init(
                            GlobalStaticMethods.AddressDbDashL,
                            GlobalStaticMethods.UserDbDashL,
                            GlobalStaticMethods.PswDbDashL, GlobalStaticMethods.ServerDbNameDashL);
                GlobalServerProperty.Instance().UpdateConsoleBasePath = Path.GetDirectoryName(
                    Assembly.GetEntryAssembly().Location);

                _checkerPath = "C:\\Nerp\\NerpUpdateChecker";
                Directory.CreateDirectory(_checkerPath);

                GlobalServerProperty.Instance().UpdateConsoleVersion = GlobalConstString.UpdateConsoleVersion;

                _continue = true;
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Every 60 seconds rereads descriptors and pulls new updates; the sleep sits in finally so
        /// a failed round also waits before retrying, and errors go to the Error extension instead
        /// of ending the loop.
        /// </summary>
        private static void startChecker()
        {
            while (_continue)
            {
                try
                {
                    checkAppToUpdate();
                    checkUpdateFromServer();
                }
                catch (Exception ex)
                {
                    ex.Error();
                }
                finally
                {
                    Thread.Sleep(60 * 1000);
                }
            }
        }

        /// <summary>
        /// Deserializes each *.nerpCfg into a ServiceUpdateModel; a file that fails to read or
        /// parse is logged and skipped, and one that yields null is ignored. Entries are only added
        /// or replaced, never removed, so a deleted descriptor stays known until the process
        /// restarts.
        /// </summary>
        private static void checkAppToUpdate()
        {
            try
            {
                foreach (var file in Directory.GetFiles(_checkerPath, "*.nerpCfg"))
                {
                    try
                    {
                        var serviceUpdateModel = JsonSerializer.DeserializeFromString(File.ReadAllText(file), typeof(ServiceUpdateModel)) as ServiceUpdateModel;
                        if (serviceUpdateModel != null)
                        {
                            _nerpAppToUpdate.AddOrUpdate(serviceUpdateModel.NerpAppType, serviceUpdateModel, (k, v) =>
                            {
                                return serviceUpdateModel;
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.Error();
                    }
                }
            }
            catch (Exception ex)
            {

                // Errors listing the folder itself reach the caller; from init they end up printed
                // to standard error.
                throw ex;
            }
        }

        /// <summary>
        /// For each known application, fetches UpdateHistory rows newer than both the descriptor's
        /// Version and the stored max ID, then lays out one folder per row. Software, SqlStruct,
        /// SqlData and Files rows are handled in that order, each raising maxID. After all folders
        /// are written they are renamed temp_ to Upd_ in ID order and the new maxID is saved, so
        /// the next poll skips them.
        /// </summary>
        private static void checkUpdateFromServer()
        {
            foreach (var appToUpdate in _nerpAppToUpdate)
            {
                long maxID = 0;
                var lastUpdatePath = Path.Combine(_checkerPath, $"{appToUpdate.Key}.nerpUpdID");
                if (File.Exists(lastUpdatePath))
                {
                    // A missing or unparsable ID file leaves maxID at 0, so every row above the
                    // descriptor's version is fetched again.
                    long.TryParse(File.ReadAllText(lastUpdatePath), out maxID);
                }
                UpdateHistory[] updateHistories = null;

                using (var db = new DbManager.DbOperatons.DbDashboardUpdate.Entities(true, 60))
                {
                    // ToArray yields an empty array rather than null when nothing matches, so the
                    // block below still runs and rewrites the ID file with the unchanged value.
                    updateHistories = db.UpdateHistory.AsNoTracking().Where(w => w.NerpAppType == (int)appToUpdate.Value.NerpAppType && w.Version > appToUpdate.Value.Version && w.ID > maxID).ToArray();
                }

                if (updateHistories != null)
                {
                    var currDir = Path.Combine(_checkerPath, appToUpdate.Key.ToString());
                    Directory.CreateDirectory(currDir);

                    var tempDirs = new Dictionary<long, string>();


                    // Software rows carry PowerShell text saved as ScriptPS_00042.ps1 for ID 42;
                    // the five-digit padding keeps name order equal to ID order up to 99999, which
                    // executeScriptPS relies on when it sorts by path.
                    foreach (var item in updateHistories.Where(w => w.UpdateType == (int)UpdateType.Software))
                    {
                        if (item.ID > maxID)
                        {
                            maxID = item.ID;
                        }
                        var tempDir = getOrAddTempDir(tempDirs, item, currDir);

                        var localDirPS = Path.Combine(tempDir, "ScriptPS");
                        Directory.CreateDirectory(localDirPS);

                        File.WriteAllText(Path.Combine(localDirPS, $"ScriptPS_{item.ID.ToString().PadLeft(5, '0')}.ps1"), item.PowershellCommand);
                    }

                    foreach (var item in updateHistories.Where(w => w.UpdateType == (int)UpdateType.SqlStructure))
                    {
                        if (item.ID > maxID)
                        {
                            maxID = item.ID;
                        }
                        var tempDir = getOrAddTempDir(tempDirs, item, currDir);

                        var localDirSqlStruct = Path.Combine(tempDir, "SqlStruct");
                        Directory.CreateDirectory(localDirSqlStruct);

                        File.WriteAllText(Path.Combine(localDirSqlStruct, $"SqlStruct_{item.ID.ToString().PadLeft(5, '0')}.sql"), item.SQLCommand);
                    }

                    foreach (var item in updateHistories.Where(w => w.UpdateType == (int)UpdateType.SqlData))
                    {
                        if (item.ID > maxID)
                        {
                            maxID = item.ID;
                        }
                        var tempDir = getOrAddTempDir(tempDirs, item, currDir);

                        var localDirSqlData = Path.Combine(tempDir, "SqlData");
                        Directory.CreateDirectory(localDirSqlData);


                        File.WriteAllText(Path.Combine(localDirSqlData, $"SqlData_{item.ID.ToString().PadLeft(5, '0')}.sql"), item.SQLCommand);
                    }

                    foreach (var item in updateHistories.Where(w => w.UpdateType == (int)UpdateType.Files))
                    {
                        if (item.ID > maxID)
                        {
                            maxID = item.ID;
                        }
                        var tempDir = getOrAddTempDir(tempDirs, item, currDir);
                        tempDir = Path.Combine(tempDir, "Files");
                        Directory.CreateDirectory(tempDir);
                        // Files rows have no inline content; the whole FTP folder named by
                        // UpdateFolder is downloaded into the Files subfolder.
                        FtpHelper.DownloadFtpDirectory($"{_ftpServerBase}/{item.UpdateFolder}", new NetworkCredential(_usernameFtp, _pswFtp), tempDir);
                    }
                    // Renaming only after every row is written means checkPendingUpdate, which
                    // looks for Upd_*, never sees a half-built folder. If an Upd_ folder of the
                    // same name already exists, the temp_ folder is left where it is.
                    foreach (var item in tempDirs.OrderBy(o => o.Key))
                    {
                        var tempDir = item.Value;
                        var rDir = tempDir.Replace("temp_", "Upd_");
                        if (!Directory.Exists(rDir))
                        {
                            Directory.Move(tempDir, rDir);
                        }
                    }

                    // Written last, so an exception earlier in this round leaves the old ID and
                    // the same rows are fetched again on the next poll.
                    File.WriteAllText(lastUpdatePath, maxID.ToString());
                }
            }

        }

        /// <summary>
        /// Returns the same temp folder path for every call with one UpdateHistory ID, e.g. ID 42
        /// with Version 7 maps to currDir\temp_00042_00007; it only computes the path, and callers
        /// create the subfolders they need.
        /// </summary>
        private static string getOrAddTempDir(Dictionary<long, string> tempDirs, UpdateHistory updateHistory, string currDir)
        {
            if (!tempDirs.ContainsKey(updateHistory.ID))
            {
                tempDirs.Add(updateHistory.ID, Path.Combine(currDir, $"temp_{updateHistory.ID.ToString().PadLeft(5, '0')}_{updateHistory.Version.ToString().PadLeft(5, '0')}"));
            }

            return tempDirs[updateHistory.ID];
        }
        #endregion
        /// <summary>
        /// Sets up shared state, both database contexts (address from AppSettings or localhost) and
        /// the checker folder, then loads descriptors. Exceptions are printed and swallowed, so
        /// Main continues with whatever state was set before the failure.
        /// </summary>
        private static void init()
        {
            try
            {
                _killedProcess = new List<NerpAppType>();
                _nerpAppToUpdate = new ConcurrentDictionary<NerpAppType, ServiceUpdateModel>();

                Common.Helper.ZZZHelper.InitZZZ();
                ServiceStack.Licensing.RegisterLicense("<SERVICESTACK_LICENSE_KEY>");

                DatabaseEntities.Init(ConfigurationManager.AppSettings["AddressDb"] ?? @"localhost",
                    GlobalStaticMethods.UserDb,
                    GlobalStaticMethods.PswDb, GlobalStaticMethods.ServerDbName);

                NerpCashEntities.Init(ConfigurationManager.AppSettings["AddressDb"] ?? @"localhost",
                    GlobalStaticMethods.UserDb,
                    GlobalStaticMethods.PswDb, GlobalStaticMethods.CashDbName);

                GlobalServerProperty.Instance().UpdateConsoleBasePath = Path.GetDirectoryName(
                    Assembly.GetEntryAssembly().Location);

                // The checker folder sits on the same drive as the executable: a base path of
                // D:\Tools\Updater gives D:\Nerp\NerpUpdateChecker.
                _checkerPath = $"{GlobalServerProperty.Instance().UpdateConsoleBasePath.Trim().Substring(0, 1)}:\\Nerp\\NerpUpdateChecker";
                Directory.CreateDirectory(_checkerPath);

                GlobalServerProperty.Instance().UpdateConsoleVersion = GlobalConstString.UpdateConsoleVersion;

                checkAppToUpdate();

            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Lists {checker}\{app}\Upd_* for every known application; an application without its
        /// folder adds nothing. Returns true or false for whether any folder was found, or null
        /// when scanning throws.
        /// </summary>
        private static bool? checkPendingUpdate()
        {
            try
            {
                _updateToDo = new List<(NerpAppType, string)>();

                foreach (var appToUpdate in _nerpAppToUpdate)
                {
                    var currdir = Path.Combine(_checkerPath, appToUpdate.Key.ToString());
                    var appDirToUpdate = Directory.Exists(currdir) ? Directory.GetDirectories(currdir, "Upd_*") : new string[0];

                    foreach (var updateDirPath in appDirToUpdate)
                    {
                        _updateToDo.Add((appToUpdate.Key, updateDirPath));
                    }
                }

                return _updateToDo.Any();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"Error on check pending update:");
                System.Console.WriteLine($"{ex.Message}");
                return default;
            }
        }

        /// <summary>
        /// Applies updates in four passes: dashboard server, dashboard client, cash server, then
        /// UpdateServer; other types in _updateToDo are not applied here. Within a pass, folders
        /// sort by path, which follows the padded ID. A folder is deleted only after processUpdate
        /// returns, so an exception stops the run with the failing folder and every later one left
        /// in place, while earlier ones are already gone.
        /// </summary>
        private static void doUpdate()
        {
            try
            {

                foreach (var update in _updateToDo.Where(w => w.Item1 == NerpAppType.NerpDashboardServer).OrderBy(o => o.Item2))
                {
                    processUpdate(update);
                    Directory.Delete(update.Item2, true);
                    System.Console.WriteLine($"Execute Server Update {update.Item2}");
                }

                foreach (var update in _updateToDo.Where(w => w.Item1 == NerpAppType.NerpDashboardClient).OrderBy(o => o.Item2))
                {
                    processUpdate(update);
                    Directory.Delete(update.Item2, true);
                    System.Console.WriteLine($"Execute Client Update {update.Item2}");
                }

                foreach (var update in _updateToDo.Where(w => w.Item1 == NerpAppType.NerpCashGestioneCassaServer).OrderBy(o => o.Item2))
                {
                    processUpdate(update);
                    Directory.Delete(update.Item2, true);
                    System.Console.WriteLine($"Execute Cash Update {update.Item2}");
                }


                foreach (var update in _updateToDo.Where(w => w.Item1 == NerpAppType.UpdateServer).OrderBy(o => o.Item2))
                {
                    processUpdate(update);
                    Directory.Delete(update.Item2, true);
                    System.Console.WriteLine($"Execute UpdateServer Update {update.Item2}");
                }

            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"ERROR: {ex.Message}");
            }
        }

        /// <summary>
        /// Maps each subfolder by lowercased name so matching ignores case, then runs scripts,
        /// schema SQL, data SQL and file copies in that fixed order; subfolders with other names
        /// are ignored and missing ones are skipped.
        /// </summary>
        private static void processUpdate((NerpAppType, string) update)
        {
            var dirs = Directory.GetDirectories(update.Item2);
            var subDirs = new Dictionary<string, string>();

            foreach (var dir in dirs)
            {
                var dirInfo = new DirectoryInfo(dir);
                subDirs.Add(dirInfo.Name.ToLower(), dirInfo.FullName);
            }

            var dirToProcess = default(string);
            if (subDirs.TryGetValue("ScriptPS".ToLower(), out dirToProcess))
            {
                executeScriptPS(dirToProcess, update.Item1);
            }

            if (subDirs.TryGetValue("SqlStruct".ToLower(), out dirToProcess))
            {
                executeSqlStruct(dirToProcess, update.Item1);
            }

            if (subDirs.TryGetValue("SqlData".ToLower(), out dirToProcess))
            {
                executeSqlData(dirToProcess, update.Item1);
            }

            if (subDirs.TryGetValue("Files".ToLower(), out dirToProcess))
            {
                executeFiles(dirToProcess, update.Item1);
            }
        }

        /// <summary>
        /// The process name comes from the NerpAppTypeDescriptorAttribute on the enum value.
        /// Processes are killed only the first time a type needs it in this run, with a two-second
        /// pause after each kill. The type is recorded before killing, so resumeProcesses still
        /// restarts it if a kill throws. When no process is running, nothing is recorded and
        /// nothing is restarted later. Errors are printed, not rethrown, so the copy goes ahead.
        /// </summary>
        private static void killProcess(NerpAppType nerpAppType)
        {
            try
            {
                var cAppAttribute = EnumHelper.GetAttribute<NerpAppTypeDescriptorAttribute>(nerpAppType);

                var processes = Process.GetProcessesByName(cAppAttribute.ProcessName);
                if (processes != null && !_killedProcess.Contains(nerpAppType) && processes.Any())
                {
                    _killedProcess.Add(nerpAppType);
                    foreach (var p in processes)
                    {
                        p.Kill();
                        Thread.Sleep(2000);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error KillProcess: " + ex.Message);
            }
        }

        /// <summary>
        /// Stops the application, then deep-copies the Files folder onto the directory named in its
        /// descriptor. A type with no descriptor throws, and every error is rethrown with the
        /// folder path prefixed, ending doUpdate's run.
        /// </summary>
        private static void executeFiles(string dirToProcess, NerpAppType nerpAppType)
        {
            try
            {
                killProcess(nerpAppType);

                var sourceDir = new DirectoryInfo(dirToProcess);
                if (_nerpAppToUpdate.TryGetValue(nerpAppType, out var appToUpdate))
                {
                    var destDir = appToUpdate.Directory;
                    FileHelper.DeepCopy(sourceDir, destDir);
                    System.Console.WriteLine($"Execute update: {dirToProcess}");
                }
                else
                {
                    throw new Exception($"NerpAppType not found");
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error update: {dirToProcess} " + Environment.NewLine
                    + $" => {ex.Message}");
            }
        }

        /// <summary>
        /// Only the dashboard server (DatabaseEntities) and cash server (NerpCashEntities) have a
        /// database here; any other type throws. Files run in the order Directory.GetFiles returns
        /// them, and each GO-separated batch runs as its own command, so a failing batch stops the
        /// batches after it.
        /// </summary>
        private static void executeSqlData(string dirToProcess, NerpAppType nerpAppType)
        {
            try
            {
                if (nerpAppType == NerpAppType.NerpDashboardServer)
                {
                    using (var entities = new DatabaseEntities(true, 60 * 3))
                    {
                        foreach (var file in Directory.GetFiles(dirToProcess))
                        {
                            var sqlScript = File.ReadAllText(file);
                            var cmds = splitSqlBatches(sqlScript);
                            foreach (var item in cmds)
                            {
                                entities.Database.ExecuteNonQuery(item);
                            }
                        }
                    }
                }
                else if (nerpAppType == NerpAppType.NerpCashGestioneCassaServer)
                {
                    using (var entities = new NerpCashEntities(true, 60))
                    {
                        foreach (var file in Directory.GetFiles(dirToProcess))
                        {
                            var sqlScript = File.ReadAllText(file);
                            var cmds = splitSqlBatches(sqlScript);
                            foreach (var item in cmds)
                            {
                                entities.Database.ExecuteNonQuery(item);
                            }
                        }
                    }
                }
                else
                {
                    throw new Exception($"Cannot execute script SQL for {nerpAppType}");
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error update: {dirToProcess} " + Environment.NewLine
                    + $" => {ex.Message}");
            }
        }

        /// <summary>
        /// Runs before executeSqlData for the same update folder, with the same database choice per
        /// type. Its rethrown message also carries the inner exception's message.
        /// </summary>
        private static void executeSqlStruct(string dirToProcess, NerpAppType nerpAppType)
        {
            try
            {
                if (nerpAppType == NerpAppType.NerpDashboardServer)
                {
                    using (var entities = new DatabaseEntities(true, 60 * 3))
                    {
                        foreach (var file in Directory.GetFiles(dirToProcess))
                        {
                            var sqlScript = File.ReadAllText(file);
                            var cmds = splitSqlBatches(sqlScript);
                            foreach (var item in cmds)
                            {
                                entities.Database.ExecuteNonQuery(item);
                            }
                        }
                    }
                }
                else if (nerpAppType == NerpAppType.NerpCashGestioneCassaServer)
                {
                    using (var entities = new NerpCashEntities(true, 60))
                    {
                        foreach (var file in Directory.GetFiles(dirToProcess))
                        {
                            var sqlScript = File.ReadAllText(file);
                            var cmds = splitSqlBatches(sqlScript);
                            foreach (var item in cmds)
                            {
                                entities.Database.ExecuteNonQuery(item);
                            }
                        }
                    }
                }
                else
                {
                    throw new Exception($"Cannot execute script SQL for {nerpAppType}");
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error update: {dirToProcess} " + Environment.NewLine
                    + $" => {ex.Message}"
                    + Environment.NewLine + $"{ex.InnerException?.Message}");
            }
        }

        /// <summary>
        /// For each killed type that still has a descriptor, starts FileName from the descriptor's
        /// directory when the attribute sets one, otherwise starts the service named by
        /// ServiceName. A type with neither stays stopped. One try wraps the whole loop, so the
        /// first failure skips the remaining restarts.
        /// </summary>
        private static void resumeProcesses()
        {
            try
            {
                foreach (var item in _killedProcess)
                {
                    if (_nerpAppToUpdate.TryGetValue(item, out var obj))
                    {
                        var cAppAttribute = EnumHelper.GetAttribute<NerpAppTypeDescriptorAttribute>(item);
                        if (!string.IsNullOrEmpty(cAppAttribute.FileName))
                        {
                            Process.Start(Path.Combine(obj.Directory, cAppAttribute.FileName));
                        }
                        else if (!string.IsNullOrEmpty(cAppAttribute.ServiceName))
                        {
                            var service = new ServiceManager(Path.Combine(obj.Directory, cAppAttribute.ServiceName), cAppAttribute.ProcessName, cAppAttribute.ProcessName);
                            service.Start();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error Resume Process: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs each .ps1 in path order through pwsh without a profile and with execution policy
        /// bypassed. Standard error is read to the end before WaitForExit so the child cannot block
        /// on a full pipe. A nonzero exit code throws with that text, so later scripts and the
        /// later SQL and file steps of this update do not run.
        /// </summary>
        private static void executeScriptPS(string dirToProcess, NerpAppType nerpAppType)
        {
            try
            {
                foreach (var file in Directory.GetFiles(dirToProcess, "*.ps1").OrderBy(o => o))
                {
                    var startInfo = new ProcessStartInfo("pwsh", $"-NoProfile -NonInteractive -ExecutionPolicy Bypass -File \"{file}\"")
                    {
                        UseShellExecute = false,
                        RedirectStandardError = true
                    };
                    using (var process = Process.Start(startInfo))
                    {
                        var error = process.StandardError.ReadToEnd();
                        process.WaitForExit();
                        if (process.ExitCode != 0)
                        {
                            throw new Exception($"{Path.GetFileName(file)} exited with code {process.ExitCode}: {error}");
                        }
                    }
                }
                System.Console.WriteLine($"Execute update: {dirToProcess}");
            }
            catch (Exception ex)
            {
                throw new Exception($"Error update: {dirToProcess} " + Environment.NewLine
                    + $" => {ex.Message}");
            }
        }

        /// <summary>
        /// Split SQL script into batches.
        /// </summary>
        /// <param name="sql">The SQL script.</param>
        /// <returns>The batches.</returns>

        static IEnumerable<string> splitSqlBatches(string sql)
        {
            // The regex cuts at GO lines, then each piece is trimmed and empty pieces dropped:
            // "A\nGO\n\nGO\nB" gives "A" and "B", and a script with no GO comes back as one batch.
            return _goBatchSeparator.Split(sql)
                .Select(batch => batch.Trim())
                .Where(batch => !string.IsNullOrEmpty(batch));
        }
    }
}
