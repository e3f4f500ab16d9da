using System.Collections.Generic;

namespace PELVIREX
{
    /// <summary>
    /// A settings value with named variants; current is the index of the chosen one. Shown as a
    /// switch for exactly "yes"/"no", otherwise as a dropdown. JSON: name, version, parents,
    /// current, variants.
    /// </summary>
    public class VariantsObj : VariantsBool
    {
        public List<string> variants = new List<string>();

        public VariantsObj(string json) : base(json)
        {
            JSONObject j = new JSONObject(json);
            if (j.HasField("variants") && j["variants"].list != null)
                foreach (JSONObject v in j["variants"].list)
                    variants.Add(v.str);
        }

        public VariantsObj(string name, List<string> variants, int current, params ExpectedParent[] parents)
            : base(name, current, parents)
        {
            this.variants = variants;
        }

        public VariantsObj(string name, List<string> variants, int current, string parentName, string[] parentExpectedValues)
            : base(name, current, OneParent(parentName, parentExpectedValues))
        {
            this.variants = variants;
        }

        /// <summary>
        /// Chooses the variant by index; an index outside the list is moved to its nearest end.
        /// </summary>
        public void Set(int value)
        {
            if (value > variants.Count - 1)
                value = variants.Count - 1;
            if (value < 0)
                value = 0;
            current = value;
        }

        /// <summary>
        /// Name of the chosen variant, or null when current is outside the list.
        /// </summary>
        public string GetCurrentVariant()
        {
            if (current < 0 || current >= variants.Count)
                return null;
            return variants[current];
        }

        protected override string GetValueText()
        {
            return GetCurrentVariant();
        }

        protected override void AddFields(JSONObject json)
        {
            base.AddFields(json);
            JSONObject list = new JSONObject();
            foreach (string v in variants)
                list.Add(v);
            json.AddField("variants", list);
        }
    }
}
