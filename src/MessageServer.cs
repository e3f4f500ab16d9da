/*
 * Holds one server message's text fields and a list of attached resources. InitializeResources
 * rebuilds that list from a JSON array, one ServerResource per element. Clear does nothing.
 */
using System.Collections.Generic;

public class MessageServer :  PELVIREX.IClear{
    public int id;
	public string title;
	public string content;
	public string date;
	public string from_user;
	public string from_user_id;
	public string sentenceFile;
    public List<ServerResource> resources = new List<ServerResource>();

    public void InitializeResources(JSONObject j)
    {
        resources.Clear();
        // The list is emptied first, so a null or non-array argument leaves no resources.
        if (j != null && j.IsArray)
        {
            foreach (JSONObject g in j.list)
            {
                ServerResource sr = new ServerResource(g);
                resources.Add(sr);
            }
        }

    }

    public void Clear()
    {
       
    }
}
