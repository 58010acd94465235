// Replacement for the maker's RENVILIN.Data library: the data source interface that the back end calls.
namespace RENVILIN.Data.Source
{
    /// <summary>
    /// 数据源
    /// </summary>
    public interface IDataSource
    {
        /// <summary>
        /// Opens the connection; a file data source takes its path as server.
        /// </summary>
        void Open(string server, string user, string password, string database, int timeout);
        /// <summary>
        /// SQL of the next command
        /// </summary>
        string CommandText { get; set; }
        int ExecuteNonQuery();
        object ExecuteScalar();
        object ExecuteScalar(string sql);
    }
}
