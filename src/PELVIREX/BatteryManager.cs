using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using PELVIREX.UI.Dialogs;

namespace PELVIREX
{
    public class BatteryManager : MonoBehaviour
    {
        public Image batteryImg;
        public Sprite[] sprites;
        public Text text;
        public float interval = 1;
        public string format = "{0} %";
        bool alertDisplayed;
        float div;
        bool started;

        IEnumerator Start()
        {
            yield return null;
            div = 100f / (sprites.Length - 1);
            StartCoroutine(CheckLevel());

            started = true;
        }

        void OnApplicationFocus(bool hasFocus)
        {
            if (started)
            {
                if (hasFocus)
                {
                    RefreshLevel();
                }
            }
        }

        IEnumerator CheckLevel()
        {
            while (true)
            {
                RefreshLevel();

                yield return new WaitForSeconds(interval);
            }
        }

        void RefreshLevel()
        {
            float lvl = GetBatteryLevel();

            int spr = Mathf.RoundToInt(lvl / div);
            batteryImg.sprite = sprites[spr];

            if (lvl <= 10)
            {
                batteryImg.color = Color.red;

                if (!alertDisplayed)
                {
                    FastInfo.Create("batteryLow".LangGet(Lang.CaseType.original), Color.red, 10, null);
                    alertDisplayed = true;
                }
            }
            else
            {
                batteryImg.color = Color.white;
                alertDisplayed = false;
            }

            text.text = string.Format(format, lvl.ToString("0"));
        }

        public static float GetBatteryLevel()
        {
            if (SystemInfo.batteryLevel != -1f)
                return SystemInfo.batteryLevel * 100;

            if (Application.platform == RuntimePlatform.Android)
            {
                try
                {
                    using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                    {
                        if (jc != null)
                        {
                            using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                            {
                                if (jo != null)
                                {
                                    using (AndroidJavaObject ifilter = new AndroidJavaObject("android.content.IntentFilter", new object[1] { "android.intent.action.BATTERY_CHANGED" }))
                                    {
                                        using (AndroidJavaObject battery = jo.Call<AndroidJavaObject>("registerReceiver", new object[2] { null, ifilter }))
                                        {
                                            int level = battery.Call<int>("getIntExtra", new object[2] { "level", -1 });
                                            int scale = battery.Call<int>("getIntExtra", new object[2] { "scale", -1 });

                                            if (level == -1 || scale == -1)
                                                return 50f;

                                            return ((float)level / (float)scale) * 100f;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Extensions.Log(e.ToString(), string.Empty);
                }
            }

            return 100f;
        }
    }
}
