// Replacement for the maker's RENVILIN.Data library: a SQL Server data source over Microsoft.Data.SqlClient.
using Microsoft.Data.SqlClient;

namespace RENVILIN.Data.Source
{
    /// <summary>
    /// SQL Server数据源
    /// </summary>
    public class MSsqlSource : IDataSource
    {
        SqlCommand command;

        public void Open(string server, string user, string password, string database, int timeout)
        {
            var connection = new SqlConnection(new SqlConnectionStringBuilder { DataSource = server, UserID = user, Password = password, InitialCatalog = database, ConnectTimeout = timeout }.ToString());
            connection.Open();
            command = connection.CreateCommand();
        }

        public string CommandText
        {
            get { return command.CommandText; }
            set { command.CommandText = value; }
        }

        public int ExecuteNonQuery()
        {
            return command.ExecuteNonQuery();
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
    }
}
