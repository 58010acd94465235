/*
 * Defines the schema upgrade steps for the local SQLite database as public nested classes. Each
 * class is tied to one target version, and DatabaseVersionFactory finds them by reflection.
 */
using RENVILIN.Data.Source;
using System;
using System.Collections.Generic;

namespace RENVILIN.eProgram.Settings.DataBases
{
    class DatabaseVerionManager
    {

        /// <summary>
        /// 数据库版本升级管理类
        /// </summary>
        abstract public class DatabaseVersionBase
        {
            abstract public Version version { get; }
            abstract public void Upgrade(Sqlite conn, Version CurrentVersion);

            protected void ExecScript(Sqlite conn, List<string> script)
            {
                // Appended last, so the stored version advances only after every earlier statement
                // has run. A failing statement throws before this one runs and leaves the old
                // version in place.
                script.Add(string.Format("update sys_option set system_value = '{0}' where system_id = 'database_version'", version));
                foreach (var sql in script)
                {
                    conn.CommandText = sql;
                    conn.ExecuteNonQuery();
                }
            }
        }

        public class Version103 : DatabaseVersionBase
        {
            public override Version version => new Version(1, 0, 0, 3);
            public override void Upgrade(Sqlite conn, Version CurrentVersion)
            {
                // Returns without changes when the database is already newer than this step.
                if (CurrentVersion > version)
                    return;

                // Renames two sys_option keys. If no row still has an old key, the update changes
                // nothing.
                var script = new List<string>
                 {
                        "update sys_option set system_id = 'mch_no' where system_id = 'eprogramService_mch_no';",
                        "update sys_option set system_id = 'mch_pass_word' where system_id = 'mch_password'",
                 };
                ExecScript(conn, script);
            }
        }

        public class Version104 : DatabaseVersionBase
        {
            public override Version version => new Version(1, 0, 0, 4);

            public override void Upgrade(Sqlite conn, Version CurrentVersion)
            {
                if (CurrentVersion > version)
                    return;

                // Adds a table keyed by template name, so each template binds to at most one
                // printer.
                var script = new List<string>
                        {
                            "create table template_Printer_binding(template_name varchar(20) COLLATE RTRIM, printer_name varchar(20) COLLATE RTRIM, remark varchar(20) COLLATE RTRIM, primary key(template_name))"
                        };
                ExecScript(conn, script);
            }
        }
    }
}
