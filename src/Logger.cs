using System;
using System.IO;
using System.Runtime.InteropServices;

namespace watchdog2
{
    /// <summary>
    /// Appends timestamped lines to PriveNia.log in the working directory; safe from any thread.
    /// </summary>
    public static class Logger
    {
        public enum SeverityLevel
        {
            TRACE,
            DEBUG,
            INFO,
            WARNING
        }

        private const string LOG_FILE = "PriveNia.log";
        private static readonly object _log_lock = new object();

        public static void LogEvent(SeverityLevel level, string source, string text)
        {
            lock (_log_lock)
            {
                File.AppendAllText(LOG_FILE, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level.ToString() + "] " + source + ": " + text + Environment.NewLine);
            }
        }

        [DllImport("kernel32.dll", EntryPoint = "AllocConsole")]
        private static extern bool kernel32_AllocConsole();

        /// <summary>
        /// Gives the admin routines a console on Windows; elsewhere the process already has one.
        /// </summary>
        public static void AllocConsole()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                kernel32_AllocConsole();
        }
    }
}
