/*
 * Drives the UpdateConsole program's private static methods by reflection against a temporary
 * checker folder. Each test writes *.nerpCfg files and lays update folders out as
 * App/Upd_x_y/Part/file. It then runs checkPendingUpdate and doUpdate and checks console text,
 * leftover files and PostgreSQL rows. Program statics live for the whole process, so each test
 * sets the ones it uses again through initBehindLicence.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Common;
using Common.GlobalProperties;
using Common.Helper;
using DbCashManager;
using DbManager.DbOperatons;
using Npgsql;
using StandardHelper.Enum;
using Xunit;

namespace UpdateConsole.Tests
{
    // The update jobs start behind the ServiceStack licence: each test runs init (which reports the licence and stops),
    // then does by reflection, in order, what init does after the licence line, with the checker folder in a temporary one.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Looked up by name in the assembly defining GlobalConstString; every program member below
        /// is reached through this Type.
        /// </summary>
        private static readonly Type _program = typeof(GlobalConstString).Assembly.GetType("UpdateConsole.Program");
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own uniquely named folder,
        /// deleted recursively in Dispose.
        /// </summary>
        private readonly string _temp = Directory.CreateTempSubdirectory("UpdateConsoleTests").FullName;
        private readonly StringWriter _out = new StringWriter();

        public ProgramTests()
        {
            // Output and error share one buffer, so the ERROR lines ExceptionHelper writes to
            // standard error meet the same assertions.
            Console.SetOut(_out);
            Console.SetError(_out);
        }

        public void Dispose()
        {
            Directory.Delete(_temp, true);
        }

        private static object call(string name, params object[] args)
        {
            // Finds only non-public static methods; an exception thrown inside arrives wrapped in
            // TargetInvocationException and fails the test.
            return _program.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        private string checker => Path.Combine(_temp, "checker");

        private void initBehindLicence(params (NerpAppType app, string directory)[] apps)
        {
            Directory.CreateDirectory(checker);
            foreach (var (app, directory) in apps)
            {
                // For (UpdateServer, /tmp/x) this writes UpdateServer.nerpCfg holding
                // {"NerpAppType":"UpdateServer","Version":1,"Directory":"/tmp/x"}.
                File.WriteAllText(Path.Combine(checker, $"{app}.nerpCfg"), $"{{\"NerpAppType\":\"{app}\",\"Version\":1,\"Directory\":\"{directory}\"}}");
            }

            call("init");
            // Each context type keeps its own connection string, so these two Init calls don't
            // overwrite each other.
            DatabaseEntities.Init("localhost", GlobalStaticMethods.UserDb, GlobalStaticMethods.PswDb, GlobalStaticMethods.ServerDbName);
            NerpCashEntities.Init("localhost", GlobalStaticMethods.UserDb, GlobalStaticMethods.PswDb, GlobalStaticMethods.CashDbName);
            GlobalServerProperty.Instance().UpdateConsoleBasePath = Path.GetDirectoryName(_program.Assembly.Location);
            // Points the program's private checker path at the temporary folder, where addUpdate
            // puts the update folders later calls must find.
            _program.GetField("_checkerPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, checker);
            GlobalServerProperty.Instance().UpdateConsoleVersion = GlobalConstString.UpdateConsoleVersion;
            call("checkAppToUpdate");
        }

        private string addUpdate(NerpAppType app, string update, string part, string file, string text)
        {
            // For UpdateServer, Upd_00001_00002, ScriptPS and ScriptPS_00001.ps1 this writes
            // checker/UpdateServer/Upd_00001_00002/ScriptPS/ScriptPS_00001.ps1 and returns
            // checker/UpdateServer/Upd_00001_00002.
            var dir = Path.Combine(checker, app.ToString(), update);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, part, file)));
            File.WriteAllText(Path.Combine(dir, part, file), text);
            return dir;
        }

        private void runPendingUpdates()
        {
            // Invoke returns the bool boxed, hence comparing with true as object; a false result
            // stops the test before doUpdate.
            Assert.Equal(true, call("checkPendingUpdate"));
            call("doUpdate");
        }

        [Fact]
        public void Start_ReportsTheLicenceAndFindsNoUpdate()
        {
            // One empty input line lets a console read inside Main return instead of blocking the
            // test.
            Console.SetIn(new StringReader(Environment.NewLine));

            // Wrapped so params passes the array as Main's one argument; passed bare, string[]
            // would become the argument list itself.
            call("Main", new object[] { new string[0] });

            Assert.Contains($"Update Console v{GlobalConstString.UpdateConsoleVersion}", _out.ToString());
            Assert.Contains("license", _out.ToString());
            Assert.Contains("Update to do not found.", _out.ToString());
        }

        private static long countRows(string dbName, string table, string name)
        {
            using (var connection = new NpgsqlConnection($"Host=localhost;Database={dbName};Username={GlobalStaticMethods.UserDb};Password={GlobalStaticMethods.PswDb}"))
            {
                connection.Open();
                // The interpolated table name is the test's own GUID-based one; the row name is
                // bound as a parameter, and PostgreSQL's count(*) is bigint, hence long.
                using (var command = new NpgsqlCommand($"SELECT count(*) FROM {table} WHERE name = @name", connection))
                {
                    command.Parameters.AddWithValue("name", name);
                    return (long)command.ExecuteScalar();
                }
            }
        }

        [Fact]
        public void SqlUpdates_ReachTheDashboardAndTheCashDatabase()
        {
            // Format N gives 32 hex digits without hyphens, so with the upd_ prefix the name is a
            // valid identifier unique to this run.
            var table = $"upd_{Guid.NewGuid():N}";
            var apps = new[] { NerpAppType.NerpDashboardServer, NerpAppType.NerpCashGestioneCassaServer };
            initBehindLicence(apps.Select(app => (app, _temp)).ToArray());
            var updates = apps.Select(app =>
            {
                // Two batches split by a GO line; the assertions expect one 'struct' row per
                // database, so both batches ran once in each.
                addUpdate(app, "Upd_00001_00002", "SqlStruct", "SqlStruct_00001.sql", $"CREATE TABLE {table} (name text)\nGO\nINSERT INTO {table} VALUES ('struct')");
                // Both calls return the same update folder, so updates holds one folder per app.
                return addUpdate(app, "Upd_00001_00002", "SqlData", "SqlData_00001.sql", $"INSERT INTO {table} VALUES ('{app}')");
            }).ToArray();

            runPendingUpdates();

            Assert.DoesNotContain("ERROR", _out.ToString());
            Assert.All(updates, update => Assert.False(Directory.Exists(update)));
            // Each app's SQL must reach only its own database: the dashboard gets a
            // NerpDashboardServer row and the cash database a NerpCashGestioneCassaServer row.
            foreach (var (dbName, app, other) in new[] {
                (GlobalStaticMethods.ServerDbName, apps[0], apps[1]), (GlobalStaticMethods.CashDbName, apps[1], apps[0]) })
            {
                Assert.Equal(1, countRows(dbName, table, "struct"));
                Assert.Equal(1, countRows(dbName, table, app.ToString()));
                Assert.Equal(0, countRows(dbName, table, other.ToString()));
            }
        }

        [Fact]
        public void SqlUpdate_ForAnAppWithNoDatabase_StopsAndKeepsTheFolder()
        {
            initBehindLicence((NerpAppType.UpdateServer, _temp));
            var update = addUpdate(NerpAppType.UpdateServer, "Upd_00001_00002", "SqlData", "SqlData_00001.sql", "SELECT 1");

            runPendingUpdates();

            Assert.Contains("ERROR: Error update:", _out.ToString());
            Assert.Contains("Cannot execute script SQL for UpdateServer", _out.ToString());
            Assert.True(Directory.Exists(update));
        }

        [Fact]
        public void CheckPendingUpdate_OffersOnlyTheRenamedUpdateFolders()
        {
            initBehindLicence((NerpAppType.UpdateServer, _temp));
            var ready = addUpdate(NerpAppType.UpdateServer, "Upd_00001_00002", "ScriptPS", "ScriptPS_00001.ps1", "exit 0");
            addUpdate(NerpAppType.UpdateServer, "temp_00002_00002", "ScriptPS", "ScriptPS_00002.ps1", "exit 0");

            Assert.Equal(true, call("checkPendingUpdate"));
            // _updateToDo holds (app, update folder) pairs; only the Upd_ folder is expected, not
            // the temp_ one.
            Assert.Equal(new[] { (NerpAppType.UpdateServer, ready) },
                (System.Collections.Generic.List<(NerpAppType, string)>)_program.GetField("_updateToDo", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
        }

        [Fact]
        public void ScriptPS_RunsTheScriptsInNameOrder_AndAFailingScriptStopsTheUpdate()
        {
            var first = Path.Combine(_temp, "first.txt");
            var second = Path.Combine(_temp, "second.txt");
            initBehindLicence((NerpAppType.UpdateServer, _temp));
            // Written first and exiting 1 unless first.txt exists, so success proves the scripts
            // ran in name order, not creation order.
            var update = addUpdate(NerpAppType.UpdateServer, "Upd_00001_00002", "ScriptPS", "ScriptPS_00002.ps1", $"if (-not (Test-Path '{first}')) {{ exit 1 }}\nSet-Content '{second}' two");
            addUpdate(NerpAppType.UpdateServer, "Upd_00001_00002", "ScriptPS", "ScriptPS_00001.ps1", $"Set-Content '{first}' one");

            runPendingUpdates();

            Assert.DoesNotContain("ERROR", _out.ToString());
            Assert.True(File.Exists(second));
            Assert.False(Directory.Exists(update));

            // A newer update whose script throws; its text must reach the error output and its
            // folder must survive.
            var failing = addUpdate(NerpAppType.UpdateServer, "Upd_00002_00002", "ScriptPS", "ScriptPS_00003.ps1", "throw 'broken'");

            runPendingUpdates();

            Assert.Contains("ERROR: Error update:", _out.ToString());
            Assert.Contains("broken", _out.ToString());
            Assert.True(Directory.Exists(failing));
        }

        [Theory]
        [InlineData(NerpAppType.NerpDashboardClient)]
        [InlineData(NerpAppType.NerpDashboardServer)]
        public void FilesUpdate_KillsTheAppCopiesItsFiles_AndResumeRestartsIt(NerpAppType app)
        {
            var stubs = AppContext.BaseDirectory;
            // Walks up from the test binaries to the nearest folder containing stubs.
            while (!Directory.Exists(Path.Combine(stubs, "stubs")))
            {
                stubs = Path.GetDirectoryName(stubs);
            }
            // Putting stubs first on PATH makes programs started by bare name, such as sc.exe,
            // resolve there before anywhere else.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(stubs, "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            // Kept inside the temporary folder so Dispose removes whatever is stored there.
            Environment.SetEnvironmentVariable("SC_STATE_DIR", Path.Combine(_temp, "services"));

            var descriptor = EnumHelper.GetAttribute<NerpAppTypeDescriptorAttribute>(app);
            var appDir = Path.Combine(_temp, "app");
            var mark = Path.Combine(_temp, "restarted");
            Directory.CreateDirectory(Path.Combine(appDir, "lib"));
            File.WriteAllText(Path.Combine(appDir, "lib", "part.dll"), "old");
            var running = Path.Combine(_temp, descriptor.ProcessName);
            // A copy of sleep named after the app's ProcessName plays the running app; 600 seconds
            // outlasts the test unless something kills it.
            File.Copy("/bin/sleep", running);
            var process = Process.Start(running, "600");
            initBehindLicence((app, appDir));
            // A shell script named like the app's executable, such as NerpDashboardClient.exe,
            // touches mark when run, making a restart visible.
            var update = addUpdate(app, "Upd_00001_00002", "Files", descriptor.FileName ?? descriptor.ServiceName, $"#!/bin/sh\ntouch '{mark}'\n");
            addUpdate(app, "Upd_00001_00002", "Files/lib", "part.dll", "new");
            // GetFiles isn't recursive, so index 0 is the script, not lib/part.dll; it is made
            // executable by its owner.
            File.SetUnixFileMode(Directory.GetFiles(Path.Combine(update, "Files"))[0], UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

            runPendingUpdates();

            Assert.DoesNotContain("ERROR", _out.ToString());
            // True only if the sleep process ended within five seconds, showing the update killed
            // it.
            Assert.True(process.WaitForExit(5000));
            Assert.Equal("new", File.ReadAllText(Path.Combine(appDir, "lib", "part.dll")));

            call("resumeProcesses");

            // Polls at most 50 times 100 ms for the restarted app's mark; failure shows the
            // captured output.
            for (var i = 0; i < 50 && !File.Exists(mark); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(mark), _out.ToString());
        }
    }
}
