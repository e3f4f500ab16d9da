using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX
{
    /// <summary>
    /// The app-wide "please wait" bar. Every Run adds its text; Stop with a text removes that one,
    /// Stop without a text ends them all. The bar (StaticElements' loader: its first Text the latest
    /// running text, its second the step) is shown while any text is left.
    /// </summary>
    public static class LoadBar
    {
        private static readonly List<string> running = new List<string>();
        private static string operation = string.Empty;

        public static void Run(string text)
        {
            running.Add(text ?? string.Empty);
            Debug.Log("LoadBar: " + text);
            Show();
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
            Show();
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
            Show();
        }

        /// <summary>
        /// The scene's loader as the texts stand; a scene without StaticElements (Preload) shows none.
        /// </summary>
        private static void Show()
        {
            Object[] statics = Resources.FindObjectsOfTypeAll(typeof(StaticElements));
            GameObject loader = statics.Length > 0 ? ((StaticElements)statics[0]).loader : null;
            if (loader == null)
                return;
            loader.SetActive(running.Count > 0);
            Text[] texts = loader.GetComponentsInChildren<Text>(true);
            if (texts.Length > 0)
                texts[0].text = running.Count > 0 ? running[running.Count - 1] : string.Empty;
            if (texts.Length > 1)
                texts[1].text = operation;
        }
    }
}
