using System.Globalization;
using UnityEngine;

namespace PELVIREX
{
    /// <summary>
    /// A decimal settings value between min and max, shown as a slider with the value written in
    /// format. JSON: name, version, parents, value, min, max, format.
    /// </summary>
    public class FloatObj : SettingObj
    {
        public float value;
        public float min;
        public float max;
        public string format;

        public FloatObj(string json) : base(json)
        {
            JSONObject j = new JSONObject(json);
            min = j.HasField("min") ? j["min"].f : 0;
            max = j.HasField("max") ? j["max"].f : 0;
            value = j.HasField("value") ? j["value"].f : min;
            format = j.HasField("format") ? j["format"].str : null;
        }

        public FloatObj(string name, float min, float max, float defaultValue, string format, string parentName, string[] parentExpectedValues)
            : this(name, min, max, defaultValue, format, OneParent(parentName, parentExpectedValues))
        {
        }

        protected FloatObj(string name, float min, float max, float defaultValue, string format, ExpectedParent[] parents)
            : base(name, parents)
        {
            this.min = min;
            this.max = max;
            this.format = format;
            Set(defaultValue);
        }

        /// <summary>
        /// The value is kept within min..max.
        /// </summary>
        public void Set(float value)
        {
            this.value = Mathf.Clamp(value, min, max);
        }

        /// <summary>
        /// The value as shown to the user.
        /// </summary>
        public virtual string GetText()
        {
            return string.IsNullOrEmpty(format) ? value.ToString(CultureInfo.InvariantCulture) : value.ToString(format);
        }

        protected override string GetValueText()
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        protected override void AddFields(JSONObject json)
        {
            json.AddField("value", value);
            json.AddField("min", min);
            json.AddField("max", max);
            json.AddField("format", format);
        }
    }
}
