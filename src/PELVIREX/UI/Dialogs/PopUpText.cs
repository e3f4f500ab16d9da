/*
 * Runs a one-line text input dialog. Create translates the title and placeholder, instantiates the
 * TextPopUp prefab and calls Enable. Enable sets the field's content type, length limit and
 * starting text, stores the callbacks and makes BackAction the left menu's return handler.
 * AcceptAction and BackAction both close the dialog and then clear that handler.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX.UI.Dialogs
{
    public class PopUpText : MonoBehaviour
    {
        public Text title;
        public InputField iField;
        public Text placeholder;
        private bool isPassword;
        public VoidMethod backCallback;
        public StringMethod acceptCallback;

        public static void Create(string _title, string _placeholder, VoidMethod _backCallback, StringMethod _acceptCallback, string _textField = "", int siblingIndex = 0, int _characterLimit = 200, InputField.ContentType _contentType = InputField.ContentType.Standard)
        {
            _title = TextTranslationModule.GetWord(_title);
            _placeholder = TextTranslationModule.GetWord(_placeholder);
            GameObject go = Instantiate(Resources.Load<GameObject>("Dialogs/TextPopUp"));
            UniversalElements.ResetElementInCanvas(go.GetComponent<RectTransform>());
            go.GetComponent<PopUpText>().Enable(_title, _placeholder, _backCallback, _acceptCallback, _textField, _characterLimit, _contentType);
        }

        public void Enable(string _title, string _placeholder, VoidMethod _backCallback, StringMethod _acceptCallback, string _textField = "", int _characterLimit = 200, InputField.ContentType _contentType = InputField.ContentType.Standard)
        {
            iField.contentType = _contentType;
            iField.characterLimit = _characterLimit;
            iField.text = _textField;
            title.text = _title;
            placeholder.text = _placeholder;
            backCallback = _backCallback;
            acceptCallback = _acceptCallback;
            // The field takes focus only when Cyrorix.KeyboardField.Use is false.
            if (!Cyrorix.KeyboardField.Use)
            {
                iField.Select();
            }
            View_LeftMenu.Instance.SetReturnMethod(BackAction);
        }

        public void AcceptAction()
        {
            // Empty input is ignored and the dialog stays open. acceptCallback has no null check,
            // so it must be set.
            if (!string.IsNullOrEmpty(iField.text))
            {
                acceptCallback(iField.text);
                Disable();
                // Destroy takes effect at the end of the frame, so clearing the return handler
                // after Disable still runs.
                View_LeftMenu.Instance.SetReturnMethod(null);
            }
        }

        public void BackAction()
        {
            // Unlike accepting, cancelling works with a null backCallback.
            if (backCallback != null)
            {
                backCallback();
            }
            Disable();
            View_LeftMenu.Instance.SetReturnMethod(null);
        }

        private void Disable()
        {
            // Closing plays the click sound and stops any speech before the object is destroyed.
            AudioController.Instance.ClickSound();
            SpeakerController.Silencio();
            Destroy(gameObject);
        }
    }
}
