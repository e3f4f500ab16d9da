/*
 * Data holders: TranslationPair links a word to one language's translation, TranslationComplete
 * holds a word in seven languages, and TextInitializator stores a start word.
 */
using UnityEngine;
using UnityEngine.UI;

class TranslationPair
{
    public string language;
    public string word = "";
    public string translation = "";
}
public class TranslationComplete
{
    public string word = "";
    public string english = "";
    public string german = "";
    public string french = "";
    public string polish = "";
    public string czech = "";
    public string macedonian = "";
    public string portugal = "";
}

class TextInitializator : MonoBehaviour
{
    public string startWord = "";
}
