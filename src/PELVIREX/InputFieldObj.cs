namespace PELVIREX
{
    /// <summary>
    /// A text settings value typed into an input field. A Password value is kept encrypted in
    /// value (and so in the settings file); GetValue and SetValue work with the plain text.
    /// JSON: name, version, parents, value, placeholder, inputFieldType (the enum name).
    /// </summary>
    public class InputFieldObj : SettingObj
    {
        public enum InputFieldType { Standard, Name, Email, Float, Integer, Password }

        public string value;
        public string placeholder;
        public InputFieldType inputFieldType;

        public InputFieldObj(string json) : base(json)
        {
            JSONObject j = new JSONObject(json);
            value = j.HasField("value") ? j["value"].str : string.Empty;
            placeholder = j.HasField("placeholder") ? j["placeholder"].str : string.Empty;
            if (j.HasField("inputFieldType"))
            {
                if (j["inputFieldType"].type == JSONObject.Type.NUMBER)
                    inputFieldType = (InputFieldType)(int)j["inputFieldType"].f;
                else
                    System.Enum.TryParse(j["inputFieldType"].str, out inputFieldType);
            }
        }

        public InputFieldObj(string name, string value, InputFieldType inputFieldType = InputFieldType.Standard,
                             string placeholder = "", string parentName = null, string parentExpectedValue = null)
            : base(name, OneParent(parentName, new string[] { parentExpectedValue }))
        {
            this.inputFieldType = inputFieldType;
            this.placeholder = placeholder;
            SetValue(value);
        }

        /// <summary>
        /// The plain text of the value.
        /// </summary>
        public string GetValue()
        {
            if (inputFieldType == InputFieldType.Password && !string.IsNullOrEmpty(value))
                return Cryptography.Decrypt(value);
            return value;
        }

        /// <summary>
        /// Stores plain text; a Password is stored encrypted. Settings also hands back a stored
        /// value (already encrypted); that is kept as it is.
        /// </summary>
        public void SetValue(string text)
        {
            if (inputFieldType == InputFieldType.Password && !string.IsNullOrEmpty(text) && Cryptography.Decrypt(text) == text)
                value = Cryptography.Encrypt(text);
            else
                value = text;
        }

        protected override string GetValueText()
        {
            return GetValue();
        }

        protected override void AddFields(JSONObject json)
        {
            json.AddField("value", value);
            json.AddField("placeholder", placeholder);
            json.AddField("inputFieldType", inputFieldType.ToString());
        }
    }
}
