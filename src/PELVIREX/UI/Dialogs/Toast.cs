/*
 * Shows a short message for a time based on its length, then fades it out and destroys it. Create
 * first destroys the toast recorded in currentToast. It then passes the text through
 * TextTranslationModule.GetWord, instantiates the Dialogs/Toast resource and starts it with
 * Enable, which records the new toast as current.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX.UI.Dialogs
{
    public class Toast : MonoBehaviour
    {
        public Text message;
        public enum InfoType { Info, Warning, Error };

        private CanvasGroup canvasGroup;
        private float showTime = 2f;
        public static Toast currentToast;

        public delegate void AcceptFunction();
        public AcceptFunction acceptCallback;

        public static GameObject Create(string _message)
        {
            if (currentToast != null)
            {
                currentToast.Disable();
            }
            _message = TextTranslationModule.GetWord(_message);
            GameObject go = Instantiate(
                Resources.Load<GameObject>("Dialogs/Toast"));
            UniversalElements.ResetElementInCanvas(go.GetComponent<RectTransform>());
            go.GetComponent<Toast>().Enable(_message);
            return go;
        }

        private void Update()
        {
            if (showTime > 0)
            {
                showTime -= Time.deltaTime;
            }
            else
            {
                // Lerping toward zero with factor deltaTime*2 slows the fade as it nears zero, so
                // the toast is destroyed at 0.1 alpha instead of waiting for exact zero.
                canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 0, Time.deltaTime * 2);
                if (canvasGroup.alpha <= 0.1f)
                {
                    Disable();
                }
            }
        }

        public void Enable(string _message)
        {
            currentToast = this;
            // A CanvasGroup is added when the prefab lacks one, because Update fades through it.
            if (GetComponent<CanvasGroup>() != null)
            {
                canvasGroup = GetComponent<CanvasGroup>();
            }
            else
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
            if (_message.Length > 0)
            {
                // Example: a 40-character message stays 1 + 40/20 = 3 seconds before fading; an
                // empty one keeps the default 2.
                showTime = 1 + (_message.Length / 20f);
            }
            message.text = _message;
        }
        public void ReadMessage()
        {
        }

        public void AcceptAction()
        {
            Disable();
        }

        void Disable()
        {
            Destroy(gameObject);
        }
    }
}
