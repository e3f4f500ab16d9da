/*
 * Runs a text-entry dialog that also lets the user pick one of several colour buttons. Enable
 * shows it through its Animator, tints the buttons and stores both callbacks. ChangeColor moves
 * the highlight and the selected index. AcceptAction hands the text and index back, while
 * BackAction only reports cancellation, and both close the dialog by destroying it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX.UI.Dialogs
{
    public class PopUpColorText : MonoBehaviour
    {
        public Text title;
        public InputField iField;
        public Text txt_btnAccept, txt_btnBack, placeholder;
        public Image[] colorsBtn;
        private int color;
        public VoidMethod backCallback;
        public delegate void AcceptFunction(string text, int color);
        public AcceptFunction acceptCallback;

        public void Enable(string _title, string _placeholder, string btnAccept, string btnBack, int _color, Color[] colors,
                                        VoidMethod _backCallback, AcceptFunction _acceptCallback, string _textField = "", int _characterLimit = 200)
        {
            GetComponent<Animator>().SetBool("Show", true);

            iField.characterLimit = _characterLimit;

            color = _color;
            // Only the starting button's outline is turned on here, and _color must be a valid
            // index into colorsBtn.
            colorsBtn[color].GetComponent<Outline>().enabled = true;
            // Buttons beyond the palette reuse its first colour, so five buttons and three colours
            // give buttons 3 and 4 colors[0]. Every colour is forced opaque, and colors must not
            // be empty.
            for (int i = 0; i < colorsBtn.Length; i++)
            {
                if (i < colors.Length)
                {
                    Color c = colors[i];
                    c.a = 1;
                    colorsBtn[i].color = c;
                }
                else
                {
                    Color c = colors[0];
                    c.a = 1;
                    colorsBtn[i].color = c;
                }
            }
            iField.text = _textField;
            title.text = _title;
            placeholder.text = _placeholder;
            txt_btnAccept.text = btnAccept;
            txt_btnBack.text = btnBack;
            backCallback = _backCallback;
            acceptCallback = _acceptCallback;
        }

        public void AcceptAction()
        {
            if (!string.IsNullOrEmpty(iField.text))
            {
                acceptCallback(iField.text, color);
                Disable();
            }
        }

        public void BackAction()
        {
            // backCallback is called without a null check, so it must be set.
            backCallback();
            Disable();
        }

        public void ChangeColor(int _color)
        {
            color = _color;
            foreach (var x in colorsBtn)
            {
                x.GetComponent<Outline>().enabled = false;
            }
            colorsBtn[_color].GetComponent<Outline>().enabled = true;
        }

        private void Disable()
        {
            Destroy(gameObject);
        }
    }
}
