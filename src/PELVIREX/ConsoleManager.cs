using UnityEngine;

namespace PELVIREX
{
    /// <summary>
    /// The app's debug console: it collects the log while it listens, and its command line can be
    /// filled from a log line (LogScript).
    /// </summary>
    public static class ConsoleManager
    {
        /// <summary>
        /// While true, the console keeps the app's input for itself.
        /// </summary>
        public static bool Blocking;

        private static bool listening;
        private static string commandLine = string.Empty;
        private static readonly System.Text.StringBuilder log = new System.Text.StringBuilder();

        /// <summary>
        /// Starts collecting the log (done once, on first use of the console).
        /// </summary>
        private static void AddToListener()
        {
            if (listening)
                return;
            listening = true;
            Application.logMessageReceived += OnLog;
        }

        /// <summary>
        /// Stops collecting the log, e.g. before the scene is reloaded.
        /// </summary>
        public static void RemoveFromListener()
        {
            if (!listening)
                return;
            listening = false;
            Application.logMessageReceived -= OnLog;
        }

        /// <summary>
        /// Puts the text into the console's command line.
        /// </summary>
        public static void InsertTextToConsole(string text)
        {
            AddToListener();
            commandLine = text ?? string.Empty;
            Debug.Log("Konsola: " + commandLine);
        }

        private static void OnLog(string condition, string stackTrace, LogType type)
        {
            log.AppendLine(condition);
        }
    }
}
