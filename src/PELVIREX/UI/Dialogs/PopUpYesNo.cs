/*
 * Runs a yes/no confirmation dialog. Create translates the title, instantiates the PopUpYesNo
 * prefab and calls Enable, which stores both callbacks and makes BackAction the left menu's return
 * handler. Each answer closes the dialog through Disable before running its callback.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX.UI.Dialogs
{
    public class PopUpYesNo : MonoBehaviour
    {
        public Text title, placeholder;
        public VoidMethod acceptCallback, backCallback;

        public static void Create(string _title, VoidMethod _backCallback, VoidMethod _acceptCallback, int siblingIndex = 0)
        {
            _title = TextTranslationModule.GetWord(_title);
            GameObject go = Instantiate(Resources.Load<GameObject>("Dialogs/PopUpYesNo"));
            UniversalElements.ResetElementInCanvas(go.GetComponent<RectTransform>());
            go.GetComponent<PopUpYesNo>().Enable(_title, _backCallback, _acceptCallback);
        }

        public void Enable(string _title, VoidMethod _backCallback, VoidMethod _acceptCallback)
        {
            title.text = _title;
            backCallback = _backCallback;
            acceptCallback = _acceptCallback;
            // Registering BackAction means the left menu's return acts as "no".
            View_LeftMenu.Instance.SetReturnMethod(BackAction);
        }

        public void ReadMessage()
        {
            SpeakerController.Read(title.text);
        }

        public void AcceptAction()
        {
            // Called without a null check, so acceptCallback must be set; backCallback may be
            // null. The dialog closes first, so a dialog the callback opens keeps its back handler.
            Disable();
            acceptCallback();
        }

        public void BackAction()
        {
            Disable();
            if (backCallback != null)
            {
                backCallback();
            }
        }

        private void Disable()
        {
            // Closing plays the click sound and silences speech. Destroy is deferred to the end of
            // the frame, so the callback that follows still runs on this component.
            AudioController.Instance.ClickSound();
            SpeakerController.Silencio();
            Destroy(gameObject);
            View_LeftMenu.Instance.SetReturnMethod(null);
        }
    }
}
