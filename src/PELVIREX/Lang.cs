/*
 * Loads translation tables from JSON files into a dictionary keyed by language name, tracks the
 * selected language and refreshes registered UI texts when it changes. Awake stores the instance
 * in self and makes sure a Languages folder exists under the persistent data path. It then either
 * refreshes that folder from bundled Resources or reads the files already in it. One frame later
 * LateInit picks the starting language, reloads texts, hooks the choice into Settings and fires
 * listeners. Every static member reaches its state through self, so Awake must have run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PELVIREX
{
    public class Lang : MonoBehaviour
    {
        /// <summary>
        /// Bundled data version: when it is higher than the LangVersion stored in PlayerPrefs,
        /// TakeFromResources replaces the files on disk, e.g. stored 1 with version 2 forces a
        /// fresh copy.
        /// </summary>
        public int version = 1;
        private string currentLang;
        private string langsPath;
        /// <summary>
        /// Set at the start of LateInit; from then on AddUIText reloads a new text at once instead
        /// of leaving it to the first ReloadUITexts.
        /// </summary>
        private bool started;

        private List<LanguageTextUnit> UITexts = new List<LanguageTextUnit>();
        /// <summary>
        /// Keyed by resource asset name or by file name in the Languages folder; the same key is
        /// saved under the Lang PlayerPrefs entry and listed in Settings.
        /// </summary>
        private Dictionary<string, Language> languages = new Dictionary<string, Language>();
        private UnityEvent listeners = new UnityEvent();

        public enum CaseType
        { original, UPPERCASE, Firstletter, lowercase }
        public static Lang self;

        public Lang()
        {
        }

        #region Inicjalizacja
        IEnumerator LateInit()
        {
            // Waits one frame so other components get the chance to register texts and listeners
            // before the language is applied.
            yield return null;
            started = true;

            // Priority: a saved choice that still names a loaded language, then the device's
            // system language name (SystemLanguage.English gives "English"), then the first entry
            // the dictionary enumerates.
            if (PlayerPrefs.HasKey("Lang") && languages.ContainsKey(PlayerPrefs.GetString("Lang")))
            {
                currentLang = PlayerPrefs.GetString("Lang");
                Debug.Log("currentLang from PlayerPrefs :" + currentLang);
            }
            else if(languages.Count > 0)
            {
                if (languages.ContainsKey(Application.systemLanguage.ToString()))
                {
                    currentLang = Application.systemLanguage.ToString();
                    Debug.Log("currentLang from systemLanguage :" + currentLang);
                }
                else
                    foreach (KeyValuePair<string, Language> keypair in languages)
                    {
                        currentLang = keypair.Key;
                        break;
                    }

                // Saves the fallback pick so the next launch takes the first branch.
                PlayerPrefs.SetString("Lang", currentLang);
            }
            else
            {
                // With no languages, started is already true but currentLang stays null, no texts
                // are reloaded and listeners never fire.
                Debug.LogError("No languages detected!");
                yield break;
            }

            if(!languages.ContainsKey(currentLang))
            {
                Debug.LogError("Language set in player prefs does not exist!");
                yield break;
            }

            ReloadUITexts();

            // When enabled, the language names are published as a Settings variant in the general
            // group with the current one preselected, and OnLangChange is attached so picking a
            // variant calls SetLanguage.
            if (Settings.self.multilanguage)
            {
                int currentID = 0;
                List<string> names = GetAvailableLanguages();

                // The variant is stored by index, so this finds currentLang's position in the
                // order GetAvailableLanguages returns; it stays 0 if not found.
                for (int i = 0; i < names.Count; i++)
                {
                    if (currentLang == names[i])
                    {
                        currentID = i;
                        break;
                    }
                }

                Settings.AddVariantsObj(new VariantsObj("language", names, currentID),
                                        "general", true);
                Settings.AddChangedEventListener(OnLangChange, "language");
            }
            else
                Settings.RemoveObj("language");
            listeners.Invoke();
        }

        void OnLangChange()
        {
            // The variant text is a language key because the variant list was built from
            // GetAvailableLanguages.
            SetLanguage(Settings.GetVariantsObj("language").GetCurrentVariant());
        }

        void Awake()
        {
            self = this;
            // The folder must exist before TakeFromResources or LoadLanguages list its files.
            PreparePath();

            // TakeFromResources fills languages itself when it copies, so the folder is read only
            // when it returns false.
            if(!TakeFromResources())
            {
                LoadLanguages();
            }
            StartCoroutine(LateInit());
        }

        void PreparePath()
        {
            langsPath = System.IO.Path.Combine(Application.persistentDataPath, "Languages");
            if (!System.IO.Directory.Exists(langsPath))
                System.IO.Directory.CreateDirectory(langsPath);
        }

        bool TakeFromResources() /** Sprawdza i pobiera jezyki do os */
        {
            int currentVersion = 0;
            // The copy is skipped only when a stored version is at least the current one and the
            // folder holds at least one file; a missing key, older version or empty folder leads
            // to a full refresh.
            if (PlayerPrefs.HasKey("LangVersion"))
            {
                currentVersion = PlayerPrefs.GetInt("LangVersion");
                if(currentVersion >= version && new System.IO.DirectoryInfo(langsPath).GetFiles().Length > 0)
                    return false;
            }

            PlayerPrefs.SetInt("LangVersion", version);

            // Clears every file first, so files not in the bundle are not picked up by a later
            // LoadLanguages.
            RemoveOldLangFiles();
            UnityEngine.Object[] OBJLanguages = Resources.LoadAll("Languages");
            foreach (UnityEngine.Object OBJInput in OBJLanguages)
            {
                // Each asset's text is parsed as JSON, written to a file named after the asset and
                // added under that same name.
                Language result = new Language(new JSONObject(OBJInput.ToString()));
                result.Save(System.IO.Path.Combine(langsPath, OBJInput.name));
                languages.Add(OBJInput.name, result);
            }
            Resources.UnloadUnusedAssets();
            return true;
        }

        void ReloadUITexts()
        {
            // RemoveAt(i--) steps back so the element shifted into slot i is still visited: with
            // [a, null, b], removing index 1 moves b to index 1, which the loop checks next.
            for (int i = 0; i < UITexts.Count; i++)
            {
                if (UITexts[i] == null)
                    UITexts.RemoveAt(i--);
                else
                    UITexts[i].Reload();
            }
        }
        /// <summary>
        /// One language per file, keyed by the full file name including any extension; each file
        /// must hold JSON that the Language path constructor can read.
        /// </summary>
        void LoadLanguages() /** Przenosi jezyki do słownika */
        {
            System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(langsPath);
            System.IO.FileInfo[] fileInfo = info.GetFiles();
            foreach (System.IO.FileInfo f in fileInfo)
                languages.Add(f.Name, new Language(System.IO.Path.Combine(langsPath, f.Name)));
        }

        void RemoveOldLangFiles()
        {
            System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(langsPath);
            System.IO.FileInfo[] fileInfo = info.GetFiles();
            foreach (System.IO.FileInfo f in fileInfo)
                System.IO.File.Delete(f.FullName);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Rereads the folder from scratch but leaves currentLang, UI texts and listeners as they
        /// are, so the new content shows on the next Get or SetLanguage.
        /// </summary>
        public static void ForceReloadLanguages()
        {
            self.languages.Clear();
            System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(self.langsPath);
            System.IO.FileInfo[] fileInfo = info.GetFiles();
            foreach(System.IO.FileInfo f in fileInfo)
                self.languages.Add(f.Name, new Language(System.IO.Path.Combine(self.langsPath, f.Name)));
        }

        /** Zwraca liste języków */
        public static List<string> GetAvailableLanguages()
        {
            // Order follows the dictionary's enumeration, which LateInit relies on to map
            // currentLang to a variant index.
            List<string> result = new List<string>();
            foreach (KeyValuePair<string, Language> keypair in self.languages)
                result.Add(keypair.Key);
            return result;
        }

        public string this[string key]
        {
            get
            {
                // Uses the current language and original case.
                return Get(key);
            }
        }

        /** Ustawia jezyk */
        public static void SetLanguage(string language)
        {
            language.Log("Set language: ");
            // An unknown name is only logged; the current language, listeners and saved choice
            // stay as they were.
            if (self.languages.ContainsKey(language))
            {
                self.currentLang = language;
                // Listeners run before the UI texts reload; both see the new currentLang.
                self.listeners.Invoke();
                self.ReloadUITexts();
                PlayerPrefs.SetString("Lang", language);
            }
            else
                Debug.LogError("There is no language named " + language + "!");
        }

        /** Dodanie słucha do zmiany języka */
        public static void AddListener(UnityAction Action)
        {
            self.listeners.AddListener(Action);
        }

        /** Pobierze słowo ze słownika */
        public static string GetFromOldDictionary(string name, CaseType caseType = CaseType.original,
                                        string languageKey = null)
        {
            // Null or empty names come back unchanged; an unknown language logs and returns the
            // name, and a missing entry returns the name through Language.Get.
            if (string.IsNullOrEmpty(name))
                return name;

            if (string.IsNullOrEmpty(languageKey))
                languageKey = self.currentLang;

            string result;
            if (self.languages.ContainsKey(languageKey))
                result = self.languages[languageKey].Get(name);
            else
            {
                Debug.LogError("No " + languageKey + " language in languages dictionary!");
                return name;
            }

            // Case changes are skipped for results of one character or fewer; Firstletter turns
            // "hello" into "Hello" and leaves the rest as is.
            if (!string.IsNullOrEmpty(result) && result.Length > 1)
                switch (caseType)
                {
                    case CaseType.UPPERCASE:
                        result = result.ToUpper();
                        break;
                    case CaseType.Firstletter:
                        char first = result.First();
                        result = first.ToString().ToUpper() + result.Substring(1);
                        break;
                    case CaseType.lowercase:
                        result = result.ToLower();
                        break;
                    default:
                        break;
                }

            return result;
        }

        /** Pobierze słowo ze słownika */
        public static string Get(string name, CaseType caseType = CaseType.original,
                                        string languageKey = null) 
        {
            if (string.IsNullOrEmpty(name))
                return name;

            // Unlike GetFromOldDictionary, the entry is always read from the language keyed
            // "Polish", and that text goes to TextTranslationModule.GetWord with the target key;
            // the target only has to exist in languages for the lookup to proceed.
            string result;
            if (string.IsNullOrEmpty(languageKey))
            {
                languageKey = self.currentLang;
                if (self.languages.ContainsKey(languageKey))
                    result = TextTranslationModule.GetWord(self.languages["Polish"].Get(name), self.currentLang);
                else
                {
                    Debug.LogError("No " + languageKey + " language in languages dictionary!");
                    return name;
                }
            }
            else if (self.languages.ContainsKey(languageKey))
                result = TextTranslationModule.GetWord(self.languages["Polish"].Get(name), languageKey);
            else
            {
                Debug.LogError("No " + languageKey + " language in languages dictionary!");
                return name;
            }

            if (!string.IsNullOrEmpty(result) && result.Length > 1)
                switch (caseType)
                {
                    case CaseType.UPPERCASE:
                        result = result.ToUpper();
                        break;
                    case CaseType.Firstletter:
                        char first = result.First();
                        result = first.ToString().ToUpper() + result.Substring(1);
                        break;
                    case CaseType.lowercase:
                        result = result.ToLower();
                        break;
                    default:
                        break;
                }

            return result;
        }

        /** Sprawdza czy jest słowo w jezykach */
        public static bool HasKey(string name)
        {
            // Checks every language without stopping early and logs each one missing the key; with
            // no languages loaded it returns true.
            bool hasPhraze = true;
            foreach (KeyValuePair<string, Language> pair in self.languages)
                if (!pair.Value.HasKey(name))
                {
                    Debug.LogWarning("Language " + pair.Key + " has not key named " + name);
                    hasPhraze = false;
                }
            return hasPhraze;
        }

        /** Sprawdza czy jest słowo w jezykach */
        public static bool HasValue(string value)
        {
            bool hasPhraze = true;
            foreach (KeyValuePair<string, Language> pair in self.languages)
                if (!pair.Value.HasValue(value))
                {
                    Debug.LogWarning("Language " + pair.Key + " has not value " + value);
                    hasPhraze = false;
                }
            return hasPhraze;
        }

        /** Sprawdzi czy w każdym jezyku sa opisy */
        public static bool Check(params string[] names)
        {
            // Returns true when at least one name is absent from at least one language, the
            // opposite sense of HasKey; each such name gets one error listing the languages
            // lacking it, e.g. " English German".
            bool hasRealEmpty = false;

            for(int i = 0; i < names.Length; i++)
            {
                string missing = string.Empty;
                foreach (KeyValuePair<string, Language> keypair in self.languages)
                {
                    if (!keypair.Value.HasKey(names[i]))
                        missing += " " + keypair.Key;
                }

                if(!string.IsNullOrEmpty(missing))
                {
                    hasRealEmpty = true;
                    Debug.LogError("There is no " + names[i] + " in dictionaries:" + missing);
                }
            }

            return hasRealEmpty;
        }

        /** Dodanie obiektu text do automatycznej podmiany */
        public static void AddUIText(LanguageTextUnit textUnit)
        {
            // Texts added before LateInit wait for its ReloadUITexts; later ones load right away.
            self.UITexts.Add(textUnit);
            if (self.started)
                textUnit.Reload();
        }

        /** Zwaraca aktualny język */
        public static string GetCurrentLanguage()
        {
            // Null until LateInit has chosen a language.
            return self.currentLang;
        }
        #endregion
    }
}
