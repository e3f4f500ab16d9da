using System.Collections.Generic;

namespace PELVIREX
{
    /// <summary>
    /// A settings category: its name and the order of its values. Written to the settings file
    /// as a JSON string (GetJsonString) of {"categoryName":..., "list":[{"name":..., "type":n}]},
    /// type being the number of Settings.Type; read back from that string or from the object.
    /// </summary>
    public class SettingsCategory
    {
        public string categoryName;
        public List<SettingsOrder> list = new List<SettingsOrder>();

        public SettingsCategory(string name)
        {
            categoryName = name;
        }

        public SettingsCategory(JSONObject json)
        {
            // The local file keeps each category as a string holding its JSON.
            if (json.type == JSONObject.Type.STRING)
                json = new JSONObject(json.str);

            categoryName = json.HasField("categoryName") ? json["categoryName"].str : null;
            if (json.HasField("list") && json["list"].list != null)
                foreach (JSONObject o in json["list"].list)
                    list.Add(new SettingsOrder(o["name"].str, (Settings.Type)(int)o["type"].f));
        }

        public string GetJsonString()
        {
            JSONObject json = new JSONObject();
            json.AddField("categoryName", categoryName);
            JSONObject orders = new JSONObject();
            foreach (SettingsOrder o in list)
            {
                JSONObject oj = new JSONObject();
                oj.AddField("name", o.name);
                oj.AddField("type", (int)o.type);
                orders.Add(oj);
            }
            json.AddField("list", orders);
            return json.ToString();
        }
    }
}
