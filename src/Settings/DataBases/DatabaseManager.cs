/*
 * Opens connections to the local SQLite file jsdyh.db in the application directory and to the
 * configured SQL Server. The static constructor upgrades the SQLite schema once, before any member
 * is first used.
 */
using RENVILIN.Data.Source;
using System;
using System.IO;

namespace RENVILIN.eProgram.Settings.DataBases
{
    static class DatabaseManager
    {
        static DatabaseManager()
        {
            using (var db = SqliteHelper())
            {
                DatabaseVersionFactory.Verify(db);
            }

        }
        /// <summary>
        /// The caller owns the returned connection and must dispose it.
        /// </summary>
        public static Sqlite SqliteHelper()
        {
            var source = new Sqlite();
            source.Open(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "jsdyh.db"), "", "", "", 10);
            return source;
        }

        static public void Vacumm(this Sqlite conn)
        {
            //增加此句话，大幅降低删除表后，数据库容量膨胀问题
            conn.CommandText = "PRAGMA wal_checkpoint(truncate);";
            conn.ExecuteNonQuery();
        }

        public static MSsqlSource MssqlHelper()
        {
            var source = new MSsqlSource();
            source.Open(Configure.databaseServerIp, Configure.databaseUser, Configure.databasePassword, Configure.databaseName, 10);
            return source;
        }
    }
}
