using System.Collections.Generic;
using UnityEngine;

namespace PELVIREX
{
    /// <summary>
    /// The app-wide "please wait" bar. Every Run adds its text; Stop with a text removes that one,
    /// Stop without a text ends them all. The bar is shown while any text is left.
    /// </summary>
    public static class LoadBar
    {
        private static readonly List<string> running = new List<string>();
        private static string operation = string.Empty;

        public static void Run(string text)
        {
            running.Add(text ?? string.Empty);
            Debug.Log("LoadBar: " + text);
        }

        public static void Stop(string text = null)
        {
            if (text == null)
                running.Clear();
            else
                running.Remove(text);

            if (running.Count == 0)
            {
                operation = string.Empty;
                Debug.Log("LoadBar: koniec");
            }
        }

        public static bool IsActive()
        {
            return running.Count > 0;
        }

        /// <summary>
        /// The step now in progress, shown under the bar's text.
        /// </summary>
        public static void LogOperation(string text)
        {
            operation = text;
            Debug.Log("LoadBar: " + text);
        }
    }
}
