/*
 * Drives text-to-speech through RTVoice. On start, and after a return from the background, it
 * polls until an engine with voices is available. It then registers speech start and complete
 * handlers that keep the static isReading flag, publishes the voice list as the "voices" setting,
 * and builds a static Wrapper from the chosen voice, rate and volume. Changes to voices, volume or
 * reading tempo rebuild the wrapper. Read and Silencio are static and use this shared state, so
 * any caller can speak once a controller has initialized.
 */
using Crosstales.RTVoice.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class SpeakerController : MonoBehaviour
{
    /// <summary>
    /// The number of tries for read voices.
    /// </summary>
    private int speakerTries = 5;
    /// <summary>
    /// The speaker settings.
    /// </summary>
    public SpeakerSettings speakerSettings;
    /// <summary>
    /// The prefab of android settings button.
    /// </summary>
    public GameObject adnroidButtonPrefab;
    /// <summary>
    /// The is reading.
    /// </summary>
    private static bool isReading = false;
    /// <summary>
    /// The wrapper containing data for speaker.
    /// </summary>
    private static Wrapper wrapper;
    /// <summary>
    /// Determines if the TTS is turned on and can be used (is available).
    /// </summary>
    private static bool isReady = false;


    /// <summary>
    /// The is listeners initialized.
    /// </summary>
    private bool isListenersInitialized = false;
    /// <summary>
    /// Determines if the message about missing TTS has been showed.
    /// </summary>
    private static bool showedMessageNoTTS = false;
    /// <summary>
    /// Determines if the message about TTS on mute has been showed.
    /// </summary>
    private static bool showeMessageNoAudio = false;
    /// <summary>
    /// The source of audio.
    /// </summary>
    public AudioSource aSource;
    /// <summary>
    /// The speak complete.
    /// </summary>
    private static Crosstales.RTVoice.SpeakComplete speakComplete;
    /// <summary>
    /// The speak start.
    /// </summary>
    private static Crosstales.RTVoice.SpeakStart speakStart;

    /// <summary>
    /// The was background.
    /// </summary>
    private bool wasBackground = false;

    /// <summary>
    /// Unity Start - Prepare all important elements, check if the speaker is avaible.
    /// </summary>
    private void Start()
    {
        // The flags are static and outlive scene reloads, so Start resets them before the first
        // availability check.
        speakerTries = 5;
        isReading = false;
        isReady = false;
        // The coroutine is started by name so that OnApplicationPause can stop it with
        // StopCoroutine(string).
        StartCoroutine("CheckVoices");    
    }
    /// <summary>
    /// Initializes the speaker.
    /// </summary>
    private void InitializeSpeaker()
    {
        if (!isReady)
        {
            PELVIREX.UI.Dialogs.Information.Create("Uwaga", "Brak dostępnych lektorów dla modułu TTS. Odczytywanie wiadomości oraz powiadomień będzie niemożliwe.", null, PELVIREX.UI.Dialogs.Information.InfoType.Info);

            // Without voices, a one-entry placeholder list at index 0 keeps the voices setting
            // present, so the settings button can still be attached.
            PELVIREX.Settings.AddVariantsObj(new PELVIREX.VariantsObj("voices", new List<string> { "brak" }, 0), "voiceSettings");

            StartCoroutine(SetButtonAndroid());
        }
        else
        {
            // Each handler is created once and kept in a static field; together they set isReading
            // true when speech starts and false when it completes.
            if (speakComplete == null)
            {
                speakComplete = (result) =>
                {
                    isReading = false;

                };
            }
            Crosstales.RTVoice.Speaker.OnSpeakComplete += speakComplete;


            if (speakStart == null)
            {
                speakStart = (result) =>
                {
                    isReading = true;

                };
            }
            Crosstales.RTVoice.Speaker.OnSpeakStart += speakStart;

            List<string> voiceData = new List<string>();

            foreach (Crosstales.RTVoice.Model.Voice v in Crosstales.RTVoice.Speaker.Voices)
            {
                // Entries read "name (culture)" in engine order, so an entry's index equals the
                // voice index that Initialize looks up.
                voiceData.Add(v.Name + " (" + v.Culture + ")");
            }
            {
                PELVIREX.VariantsObj voicesSetting = PELVIREX.Settings.GetVariantsObj("voices");
                if (voicesSetting != null)
                {
                    int voiceIndex = voicesSetting.current;
                    // A stored index past the end of the voice list is replaced by the
                    // system-language match, for example index 3 with only 2 voices. A valid
                    // stored choice is kept.
                    if (Crosstales.RTVoice.Speaker.Voices.Count <= voiceIndex)
                    {
                        voiceIndex = FindLanguage(TextTranslationModule.Instance.GetCountryCode(Application.systemLanguage.ToString()));
                        Debug.Log("voice speak: " + TextTranslationModule.Instance.GetCountryCode(Application.systemLanguage.ToString()));
                    }

                    PELVIREX.Settings.AddVariantsObj(new PELVIREX.VariantsObj("voices", voiceData, voiceIndex), "voiceSettings");
                    StartCoroutine(SetButtonAndroid());
                }
                else
                {
                    Debug.Log("voice speak: " + TextTranslationModule.Instance.GetCountryCode(Application.systemLanguage.ToString()));
                    // With no stored setting, the default is the first voice matching the system
                    // language, or 0 when none matches.
                    PELVIREX.Settings.AddVariantsObj(new PELVIREX.VariantsObj("voices", voiceData, FindLanguage(TextTranslationModule.Instance.GetCountryCode(Application.systemLanguage.ToString()))), "voiceSettings");
                    StartCoroutine(SetButtonAndroid());
                }

                // Initialize runs now for the current settings. The listeners are added only once
                // per controller, so later setting changes rebuild the wrapper without duplicate
                // subscriptions.
                Initialize();
                if (!isListenersInitialized)
                {
                    PELVIREX.Settings.AddChangedEventListener(Initialize, "voices");
                    PELVIREX.Settings.AddChangedEventListener(Initialize, "volume");
                    PELVIREX.Settings.AddChangedEventListener(Initialize, "readingTempo");
                    isListenersInitialized = true;
                }
            }
        }
    }
    /// <summary>
    /// Unity On Pause - Reinitializes speaker after return to the app.
    /// </summary>
    /// <param name="isPaused">If set to <c>true</c> is paused.</param>
    private void OnApplicationPause(bool isPaused)
    {
        // A false call before any pause also takes the else branch and only sets wasBackground. A
        // later resume resets the tries and restarts the availability check.
        if (!isPaused && wasBackground)
        {
            speakerTries = 5;
            isReading = false;
            isReady = false;
            StopCoroutine("CheckVoices");
            StartCoroutine("CheckVoices");
        }
        else
        {
            wasBackground = true;
        }
    }
    /// <summary>
    /// Checks the voices.
    /// </summary>
    /// <returns>The voices.</returns>
    IEnumerator CheckVoices()
    {
        Extensions.Log("Check Voices", string.Empty);
        yield return new WaitForSeconds(1);

        if (CheckAvaibility())
        {
            InitializeSpeaker();
            yield break;
        }

        // A retry starts a new CheckVoices, which runs up to its one-second wait; then the
        // decrement below follows. Starting from 5, this gives six checks, about six seconds,
        // before the placeholder list and the warning are shown.
        if (speakerTries > 0)
        {
            StartCoroutine("CheckVoices");
        }
        else
        {
            PELVIREX.Settings.AddVariantsObj(new PELVIREX.VariantsObj("voices", new List<string> { "brak" }, 0), "voiceSettings");
            StartCoroutine(SetButtonAndroid());
            PELVIREX.UI.Dialogs.Information.Create("Uwaga", "Brak dostępnych lektorów dla modułu TTS. Odczytywanie wiadomości oraz powiadomień będzie niemożliwe.", null, PELVIREX.UI.Dialogs.Information.InfoType.Info);
        }
        speakerTries--;
    }
    /// <summary>
    /// Finds the selected language.
    /// </summary>
    /// <returns>The language.</returns>
    /// <param name="culture">Culture.</param>
    int FindLanguage(string culture)
    {
        // Returns the index of the first voice whose culture contains the code; for example, "pl"
        // matches "pl-PL". With no match, it falls back to voice 0.
        foreach (Crosstales.RTVoice.Model.Voice v in Crosstales.RTVoice.Speaker.Voices)
        {
            if (v.Culture.Contains(culture))
                return Crosstales.RTVoice.Speaker.Voices.IndexOf(v);
        }
        return 0;
    }
    /// <summary>
    /// Sets the button android.
    /// </summary>
    /// <returns>The button android.</returns>
    IEnumerator SetButtonAndroid()
    {
        // Polls once per frame until the settings UI has created the voices entry, then attaches
        // the button beneath it.
        while (true)
        {
            yield return null;
            if (PELVIREX.Settings.self.instances.ContainsKey("voices"))
                break;
        }

        GameObject go = Instantiate(adnroidButtonPrefab);
        go.transform.SetParent(PELVIREX.Settings.self.instances["voices"].transform);
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.localScale = Vector3.one;
        // These offsets inset the button 15 units horizontally and 10 vertically from its anchors.
        rt.offsetMin = new Vector2(15, 10);
        rt.offsetMax = new Vector2(-15, -10);
    }
    /// <summary>
    /// Checks if TTS is available.
    /// </summary>
    /// <returns><c>true</c>, if availability was checked, <c>false</c> otherwise.</returns>
    bool CheckAvaibility()
    {
        // The first query is wrapped because the engine call can throw; an exception counts as TTS
        // being unavailable.
        try
        {
            bool avaible = Crosstales.RTVoice.Speaker.isTTSAvailable;
        }
        catch (Exception ex)
        {
            Debug.Log("RTVoice exception: " + ex);
            isReady = false;
            return false;
        }

        if (!Crosstales.RTVoice.Speaker.isTTSAvailable)
        {
            Extensions.Log("TTS not available", string.Empty);
            isReady = false;
            return false;
        }
        else
        {
            // isReady becomes true only when TTS is available and at least one voice exists.
            if (Crosstales.RTVoice.Speaker.Voices.Count > 0)
            {
                isReady = true;
                return true;
            }
            else
            {
                Extensions.Log("Voices count 0", string.Empty);
                isReady = false;
                return false;
            }
        }

    }

    /// <summary>
    /// Initialize this instance.
    /// </summary>
    public void Initialize()
    {
        if (isReady)
        {
            speakerSettings.Initialize();
            // The wrapper uses the voice at the stored voices index, plus the rate and volume that
            // speakerSettings mapped from the tempo and volume indexes. Read fills in its text
            // later.
            wrapper = new Wrapper(string.Empty, Crosstales.RTVoice.Speaker.Voices[PELVIREX.Settings.GetVariantsObj("voices").current], speakerSettings.rate, 1f, speakerSettings.volume, aSource, true, string.Empty, true);
        }
        else
        {
            PELVIREX.UI.Dialogs.Information.Create(PELVIREX.Lang.Get("alert_warning"), "Brak dostępnych lektorów dla modułu TTS. Odczytywanie wiadomości oraz powiadomień będzie niemożliwe.", null, PELVIREX.UI.Dialogs.Information.InfoType.Info);
        }
    }
    /// <summary>
    /// Determines whether this instance is reading.
    /// </summary>
    /// <returns><c>true</c> if this instance is reading; otherwise, <c>false</c>.</returns>
    public static bool IsReading()
    {
        return isReading;
    }
    public static float GetSpeakTime(string text)
    {
        // Uses the wrapper's rate, so Initialize must already have built the wrapper while isReady
        // was true.
        return Crosstales.RTVoice.Speaker.ApproximateSpeechLength(text, wrapper.Rate, 175f, 0.9f);
    }
    //Czyta
    public static void Read(string text, bool stopIfTheSame = true)
    {
        // A missing audio setting counts as 1, which allows reading. Any other value only shows
        // the muted-reader warning, once per run.
        int audioMode = 1;
        if (PELVIREX.Settings.GetVariantsObj("audio") != null)
        {
            audioMode = PELVIREX.Settings.GetVariantsObj("audio").current;
        }
        if (audioMode == 1)
        {
            if (isReady)
            {
                if (!String.IsNullOrEmpty(text))
                {
                    if (IsReading())
                    {
                        // While speech is running, different text interrupts and replaces it. The
                        // same text stops it when stopIfTheSame is set, so calling Read twice with
                        // one text toggles speech off.
                        if (text != wrapper.Text)
                        {
                            Silencio();
                            wrapper.Text = text;
                            isReading = true;
                            Crosstales.RTVoice.Speaker.SpeakNative(wrapper);
                        }
                        else
                        {
                            if (stopIfTheSame)
                                Silencio();
                        }
                    }
                    else
                    {
                        // The flag is set before Silencio so that its guard passes and any
                        // leftover speech is stopped. Silencio leaves the flag false, and the
                        // OnSpeakStart handler raises it again once speech begins.
                        isReading = true;
                        wrapper.Text = text;
                        Silencio();
                        Crosstales.RTVoice.Speaker.SpeakNative(wrapper);
                    }
                }
                else
                {
                    // Null or empty text speaks nothing and only shows a toast.
                    PELVIREX.UI.Dialogs.Toast.Create("Brak tekstu do przeczytania.");
                }
            }
            else
            {
                // showedMessageNoTTS is only ever set to true in this class, so the no-TTS warning
                // appears at most once per run.
                if (!showedMessageNoTTS)
                {
                    PELVIREX.UI.Dialogs.Information.Create(PELVIREX.Lang.Get("alert_warning"), "Brak dostępnych lektorów dla modułu TTS. Odczytywanie wiadomości oraz powiadomień będzie niemożliwe.", null, PELVIREX.UI.Dialogs.Information.InfoType.Info);
                    showedMessageNoTTS = true;
                }
            }
        }
        else
        {
            if(!showeMessageNoAudio)
            {
                PELVIREX.UI.Dialogs.Information.Create(PELVIREX.Lang.Get("alert_warning"), "Lektor wyłączony - przejdź do zakładki ustawienia, aby włączyć odczytywanie komunikatów.", null, PELVIREX.UI.Dialogs.Information.InfoType.Info);
                showeMessageNoAudio = true;
            }

        }
    }
    /// <summary>
    /// Silencio.
    /// </summary>
    public static void Silencio()
    {
        // Does nothing unless the engine is ready and something is currently marked as speaking.
        if (isReady && isReading)
        {
            Crosstales.RTVoice.Speaker.Silence();
            isReading = false;
        }
    }


}
