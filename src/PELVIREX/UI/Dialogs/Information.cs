/*
 * Builds and runs a modal information dialog. Create translates the title and message,
 * instantiates the Information prefab from Resources, places it in the canvas and hands everything
 * to Enable. Enable fills the texts, tints the bar by type and, when a View_LeftMenu exists, makes
 * AcceptAction the menu's return handler. AcceptAction runs the callback, closes the dialog and
 * clears that handler again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

namespace PELVIREX.UI.Dialogs
{
    public class Information : MonoBehaviour
    {
        public delegate void AcceptFunction();
        public Text title, message;
        public InfoType type;
        public Image colorBar;
        public Color[] colorTypes;
        public AcceptFunction acceptCallback;

        public enum InfoType
        {
            Info, Warning, Error
        }

        public static GameObject Create(string _title, string _message, AcceptFunction _acceptCallback = null, InfoType type = InfoType.Info)
        {
            _title = TextTranslationModule.GetWord(_title);
            _message = TextTranslationModule.GetWord(_message);
            GameObject go = Instantiate(Resources.Load<GameObject>("Dialogs/Information"));
            UniversalElements.ResetElementInCanvas(go.GetComponent<RectTransform>());
            go.GetComponent<Information>().Enable(_title, _message, _acceptCallback, type);
            return go;
        }

        public void Enable(string _title, string _message, AcceptFunction _acceptCallback, InfoType type)
        {
            acceptCallback = _acceptCallback;
            title.text = _title;
            message.text = _message;
            // The enum value is the index (Info 0, Warning 1, Error 2), so colorTypes needs at
            // least three entries in that order.
            colorBar.color = colorTypes[(int)type];
            if (Resources.FindObjectsOfTypeAll(typeof(View_LeftMenu)).Length > 0)
            {
                View_LeftMenu.Instance.SetReturnMethod(AcceptAction);
            }
        }

        public void ReadMessage()
        {
            // Title and message are spoken joined by one space, so "Saved" and "Done" are read as
            // "Saved Done".
            SpeakerController.Read(title.text + " " + message.text);
        }

        public void AcceptAction()
        {
            if (acceptCallback != null)
            {
                acceptCallback();
            }
            Disable();

            if (Resources.FindObjectsOfTypeAll(typeof(View_LeftMenu)).Length > 0)
            {
                View_LeftMenu.Instance.SetReturnMethod(null);
            }
        }

        private void Disable()
        {
            AudioController.Instance.ClickSound();
            SpeakerController.Silencio();
            Destroy(gameObject);
        }
    }
}
