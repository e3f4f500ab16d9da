/*
 * Holds one language's translations as a string-to-string map. It can start empty or be filled
 * from a JSON file, a parsed JSON object or a caller's dictionary, and it can be saved back as
 * JSON. Lookups fall back to the key itself, so an untranslated key shows as its own name.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace PELVIREX
{
    public class Language
    {
        private Dictionary<string, string> sentences;

        public Language()
        {
            sentences = new Dictionary<string, string>();
        }

        public Language(string path)
        {
            string result = IO.ReadFromFile(path);
            JSONObject json = new JSONObject(result);
            sentences = json.ToDictionary();
        }

        public Language(JSONObject json)
        {
            sentences = json.ToDictionary();
        }

        /// <summary>
        /// Stores the caller's dictionary itself, so later changes to it show up here;
        /// Set(Dictionary) does the same.
        /// </summary>
        public Language(Dictionary<string, string> sentences)
        {
            this.sentences = sentences;
        }

        /** Zmiana klucza w słowniku */
        public int ChangeKey(string oldKey, string newKey)
        {
            // Returns 0 on success, 1 when oldKey is absent and 2 when newKey is taken; the value
            // is added under the new key before the old one is removed.
            if(!sentences.ContainsKey(oldKey))
            {
                Debug.LogError(oldKey + " key no exist in dictionary!");
                return 1;
            }

            if(sentences.ContainsKey(newKey))
            {
                Debug.LogError("Key " + newKey + " already exist in dictionary!");
                return 2;
            }

            sentences.Add(newKey, sentences[oldKey]);
            sentences.Remove(oldKey);
            return 0;
        }

        /** Dodaje lub zamienia */
        public void Set(string name, string sentence)
        {
            if (sentences.ContainsKey(name))
                sentences[name] = sentence;
            else
                sentences.Add(name, sentence);
        }

        /** Nadpisuje całość */
        public void Set(Dictionary<string, string> sentences)
        {
            this.sentences = sentences;
        }

        /** Pobiera słowo */
        public string Get(string name)
        {
            // A missing name returns the name itself, e.g. Get("Start") with no entry yields
            // "Start".
            if (sentences.ContainsKey(name))
                return sentences[name];
            else
                return name;
        }

        /** Czy zawiera klucz */
        public bool HasKey(string key)
        {
            return sentences.ContainsKey(key);
        }

        /** Czy zawiera wartość */
        public bool HasValue(string value)
        {
            return sentences.ContainsValue(value);
        }

        /** Usuwa z słownika */
        public void RemoveSentence(string key)
        {
            if(sentences.ContainsKey(key))
                sentences.Remove(key);
            else
                Debug.LogWarning("No key " + key + " in this dictionary");
        }

        /** Pobiera posortowany słownik */
        public Dictionary<string, string> GetAll()
        {
            // Builds a separate dictionary, inserted in ascending key order, so edits to the
            // result leave sentences unchanged.
            Dictionary<string, string> sortDic = new Dictionary<string, string>();

            foreach (var pair in sentences.OrderBy(kvp => kvp.Key))
                sortDic.Add(pair.Key, pair.Value);

            return sortDic;
        }

        /** Zapis do pliku */
        public void Save(string path)
        {
            JSONObject json = new JSONObject(sentences);
            IO.SaveToFile(path, json.ToString());
        }
    }
}
