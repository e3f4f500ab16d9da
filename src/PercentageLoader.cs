/*
 * Shows a progress panel with a message, an integer percentage and a circular fill, reached
 * through a lazily found static Instance. Disable hides the panel and resets the fill to zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class PercentageLoader : MonoBehaviour
{
    private static PercentageLoader instance;

    public Text message;
    public Text percentage;
    public Image circle;

    public static PercentageLoader Instance
    {
        get {
            if (instance == null)
            {
                instance = Resources.FindObjectsOfTypeAll(typeof(PercentageLoader))[0] as PercentageLoader;
            }

            return instance;
        }
    }

    public void Enable()
    {
        gameObject.SetActive(true);
    }

    public void Disable()
    {
        gameObject.SetActive(false);
        circle.fillAmount = 0f;
    }

    public void Actualize(string msg, int current, int all)
    {
        message.text = msg;
        // Integer division; with all 0 it shows "0%". With current 3 and all 8 this shows "37%"
        // and a fill of 0.375.
        percentage.text = (all > 0 ? current * 100 / all : 0) + "%";

        // When current or all is zero, the previous fill is kept rather than set to zero.
        if (current > 0 && all > 0)
        {
            circle.fillAmount = (float)current / all;
        }
    }
}
