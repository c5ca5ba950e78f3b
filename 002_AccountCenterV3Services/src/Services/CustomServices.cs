/*
 * Provides two ILogger implementations: one appends timestamped, level-tagged lines to a per-day
 * text file, and the other ignores every call. The file logger resolves its target path once in a
 * static constructor, and all instances share that path and one lock. Any failure while writing is
 * swallowed, so logging never throws to the caller.
 */
using System;
using System.IO;
using AccountCenterV3.Services.Interfaces;

#region 日志服务

namespace AccountCenterV3.Services.Services
{
    /// <summary>
    /// 日志服务实现类
    /// </summary>
    public class DefaultLogger : ILogger
    {
        /// <summary>
        /// Static, so appends from separate logger objects writing the same file are serialized and
        /// lines do not interleave.
        /// </summary>
        private static readonly object _lock = new object();
        private static string _logFilePath;

        static DefaultLogger()
        {
            try
            {
                string baseDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string logDir = Path.Combine(baseDir, "AccountCenterV3", "Logs");
                if (!Directory.Exists(logDir))
                    Directory.CreateDirectory(logDir);
                // The date is fixed when the type is first used, so a process that keeps running
                // past midnight goes on writing to the first day's file.
                _logFilePath = Path.Combine(logDir, $"Log_{DateTime.Now:yyyyMMdd}.txt");
            }
            catch
            {
                // Used when the application-data folder can't be resolved or created; it is a
                // relative name, so it lands in the process's current working directory.
                _logFilePath = "AccountCenterV3.log";
            }
        }

        public void Debug(string message)
        {
            Log("DEBUG", message);
        }

        public void Info(string message)
        {
            Log("INFO", message);
        }

        public void Warn(string message)
        {
            Log("WARN", message);
        }

        public void Error(string message, Exception ex = null)
        {
            // With a null exception the message gets a trailing space, so Error("failed") logs
            // "failed ". Otherwise the exception message and stack trace are appended on the same
            // line.
            Log("ERROR", message + " " + (ex != null ? "Exception: " + ex.Message + " " + ex.StackTrace : ""));
        }

        private void Log(string level, string message)
        {
            try
            {
                lock (_lock)
                {
                    string logLine = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}";
                    File.AppendAllText(_logFilePath, logLine);
                }
            }
            catch
            {
                // 日志失败不影响主流程
            }
        }
    }
}

#endregion

#region 空日志服务

namespace AccountCenterV3.Services.Services
{
    /// <summary>
    /// 空日志实现，不输出任何内容
    /// </summary>
    public class NullLogger : ILogger
    {
        public void Debug(string message) { }
        public void Info(string message) { }
        public void Warn(string message) { }
        public void Error(string message, Exception ex = null) { }
    }
}

#endregion
