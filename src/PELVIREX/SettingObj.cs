using System.Collections.Generic;

namespace PELVIREX
{
    /// <summary>
    /// Base of every settings value. A value with parents is shown only while one of its parents
    /// holds one of the expected values (see InstanceSet). The JSON written by GetJson is what
    /// the settings file keeps per value: name, version and the parents.
    /// </summary>
    public class SettingObj
    {
        public string name;
        public int version;
        public List<ExpectedParent> parents = new List<ExpectedParent>();

        /// <summary>
        /// A parent setting and the values of it under which the child is shown.
        /// </summary>
        public class ExpectedParent
        {
            public string parentName;
            public string[] parentExpectedValues;

            public ExpectedParent(string parentName, string[] parentExpectedValues)
            {
                this.parentName = parentName;
                this.parentExpectedValues = parentExpectedValues;
            }
        }

        /// <summary>
        /// New values carry the current settings version, so a stored copy is kept until the
        /// version is raised.
        /// </summary>
        protected SettingObj(string name, ExpectedParent[] parents)
        {
            this.name = name;
            version = Settings.self != null ? Settings.self.version : 0;
            if (parents != null)
                this.parents.AddRange(parents);
        }

        protected SettingObj(string json)
        {
            JSONObject j = new JSONObject(json);
            name = j.HasField("name") ? j["name"].str : null;
            version = j.HasField("version") ? (int)j["version"].f : 0;
            if (j.HasField("parents") && j["parents"].list != null)
            {
                foreach (JSONObject p in j["parents"].list)
                {
                    List<string> values = new List<string>();
                    if (p.HasField("parentExpectedValues") && p["parentExpectedValues"].list != null)
                        foreach (JSONObject v in p["parentExpectedValues"].list)
                            values.Add(v.str);
                    parents.Add(new ExpectedParent(p.HasField("parentName") ? p["parentName"].str : null, values.ToArray()));
                }
            }
        }

        protected static ExpectedParent[] OneParent(string parentName, string[] expected)
        {
            if (string.IsNullOrEmpty(parentName))
                return new ExpectedParent[0];
            return new ExpectedParent[] { new ExpectedParent(parentName, expected) };
        }

        /// <summary>
        /// True when the value, as text, is one of the given values.
        /// </summary>
        public bool CheckExpected(string[] parentExpectedValues)
        {
            if (parentExpectedValues == null)
                return false;
            return System.Array.IndexOf(parentExpectedValues, GetValueText()) >= 0;
        }

        protected virtual string GetValueText()
        {
            return null;
        }

        public string GetJson()
        {
            JSONObject j = new JSONObject();
            j.AddField("name", name);
            j.AddField("version", version);
            JSONObject ps = new JSONObject();
            foreach (ExpectedParent p in parents)
            {
                JSONObject pj = new JSONObject();
                pj.AddField("parentName", p.parentName);
                JSONObject values = new JSONObject();
                if (p.parentExpectedValues != null)
                    foreach (string v in p.parentExpectedValues)
                        values.Add(v);
                pj.AddField("parentExpectedValues", values);
                ps.Add(pj);
            }
            j.AddField("parents", ps);
            AddFields(j);
            return j.ToString();
        }

        protected virtual void AddFields(JSONObject json)
        {
        }
    }
}
