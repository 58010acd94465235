/*
 * Checks the settings layer from the outside: cached settings and their write-back, upgrading an
 * old SQLite database, template-to-printer bindings, the switches read from marker files, log
 * output and the two database helpers. The tests change static state on Configure and files in the
 * base directory. They share the "Library" collection, so xUnit runs them one at a time and they
 * do not race on that state. LibraryFixture.Restarted supplies a fresh copy of a type, to show
 * what survives a reload.
 */
using Microsoft.Data.SqlClient;
using RENVILIN.Data.Source;
using RENVILIN.eProgram.Settings;
using RENVILIN.eProgram.Settings.DataBases;
using System;
using System.IO;
using Xunit;

namespace Backend.Tests
{
    [Collection("Library")]
    public class SettingsTests
    {
        static readonly string Dir = AppContext.BaseDirectory;

        [Fact]
        public void SettingsAreCachedAndSaveWritesEachBack()
        {
            Assert.Equal("1.0.0.4", Configure.GetSettings("database_version"));
            Assert.Null(Configure.GetSettings("no_such_key"));
            Assert.False(Configure.ScaleWeightUnit);
            Configure.mch_name = "Corner Shop";
            Configure.mch_subname = "Corner";
            Configure.ScaleWeightUnit = true;
            Assert.Equal("Corner Shop", Configure.mch_name);
            Assert.True(Configure.ScaleWeightUnit);

            Configure.Save();

            // These reads go through the copy returned by Restarted, so they pass only if Save
            // wrote each value out and not just into the cache. The boolean comes back as the
            // string "True".
            var getSettings = LibraryFixture.Restarted(typeof(Configure)).GetMethod("GetSettings");
            Assert.Equal("Corner Shop", getSettings.Invoke(null, new object[] { "mch_name" }));
            Assert.Equal("Corner", getSettings.Invoke(null, new object[] { "mch_subname" }));
            Assert.Equal("True", getSettings.Invoke(null, new object[] { "ScaleWeightUnit" }));
        }

        [Fact]
        public void OldDatabaseIsUpgradedWithKeysRenamed()
        {
            var path = Path.Combine(Dir, "old.db");
            // Deleting first means every run starts from an empty file rather than one already
            // upgraded.
            File.Delete(path);
            using (var conn = new Sqlite())
            {
                conn.Open(path, "", "", "", 10);
                conn.ExecuteScalar("CREATE TABLE sys_option(system_id VARCHAR(32) primary key, system_name VARCHAR(64), system_value VARCHAR(128), remark VARCHAR(256), flag CHAR(1))");
                conn.ExecuteScalar("INSERT INTO sys_option(system_id, system_value) values('database_version', '1.0.0.0'), ('eprogramService_mch_no', '100001'), ('mch_password', 'secret')");

                DatabaseVersionFactory.Verify(conn);

                Assert.Equal("1.0.0.4", conn.ExecuteScalar("select system_value from sys_option where system_id = 'database_version'"));
                Assert.Equal("100001", conn.ExecuteScalar("select system_value from sys_option where system_id = 'mch_no'"));
                Assert.Equal("secret", conn.ExecuteScalar("select system_value from sys_option where system_id = 'mch_pass_word'"));
                // SQLite returns count(*) as a long, hence 0L. The zero shows the upgrade created
                // the binding table empty.
                Assert.Equal(0L, conn.ExecuteScalar("select count(*) from template_printer_binding"));
            }
        }

        [Fact]
        public void TemplateBoundTwiceKeepsItsLastPrinter()
        {
            Configure.BindingPrinterWithTemplate("receipt", "front");
            Configure.BindingPrinterWithTemplate("label", "back");
            // Binding "receipt" a second time replaces its printer instead of adding a row, which
            // leaves two bindings.
            Configure.BindingPrinterWithTemplate("receipt", "kitchen");

            var bindings = Configure.ListBindingTemplate();

            Assert.Equal(2, bindings.Count);
            Assert.Equal("kitchen", bindings["receipt"]);
            Assert.Equal("back", bindings["label"]);
        }

        [Fact]
        public void DebugFileSwitchesTestModeAndRegisterFileIsReadAtLoad()
        {
            var apiUrl = Configure.GetSettings("api_url");
            // Clears api_url so Url falls back to the address chosen by isDev. The finally block
            // restores the setting.
            Configure.SaveSettings("api_url", null);
            try
            {
                Assert.False(Configure.isDev);
                Assert.Equal("https://api.payservice.example", Configure.Url);
                // Creating Debug.txt with no reload flips isDev, so the file is checked on each
                // read.
                File.WriteAllText(Path.Combine(Dir, "Debug.txt"), "");
                Assert.True(Configure.isDev);
                Assert.Equal("https://test-api.payservice.example", Configure.Url);
            }
            finally
            {
                File.Delete(Path.Combine(Dir, "Debug.txt"));
                Configure.SaveSettings("api_url", apiUrl);
            }
            Assert.Equal(apiUrl, Configure.Url);

            File.WriteAllText(Path.Combine(Dir, "register.txt"), "");
            try
            {
                // register.txt is read only when the type loads: the loaded copy still reports
                // false, and only a restarted copy sees true.
                Assert.False(Configure.isRegisterServer);
                Assert.True((bool)LibraryFixture.Restarted(typeof(Configure)).GetField("isRegisterServer").GetValue(null));
            }
            finally
            {
                File.Delete(Path.Combine(Dir, "register.txt"));
            }
        }

        [Fact]
        public void LogLinesGoToTheLogFolder()
        {
            var path = Path.Combine(Dir, "log", "TestLog.txt");
            File.Delete(path);

            new LogHelper("TestLog.txt").Write("first");
            // A second helper for the same file appends, so both lines remain and the later one
            // comes last.
            new LogHelper("TestLog.txt").Write("second");

            var lines = File.ReadAllLines(path);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("消息:second", lines[1]);
        }

        [Fact]
        public void SqlServerIsReachedFromTheSettingsAndSqliteCheckpoints()
        {
            using (var conn = DatabaseManager.SqliteHelper())
            {
                conn.Vacumm();
            }
            // Port 1 on the local host should refuse the connection. The SqlException shows that
            // MssqlHelper builds and opens its connection from these four settings.
            Configure.databaseServerIp = "127.0.0.1,1";
            Configure.databaseUser = "sa";
            Configure.databasePassword = "none";
            Configure.databaseName = "shop";

            Assert.Throws<SqlException>(() => DatabaseManager.MssqlHelper());
        }
    }
}
