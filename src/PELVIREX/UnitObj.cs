/*
 * A FloatObj subtype that keeps a unit text and appends it to the base text. AddFields writes the
 * unit into the JSON next to the base fields, so the string constructor reads back what AddFields
 * wrote.
 */
namespace PELVIREX
{
    /// <summary>
    /// A FloatObj shown with a unit after the number ("s", "%"). JSON as FloatObj plus unit.
    /// </summary>
    public class UnitObj : FloatObj
    {
        public string unit;

        public UnitObj(string json) : base(json)
        {
            JSONObject j = new JSONObject(json);
            // JSON without a unit field gives an empty unit.
            unit = j.HasField("unit") ? j["unit"].str : string.Empty;
        }

        public UnitObj(string name, float min, float max, float defaultValue, string format, string unit, string parentName, string[] parentExpectedValues)
            : this(name, min, max, defaultValue, format, unit, OneParent(parentName, parentExpectedValues))
        {
        }

        public UnitObj(string name, float min, float max, float defaultValue, string format, string unit, params ExpectedParent[] parents)
            : base(name, min, max, defaultValue, format, parents)
        {
            this.unit = unit;
        }

        public override string GetText()
        {
            // The unit follows the number directly, with no space in between.
            return base.GetText() + unit;
        }

        protected override void AddFields(JSONObject json)
        {
            base.AddFields(json);
            json.AddField("unit", unit);
        }
    }
}
