/*
 * Writes timestamped lines tagged with the module name through Trace. The error and exception
 * helpers only add a prefix and then go through WriteLog.
 */
using System;
using System.Diagnostics;

namespace CommonRegister.Helpers
{
    /// <summary>
    /// Module log, written to the trace listeners the host configures.
    /// </summary>
    public static class LogHelper
    {
        public static void WriteLog(string message)
        {
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [CommonRegister] {1}", DateTime.Now, message));
        }

        public static void WriteErrorLog(string format, params object[] args)
        {
            // Without arguments the format is logged as it is, so braces in a plain message don't
            // make string.Format throw.
            WriteLog("ERROR " + (args == null || args.Length == 0 ? format : string.Format(format, args)));
        }

        public static void WriteExceptionLog(string message, Exception exception)
        {
            WriteLog("EXCEPTION " + message + ": " + exception);
        }
    }
}
