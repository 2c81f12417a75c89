/*
 * Appends timestamped warning and error lines to one file per local day under Logs in the
 * application base folder, creating the folder as needed.
 */
using System;
using System.IO;

namespace 下载器
{
    /// <summary>
    /// 日志：按日期写入程序目录下的 Logs 文件夹，每行带时间。
    /// </summary>
    public static class Logger
    {
        private static readonly object writeLock = new object();

        public static void Warn(string message)
        {
            Write("警告", message);
        }

        public static void Error(string message, Exception ex)
        {
            // The exception's full text, including its stack trace, follows the message.
            Write("错误", message + ": " + ex);
        }

        private static void Write(string level, string message)
        {
            try
            {
                string logDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                Directory.CreateDirectory(logDir);
                string logFile = Path.Combine(logDir, DateTime.Now.ToString("yyyy-MM-dd") + ".log");
                string line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [{level}] {message}{Environment.NewLine}";
                // The lock serializes appends from threads in this process. Any failure, such as a
                // locked file, is swallowed.
                lock (writeLock)
                {
                    File.AppendAllText(logFile, line);
                }
            }
            catch (Exception)
            {
                // 写日志失败不影响程序本身
            }
        }
    }
}
