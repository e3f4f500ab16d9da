/*
 * Shows a timed notice. Create instantiates the shared prefab, places it in the canvas and hands
 * the message (looked up through TextTranslationModule.GetWord), the colour and the time to Show.
 * Update then counts the time down each frame, and when it runs out it destroys the notice and
 * calls onEnd once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX
{
    /// <summary>
    /// A short coloured notice over the screen (UniversalElements.fastInfo, whose Text child shows
    /// the message). It disappears by itself after the given number of seconds.
    /// </summary>
    public class FastInfo : MonoBehaviour
    {
        private float timeLeft;
        private VoidMethod onEnd;

        public static GameObject Create(string message, Color color, float seconds, VoidMethod onEnd = null)
        {
            GameObject go = Instantiate(UniversalElements.Instance.fastInfo);
            UniversalElements.ResetElementInCanvas(go.GetComponent<RectTransform>());
            FastInfo info = go.GetComponent<FastInfo>();
            // The prefab may lack the component, so it is added when missing.
            if (info == null)
                info = go.AddComponent<FastInfo>();
            info.Show(TextTranslationModule.GetWord(message), color, seconds, onEnd);
            return go;
        }

        private void Show(string message, Color color, float seconds, VoidMethod onEnd)
        {
            // true includes inactive children, since the object is only activated afterwards.
            Text text = GetComponentInChildren<Text>(true);
            text.text = message;
            text.color = color;
            timeLeft = seconds;
            this.onEnd = onEnd;
            gameObject.SetActive(true);
        }

        private void Update()
        {
            timeLeft -= Time.deltaTime;
            if (timeLeft <= 0)
            {
                // Destroy takes effect at the end of the frame, so onEnd still runs while the
                // object exists; clearing onEnd keeps it to a single call.
                Destroy(gameObject);
                if (onEnd != null)
                    onEnd();
                onEnd = null;
            }
        }
    }
}
