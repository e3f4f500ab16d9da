using System.Collections.Generic;
using PELVIREX;
using UnityEngine;

/// <summary>
/// Translates the app's Polish texts into the language chosen in the settings. A language's
/// translations are read from Resources/Translations/&lt;language&gt; (JSON: Polish text to the
/// translation); a text without a translation stays Polish.
/// </summary>
public class TextTranslationModule
{
    public const string sourceLanguage = "Polish";

    private static TextTranslationModule instance;
    private static readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>();

    public static TextTranslationModule Instance
    {
        get
        {
            if (instance == null)
                instance = new TextTranslationModule();
            return instance;
        }
    }

    /// <summary>
    /// The text in the given language (the current one when none is given).
    /// </summary>
    public static string GetWord(string text, string language = null)
    {
        if (string.IsNullOrEmpty(text))
            return text;
        if (string.IsNullOrEmpty(language))
            language = Lang.self != null ? Lang.GetCurrentLanguage() : null;
        if (string.IsNullOrEmpty(language) || language == sourceLanguage)
            return text;

        Dictionary<string, string> table = GetTable(language);
        string translated;
        if (table != null && table.TryGetValue(text, out translated) && !string.IsNullOrEmpty(translated))
            return translated;
        return text;
    }

    /// <summary>
    /// Shows the pictograms' names in the current language.
    /// </summary>
    public static void ChangePictogramLanguages()
    {
        string language = Lang.self != null ? Lang.GetCurrentLanguage() : null;
        if (string.IsNullOrEmpty(language) || language == sourceLanguage)
            return;
        foreach (Pictogram pictogram in Data.pictograms.Values)
            pictogram.name = GetWord(pictogram.name, language);
    }

    /// <summary>
    /// The ISO language code of a system language name (as Application.systemLanguage gives
    /// it), the part of a voice's culture that names its language, e.g. "Polish" gives "pl".
    /// An unknown name gives an empty text, which every culture contains.
    /// </summary>
    public string GetCountryCode(string systemLanguage)
    {
        switch (systemLanguage)
        {
            case "Polish": return "pl";
            case "English": return "en";
            case "German": return "de";
            case "French": return "fr";
            case "Spanish": return "es";
            case "Italian": return "it";
            case "Portuguese": return "pt";
            case "Dutch": return "nl";
            case "Czech": return "cs";
            case "Slovak": return "sk";
            case "Russian": return "ru";
            case "Ukrainian": return "uk";
            case "Lithuanian": return "lt";
            case "Hungarian": return "hu";
            case "Swedish": return "sv";
            case "Norwegian": return "no";
            case "Danish": return "da";
            case "Finnish": return "fi";
            default: return string.Empty;
        }
    }

    private static Dictionary<string, string> GetTable(string language)
    {
        Dictionary<string, string> table;
        if (tables.TryGetValue(language, out table))
            return table;
        table = null;
        TextAsset asset = Resources.Load<TextAsset>("Translations/" + language);
        if (asset != null)
            table = new JSONObject(asset.text).ToDictionary();
        tables[language] = table;
        return table;
    }
}
