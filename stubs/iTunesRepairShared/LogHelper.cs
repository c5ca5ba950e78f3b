// Stand-in for the maker's shared library iTunesRepairShared, which cannot be had here.
// Only the member that iTunesRepairCommon calls: a plain log file in the temp folder.
using System;
using System.IO;

namespace iTunesRepairShared.Helpers
{
    public static class LogHelper
    {
        private static readonly object locker = new object();

        public static string LogFilePath { get; } = Path.Combine(Path.GetTempPath(), "iTunesRepair", "iTunesRepair.log");

        public static void WriteLog(string message)
        {
            lock (locker)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                File.AppendAllText(LogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
            }
        }
    }
}
