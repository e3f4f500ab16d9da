using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX
{
    /// <summary>
    /// Keeps the Text of its object in the current language: the text is the translations of the
    /// parameters' keys, joined with spaces. It is refreshed by Lang whenever the language changes.
    /// </summary>
    public class LanguageTextUnit : MonoBehaviour
    {
        public List<LanguageTextUnitParam> parameters = new List<LanguageTextUnitParam>();

        /// <summary>
        /// Registered in Start, so parameters added right after AddComponent are in place.
        /// </summary>
        private void Start()
        {
            Lang.AddUIText(this);
        }

        public void Reload()
        {
            Text text = GetComponent<Text>();
            if (text == null)
                return;
            List<string> parts = new List<string>();
            foreach (LanguageTextUnitParam p in parameters)
                parts.Add(Lang.Get(p.key));
            text.text = string.Join(" ", parts);
        }
    }

    [System.Serializable]
    public class LanguageTextUnitParam
    {
        public string key;

        public LanguageTextUnitParam(string key)
        {
            this.key = key;
        }
    }
}
