/*
 * Appends timestamped lines to a per-day log file. Log builds the whole line first, then creates
 * the folder and appends under a process-wide lock. Only I/O and access errors are swallowed. The
 * singleton instance and WriteLog just forward to the static Log.
 */
using System;
using System.IO;
using System.Text;

namespace Nature.Common
{
    /// <summary>
    /// 日志记录器：每天一个文件，写在应用程序目录下的 App_Data\Log 文件夹中（yyyyMMdd.log；App_Data 不对外提供下载）。
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// 日志级别
        /// </summary>
        public enum LEVEL
        {
            DEBUG, Debug, TRACE, VERBOS, TRY, SQL, PERFORMANCE,
            INFO, Info, INFORM, INFORMATION, NORMAL, LOG, SYS, SYSTEM, SUPER, MANDATORY,
            WARN, WARNING,
            ERROR, Error, ERR, FATAL
        }

        private static readonly Logger instance = new Logger();
        private static readonly object locker = new object();

        public static Logger getInstance()
        {
            return instance;
        }

        /// <summary>
        /// 写一行日志
        /// </summary>
        /// <param name="level">级别</param>
        /// <param name="source">来源（字符串或对象）</param>
        /// <param name="message">内容</param>
        public static void Log(LEVEL level, object source, string message)
        {
            // Upper-casing merges alias pairs, so Debug and DEBUG both print "[DEBUG]". A null
            // source prints as empty text.
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level.ToString().ToUpper() + "] "
                + Convert.ToString(source) + ": " + message + Environment.NewLine;
            // Only IOException and UnauthorizedAccessException are swallowed, so logging failures
            // of those kinds never reach the caller.
            try
            {
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "Log");
                // The lock orders writers within this process only.
                lock (locker)
                {
                    Directory.CreateDirectory(dir);
                    // The file name reads the clock again, so a line stamped just before midnight
                    // can land in the next day's file.
                    File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log"), line, Encoding.UTF8);
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        public void WriteLog(LEVEL level, object source, string message)
        {
            Log(level, source, message);
        }
    }
}
