/*
 * Brings the local SQLite schema up to date. On a fresh file it creates and seeds the base tables,
 * then it reads the stored version and runs every upgrade class whose target version is newer.
 */
using RENVILIN.Data.Source;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RENVILIN.eProgram.Settings.DataBases
{
    static class DatabaseVersionFactory
    {
        public static void Verify(Sqlite conn)
        {
            conn.CommandText = "SELECT 1 FROM sqlite_master WHERE type='table' AND name='sys_option'";
            // No row means sys_option is missing, so the file is treated as new and starts at
            // version 1.0.0.0.
            if (conn.ExecuteScalar()?.ToString() != "1")
            {
                var sqlscript = new List<string>();
                sqlscript.Add("CREATE TABLE IF NOT EXISTS [sys_option]([system_id] VARCHAR(32)  COLLATE RTRIM primary key, [system_name] VARCHAR(64)  COLLATE RTRIM,  [system_value] VARCHAR(128)  COLLATE RTRIM, [remark] VARCHAR(256), [flag] CHAR(1)  COLLATE RTRIM);");
                sqlscript.Add("CREATE TABLE IF NOT EXISTS [log]([flow_no] VARCHAR(64)  COLLATE RTRIM primary key, [oper_time] datetime  COLLATE RTRIM,  [content] VARCHAR(2048)  COLLATE RTRIM);");
                sqlscript.Add("INSERT OR IGNORE INTO sys_option(system_id, system_name, system_value, remark, flag) values('database_version', '数据库版本号', '1.0.0.0', '本地数据库版本号', 1);");
                foreach (var sql in sqlscript)
                {
                    conn.CommandText = sql;
                    conn.ExecuteNonQuery();
                }
            }
            var dbver = new Version(conn.ExecuteScalar("select system_value from sys_option where system_id = 'database_version'")?.ToString());


            // Picks only public nested classes that derive directly from DatabaseVersionBase, so a
            // class deriving from another step is skipped.
            var verClassTyps = typeof(DatabaseVerionManager).GetNestedTypes(BindingFlags.Instance | BindingFlags.Public).Where(x => !x.IsAbstract && x.BaseType == typeof(DatabaseVerionManager.DatabaseVersionBase));
            foreach (var t in verClassTyps)
            {
                var ver = Activator.CreateInstance(t) as DatabaseVerionManager.DatabaseVersionBase;
                if (ver.version > dbver)
                {
                    ver.Upgrade(conn, dbver);
                }
            }
        }
    }
}
