/*
 * Appends timestamped log lines to one file per day under QiUtil.getLogsPath(). The info, warn and
 * error overloads all go through write, which adds the level tag and, when given, the full
 * exception text. Writes inside this process are serialised by a lock, and any failure during
 * logging is swallowed.
 */
using System;
using System.IO;

namespace RalmeRo.Models
{
    /// <summary>
    /// 日志：按日期写入 QiUtil.getLogsPath() 下的文件
    /// </summary>
    internal class QiLog
    {
        private static readonly object _lock = new object();

        private static void write(string level, string message, Exception? ex = null)
        {
            try
            {
                // The timestamp includes milliseconds. The exception's ToString, with its stack
                // trace, follows on the next lines.
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + message;
                if (ex != null) line += Environment.NewLine + ex.ToString();
                // Each day's lines go to a file named in the yyyyMMdd.log pattern, so a new file
                // starts after midnight local time.
                string path = Path.Combine(QiUtil.getLogsPath(), DateTime.Now.ToString("yyyyMMdd") + ".log");
                // The static lock stops threads in this process from interleaving their appends.
                lock (_lock)
                {
                    File.AppendAllText(path, line + Environment.NewLine);
                }
            }
            catch
            {
                // 日志失败不影响程序
            }
        }

        public static void info(string message) => write("INFO", message);
        public static void info(Exception ex, string message) => write("INFO", message, ex);
        public static void warn(string message) => write("WARN", message);
        public static void warn(Exception ex, string message) => write("WARN", message, ex);
        public static void error(string message) => write("ERROR", message);
        public static void error(Exception ex, string message) => write("ERROR", message, ex);
    }
}
