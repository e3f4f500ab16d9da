namespace PELVIREX
{
    /// <summary>
    /// A settings value chosen by index from a list of variants (for yes/no values 0 and 1).
    /// VariantsObj adds the variant names.
    /// </summary>
    public class VariantsBool : SettingObj
    {
        public int current;

        protected VariantsBool(string name, int current, ExpectedParent[] parents) : base(name, parents)
        {
            this.current = current;
        }

        protected VariantsBool(string json) : base(json)
        {
            JSONObject j = new JSONObject(json);
            current = j.HasField("current") ? (int)j["current"].f : 0;
        }

        protected override void AddFields(JSONObject json)
        {
            json.AddField("current", current);
        }
    }
}
