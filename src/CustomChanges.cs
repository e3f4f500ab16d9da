using System.Collections.Generic;

/// <summary>
/// Local changes to a built-in pictogram, kept in the custom data file: parents the user added,
/// a new image and synonyms. JSON: {"id":n, "newParents":[..], "newImage":s, "Synonyms":[..]}.
/// </summary>
public class CustomChanges
{
    public int id;
    public List<int> newParents = new List<int>();
    public string newImage;
    public List<string> Synonyms = new List<string>();

    public CustomChanges(int id)
    {
        this.id = id;
    }

    public CustomChanges(JSONObject json)
    {
        id = (int)json["id"].f;
        if (json.HasField("newParents") && json["newParents"].list != null)
            foreach (JSONObject p in json["newParents"].list)
                newParents.Add((int)p.f);
        if (json.HasField("newImage"))
            newImage = json["newImage"].str;
        if (json.HasField("Synonyms") && json["Synonyms"].list != null)
            foreach (JSONObject s in json["Synonyms"].list)
                Synonyms.Add(s.str);
    }

    public JSONObject GetJson()
    {
        JSONObject json = new JSONObject();
        json.AddField("id", id);
        JSONObject parents = new JSONObject();
        foreach (int p in newParents)
            parents.Add(p);
        json.AddField("newParents", parents);
        json.AddField("newImage", newImage ?? string.Empty);
        JSONObject synonyms = new JSONObject();
        foreach (string s in Synonyms)
            synonyms.Add(s);
        json.AddField("Synonyms", synonyms);
        return json;
    }
}
