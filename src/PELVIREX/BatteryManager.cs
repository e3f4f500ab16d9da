/*
 * Keeps a battery icon and percentage label in step with the device charge, polling on a fixed
 * interval and again whenever the app regains focus. Start waits one frame, sets the percent span
 * each sprite covers, then launches the polling loop. Both paths go through RefreshLevel, which
 * picks the sprite, tints it red with a one-time alert at 10 percent or less, and writes the
 * label. The level comes from Unity's SystemInfo, with an Android intent query and fixed defaults
 * as fallbacks.
 */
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
        float percentPerSprite;
        /// <summary>
        /// Set only after Start, so focus events before then do not refresh while percentPerSprite
        /// is still zero.
        /// </summary>
        bool started;

        IEnumerator Start()
        {
            yield return null;
            // Sprites cover 0 to 100 inclusive, so with 5 sprites each step spans 25 percent.
            percentPerSprite = 100f / (sprites.Length - 1);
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

            // With 5 sprites, a level of 60 gives 60 / 25 = 2.4, which rounds to sprite 2.
            int spriteIndex = Mathf.RoundToInt(lvl / percentPerSprite);
            batteryImg.sprite = sprites[spriteIndex];

            if (lvl <= 10)
            {
                batteryImg.color = Color.red;

                // The alert shows once per drop to 10 percent or less; rising above 10 clears the
                // flag so the next drop alerts again.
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

            // The level is rounded to a whole number first, so 57.6 shows as "58 %" with the
            // default format.
            text.text = string.Format(format, lvl.ToString("0"));
        }

        public static float GetBatteryLevel()
        {
            // Unity reports -1 when the level is unknown, otherwise a fraction from 0 to 1.
            if (SystemInfo.batteryLevel != -1f)
                return SystemInfo.batteryLevel * 100;

            if (Application.platform == RuntimePlatform.Android)
            {
                try
                {
                    using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                    {
                        if (unityPlayer != null)
                        {
                            using (AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                            {
                                if (activity != null)
                                {
                                    using (AndroidJavaObject ifilter = new AndroidJavaObject("android.content.IntentFilter", new object[1] { "android.intent.action.BATTERY_CHANGED" }))
                                    {
                                        // Registering a null receiver for the battery-changed
                                        // action returns the last sticky intent without
                                        // subscribing.
                                        using (AndroidJavaObject battery = activity.Call<AndroidJavaObject>("registerReceiver", new object[2] { null, ifilter }))
                                        {
                                            int level = battery.Call<int>("getIntExtra", new object[2] { "level", -1 });
                                            int scale = battery.Call<int>("getIntExtra", new object[2] { "scale", -1 });

                                            if (level == -1 || scale == -1)
                                                return 50f;

                                            // Example: a level of 45 on a scale of 50 gives 90
                                            // percent.
                                            return ((float)level / scale) * 100f;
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

            // Platforms without a reported level, and Android queries that throw, read as full.
            return 100f;
        }
    }
}
