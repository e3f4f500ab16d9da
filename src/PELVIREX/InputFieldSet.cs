/*
 * A settings row with a text field bound to a setting's GetValue and SetValue. Init localizes the
 * label and placeholder, shows the stored value and picks the content type. Edits pass through
 * Settings.BeforeValueChanged before SetValue runs. Accept records the shown text as the entry
 * value, and Cancel puts it back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX
{
    public class InputFieldSet : InstanceSet, ISetMenuElement
    {
        public Text nameText;

        public InputField inputField;

        public Text placeholderText;

        public StringMethod Callback;

        string entryValue;

        bool initialized = false;

        string key;

        public void Init(InputFieldObj inputFieldObj, Settings settings)
        {
            key = inputFieldObj.name;

            var ltu = nameText.gameObject.AddComponent<LanguageTextUnit>();
            ltu.parameters.Add(new LanguageTextUnitParam(inputFieldObj.name));
            // The entry value is the text the field shows (GetValue(), a Password decrypted), so
            // Accept and Cancel compare and restore what the user saw.
            this.entryValue = inputFieldObj.GetValue();
            ltu = placeholderText.gameObject.AddComponent<LanguageTextUnit>();
            ltu.parameters.Add(new LanguageTextUnitParam(inputFieldObj.placeholder));

            // This assignment runs while initialized is still false, so any OnValueChange it
            // triggers does nothing.
            inputField.text = inputFieldObj.GetValue();
            // Types other than the four listed keep the field's existing content type.
            switch (inputFieldObj.inputFieldType)
            {
                case InputFieldObj.InputFieldType.Email:
                    inputField.contentType = InputField.ContentType.EmailAddress;
                    break;

                case InputFieldObj.InputFieldType.Float:
                    inputField.contentType = InputField.ContentType.DecimalNumber;
                    break;

                case InputFieldObj.InputFieldType.Integer:
                    inputField.contentType = InputField.ContentType.IntegerNumber;
                    break;

                case InputFieldObj.InputFieldType.Password:
                    inputField.contentType = InputField.ContentType.Password;
                    break;
            }
            Callback = inputFieldObj.SetValue;
            this.settings = settings;
            this.initialized = true;
            ParentCtrl(inputFieldObj);
        }

        public void OnValueChange(string value)
        {
            if (initialized)
            {
                // SetValue and the change notice run only if BeforeValueChanged invokes this
                // continuation.
                settings.BeforeValueChanged(key, value, () =>
                {
                    Callback(value);
                    settings.ValueChanged(key);
                });
            }
        }

        public void Cancel()
        {
            inputField.text = entryValue;
            Callback(entryValue);
            // Reports a change even when the text equals the entry value.
            settings.ValueChanged(key);
        }

        public void Accept()
        {
            // Compares against the field's text, not the stored setting, and reports acceptance
            // only when the two differ.
            if (entryValue != inputField.text)
                settings.ValueAccepted(key);
            entryValue = inputField.text;
        }

        public void SetActive(bool active) {
            this.gameObject.SetActive(active);
        }
    }
}
