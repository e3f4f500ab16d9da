/*
 * Holds shared audio sources behind a lazily found singleton; ClickSound hands playback of the
 * click source to Settings.CheckVariantYesNo under the key "clickSound", which decides whether to
 * run it.
 */
using PELVIREX;
using UnityEngine;
using UnityEngine.Events;

public class AudioController : MonoBehaviour
{
    public AudioSource help;
    public AudioSource ding;
    public AudioSource click;

    private static AudioController instance;
    public static AudioController Instance
    {
        get
        {
            if (instance == null)
            {
                // FindObjectsOfTypeAll also returns inactive objects; the first match is cached,
                // and with none loaded, indexing [0] throws.
                instance = Resources.FindObjectsOfTypeAll(typeof(AudioController))[0] as AudioController;
            }

            return instance;
        }
    }

    public void ClickSound()
    {
        Settings.CheckVariantYesNo("clickSound", delegate () {
            click.Play();
        });
    }
}
