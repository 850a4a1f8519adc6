using System;

namespace dorraNo.Utils
{
    /// <summary>
    /// The console features a log entry belongs to.
    /// </summary>
    [Flags]
    public enum LogFeatures
    {
        Preferences = 0x1,
        All = 0x7fffffff
    }

    public enum LogStatus
    {
        Error,
        GeneralError
    }

    /// <summary>
    /// Writes log entries, one line each, to the standard error stream.
    /// </summary>
    public static class Logging
    {
        public static void LogEntry(string message, LogFeatures features, LogStatus status)
        {
            System.Console.Error.WriteLine(DateTime.Now.ToString("s") + " [" + features + "] " + status + ": " + message);
        }
    }
}
