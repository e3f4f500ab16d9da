using System.Globalization;
using UnityEngine;

namespace PELVIREX
{
    /// <summary>
    /// A whole-number settings value between min and max, shown as a slider. JSON: name,
    /// version, parents, value, min, max.
    /// </summary>
    public class IntegerObj : SettingObj
    {
        public int value;
        public int min;
        public int max;

        public IntegerObj(string json) : base(json)
        {
            JSONObject j = new JSONObject(json);
            min = j.HasField("min") ? (int)j["min"].f : 0;
            max = j.HasField("max") ? (int)j["max"].f : 0;
            value = j.HasField("value") ? (int)j["value"].f : min;
        }

        /// <summary>
        /// The value is kept within min..max.
        /// </summary>
        public void Set(int value)
        {
            this.value = Mathf.Clamp(value, min, max);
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
        }
    }
}
