// Replacement for the maker's RENVILIN.Data library: a SQLite data source over Microsoft.Data.Sqlite.
using Microsoft.Data.Sqlite;
using System;
using System.Data;

namespace RENVILIN.Data.Source
{
    /// <summary>
    /// SQLite数据源
    /// </summary>
    public class Sqlite : IDisposable
    {
        SqliteConnection connection;
        SqliteCommand command;

        /// <summary>
        /// Opens the connection; a file data source takes its path as server.
        /// </summary>
        public void Open(string server, string user, string password, string database, int timeout)
        {
            connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = server, DefaultTimeout = timeout }.ToString());
            connection.Open();
            command = connection.CreateCommand();
        }

        public string CommandText
        {
            get { return command.CommandText; }
            set { command.CommandText = value; }
        }
        /// <summary>
        /// Later commands run in the transaction until CommitTransaction.
        /// </summary>
        public void BeginTransaction()
        {
            command.Transaction = connection.BeginTransaction();
        }

        public void CommitTransaction()
        {
            command.Transaction.Commit();
            command.Transaction = null;
        }
        /// <summary>
        /// Adds the parameter, or gives a parameter of the same name its new value.
        /// </summary>
        public void addParameter(string name, object value)
        {
            if (command.Parameters.Contains(name))
                command.Parameters[name].Value = value ?? DBNull.Value;
            else
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        }

        /// <summary>
        /// SQLite keeps no precision, so precision is not used.
        /// </summary>
        public void addParameter(string name, object value, DbType dbType, ParameterDirection direction, int size, int precision)
        {
            addParameter(name, value);
            var parameter = command.Parameters[name];
            parameter.DbType = dbType;
            parameter.Direction = direction;
            parameter.Size = size;
        }

        public int ExecuteNonQuery()
        {
            return command.ExecuteNonQuery();
        }
        /// <summary>
        /// Runs the command, then clears its parameters where clearParameters is set.
        /// </summary>
        public int ExecuteNonQuery(bool clearParameters)
        {
            var rows = command.ExecuteNonQuery();
            if (clearParameters) command.Parameters.Clear();
            return rows;
        }

        public object ExecuteScalar()
        {
            return command.ExecuteScalar();
        }

        public object ExecuteScalar(string sql)
        {
            CommandText = sql;
            return ExecuteScalar();
        }

        public IDataReader ExecuteReader()
        {
            return command.ExecuteReader();
        }

        public void Dispose()
        {
            command?.Dispose();
            connection?.Dispose();
        }
    }
}
