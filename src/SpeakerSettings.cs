using UnityEngine;

/// <summary>
/// The volume and tempo arrays hold the real values, indexed by the chosen options.
/// </summary>
[System.Serializable]
public class SpeakerSettings
{
    /// <summary>
    /// The volumes (max for the app).
    /// </summary>
    public float[] volumes;
    /// <summary>
    /// The tempos (max for the app).
    /// </summary>
    public float[] tempos;
    /// <summary>
    /// The reading speed
    /// </summary>
    public float rate = 1f;
    /// <summary>
    /// The volume.
    /// </summary>
    public float volume = 1f;

    /// <summary>
    /// Initialize this instance.
    /// </summary>
	public void Initialize()
    {
        // The "volume" and "readingTempo" settings must exist, and their indexes must fit the
        // arrays.
        volume = volumes[PELVIREX.Settings.GetVariantsObj("volume").current];
        rate = tempos[PELVIREX.Settings.GetVariantsObj("readingTempo").current];   

    }
}
