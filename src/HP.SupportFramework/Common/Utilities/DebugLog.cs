/*
 * Writes debug lines to a per-app log file once Init has set the switch and the file path. Before
 * Init, LogDebugMessage does nothing because logFile is still null. A shared lock serializes both
 * the file writes and the indent level across threads.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace HP.SupportFramework.Common.Utilities
{
    /// <summary>
    /// Debug log that a user switches on with the value Debug = 1 under the current user's
    /// Software\IXVEVO\&lt;appName&gt; key. Lines are time-stamped and indented into &lt;appName&gt;.log
    /// in the temp folder; a second instance writes to a file of its own.
    /// </summary>
    public static class DebugLog
    {
        public enum IndentType
        {
            None,
            Indent,
            Outdent
        }

        #region Declarations
        public static bool IsDebug { get; private set; }
        static string logFile;
        static int indentLevel;
        static readonly object logLock = new object();
        #endregion

        public static void Init(string appName, bool isDebug, bool secondInstance)
        {
            // The argument can turn logging on; the registry value can only add to it, never turn
            // it off, and a registry read failure is ignored.
            IsDebug = isDebug;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\IXVEVO\\" + appName))
                {
                    if (key != null && Convert.ToInt32(key.GetValue("Debug", 0)) == 1)
                    {
                        IsDebug = true;
                    }
                }
            }
            catch
            {
            }
            // A second instance gets its process id appended, e.g. MyApp_4321.log, so two
            // processes don't append to one file.
            logFile = Path.Combine(Path.GetTempPath(), appName + (secondInstance ? "_" + Process.GetCurrentProcess().Id : string.Empty) + ".log");
        }

        public static void LogDebugMessage(string message, IndentType indentType = IndentType.None)
        {
            if (!IsDebug || logFile == null)
            {
                return;
            }
            lock (logLock)
            {
                // Outdent takes effect before the line is written and Indent after it, so an
                // Indent line and its matching Outdent line share a level. For example, an Indent
                // at level 0 writes with no spaces, the following lines get two, and the Outdent
                // line is back at zero.
                if (indentType == IndentType.Outdent && indentLevel > 0)
                {
                    indentLevel--;
                }
                try
                {
                    File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + Thread.CurrentThread.ManagedThreadId + "] " +
                        new string(' ', indentLevel * 2) + message + Environment.NewLine);
                }
                catch
                {
                }
                if (indentType == IndentType.Indent)
                {
                    indentLevel++;
                }
            }
        }
    }
}
