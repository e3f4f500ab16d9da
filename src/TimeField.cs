/*
 * Serializable pair of input fields for an hour and minutes.
 */
using UnityEngine.UI;

[System.Serializable]
public class TimeField {
    public InputField hour;
    public InputField minutes;
}
