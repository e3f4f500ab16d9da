/*
 * Static front for a loader panel: Log shows the panel if it is hidden, sets the message and a
 * floored percentage, and fills the circle image; Stop hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class SynchLoaderCtrl : MonoBehaviour
{
    //表示文
    public Text message;
    //回るやつ
    public Image circle;
    //何％表示
    public Text percentage;
    private static SynchLoaderCtrl instance = null;
    /// <summary>
    /// Found lazily and cached; FindObjectsOfTypeAll also returns inactive objects, so the panel is
    /// found while hidden.
    /// </summary>
    public static SynchLoaderCtrl Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Resources.FindObjectsOfTypeAll(typeof(SynchLoaderCtrl)) [0] as SynchLoaderCtrl;
            }
            return instance;
        }
    }

    public static void Log(string msg, int count, int all)
    {
        if(!Instance.gameObject.activeSelf)
        {
            Instance.gameObject.SetActive(true);
        }
        Instance.message.text = msg;
        // Integer division gives a floored percent; for example 7 of 9 gives 77%, and 0 of 0
        // gives 0%.
        Instance.percentage.text = string.Format("{0}%", all > 0 ? count*100/all : 0);
        // The fill changes only for positive counts, so at 0 the circle keeps its previous fill.
        if(count > 0 && all > 0)
        {
            Instance.circle.fillAmount = (float)count / all;
        }
    }
    public static void Stop()
    {
        Instance.gameObject.SetActive(false);
    }
}
