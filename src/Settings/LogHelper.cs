/*
 * Appends time-stamped lines to a named file in a log folder under the application directory,
 * creating the folder when an instance is constructed.
 */
using System;
using System.IO;
using System.Threading;

namespace RENVILIN.eProgram.Settings
{
    /// <summary>
    /// 日志操作
    /// </summary>
    public class LogHelper
    {
        public LogHelper(string logFileName)
        {
            if (!Directory.Exists(DefaultDir)) Directory.CreateDirectory(DefaultDir);
            FileName = Path.Combine(DefaultDir, logFileName);
        }
        ReaderWriterLockSlim fileLock = new ReaderWriterLockSlim();
        private readonly string DefaultDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log");
        private readonly string FileName;
        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="message"></param>
        public void Write(string message)
        {
            // The lock belongs to the instance, so it serializes writes through one LogHelper
            // only; two instances writing the same file are not coordinated by it.
            fileLock.EnterWriteLock();
            try
            {
                File.AppendAllText(FileName, $"时间:{DateTime.Now},消息:{message}{Environment.NewLine}");
             
            }
            finally
            {
                fileLock.ExitWriteLock();
            }
        }
    }

}
