// Replacement for the maker's RENVILIN.Data library: a SQL Server data source over Microsoft.Data.SqlClient.
using Microsoft.Data.SqlClient;

namespace RENVILIN.Data.Source
{
    /// <summary>
    /// SQL Server数据源
    /// </summary>
    public class MSsqlSource
    {
        SqlConnection connection;

        public void Open(string server, string user, string password, string database, int timeout)
        {
            connection = new SqlConnection(new SqlConnectionStringBuilder { DataSource = server, UserID = user, Password = password, InitialCatalog = database, ConnectTimeout = timeout }.ToString());
            connection.Open();
        }
    }
}
