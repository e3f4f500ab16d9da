using System.Collections.Generic;

/// <summary>
/// The user's order of a pictogram's children, kept in the custom data file.
/// JSON: {"id":n, "children":[..]}.
/// </summary>
public class CustomOrder
{
    public int id;
    public List<int> children = new List<int>();

    public CustomOrder(int id)
    {
        this.id = id;
    }

    public CustomOrder(JSONObject json)
    {
        id = (int)json["id"].f;
        if (json.HasField("children") && json["children"].list != null)
            foreach (JSONObject c in json["children"].list)
                children.Add((int)c.f);
    }

    public JSONObject GetJson()
    {
        JSONObject json = new JSONObject();
        json.AddField("id", id);
        JSONObject list = new JSONObject();
        foreach (int c in children)
            list.Add(c);
        json.AddField("children", list);
        return json;
    }
}
