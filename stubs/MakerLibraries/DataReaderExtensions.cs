// Replacement for the maker's RENVILIN.Data library: the reader helpers that the back end calls.
using System;
using System.Data;

namespace RENVILIN.Data
{
    /// <summary>
    /// 数据读取
    /// </summary>
    public static class DataReaderExtensions
    {
        /// <summary>
        /// The column's value as a string.
        /// </summary>
        public static string GetReaderString(this IDataReader reader, string column)
        {
            return Convert.ToString(reader[column]);
        }
        /// <summary>
        /// The value at index as a string.
        /// </summary>
        public static string GetReaderString(this IDataReader reader, int index)
        {
            return Convert.ToString(reader[index]);
        }
    }
}
