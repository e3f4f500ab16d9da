using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELVIREX;
using UnityEngine;

/// <summary>
/// The pictogram library in memory and the user's own part of it on disk.
/// Built-in pictograms come from the structure file Data.self.appStructPath
/// (persistentDataPath/AppStruct, unpacked from the bundled archive), laid out as
/// {"Data":{"Data":{"Pictograms":[pictogram JSON], "Verbs":[{"id":n,"forms":[..]}],
/// "Nouns":[{"id":n,"nounID":k}], "Adjectives":[{"id":n,"forms":[..]}]}}}.
/// The user's data lives in persistentDataPath/&lt;name&gt;: the file "data"
/// {"Counter":n, "Pictograms":[..], "Changes":[CustomChanges], "Order":[CustomOrder],
/// "Verbs", "Nouns", "Adjectives" (as above), "ViewsCategories":[{"name":s,"views":[ids]}]}
/// and the folder "Views" with one DataReferenceTree file per view. The current view id is kept
/// in PlayerPrefs "CurrentView".
/// </summary>
public class CustomData
{
    /// <summary>
    /// Custom pictogram ids count down from here; Pictogram.IsCustom is id &lt;= -616.
    /// </summary>
    const int firstCustomID = -616;
    const string defaultCategory = "Views";
    const string standardViewName = "Widok podstawowy";

    public string viewsPath;
    public Dictionary<string, DataReferenceTree> views = new Dictionary<string, DataReferenceTree>();
    public Dictionary<string, List<string>> viewsCategories = new Dictionary<string, List<string>>();

    public Dictionary<int, Pictogram> customPictograms = new Dictionary<int, Pictogram>();
    public Dictionary<int, Noun> Nouns = new Dictionary<int, Noun>();
    public Dictionary<int, Verb> Verbs = new Dictionary<int, Verb>();
    public Dictionary<int, Adjective> Adjectives = new Dictionary<int, Adjective>();
    public Dictionary<int, CustomChanges> changes = new Dictionary<int, CustomChanges>();
    public Dictionary<int, CustomOrder> order = new Dictionary<int, CustomOrder>();

    string name;
    string dataPath;
    string dataFile;
    int counter = firstCustomID;
    string currentView;

    public CustomData(string name)
    {
        this.name = name;
        dataPath = Path.Combine(Application.persistentDataPath, name);
        dataFile = Path.Combine(dataPath, "data");
        viewsPath = Path.Combine(dataPath, "Views");
    }

    /// <summary>
    /// Everything of the user's under persistentDataPath, relative to it: what a backup packs
    /// and a restore replaces.
    /// </summary>
    public string[] AllParts
    {
        get
        {
            return new string[] { name, "CustomImages", "Audios", "Config", "CONFIG", "Commands", "Tasks", "Passport", "Statistics", "GridsConfig", "Entertaiment" };
        }
    }

    public string CurrentView
    {
        get { return currentView; }
    }

    #region Loading

    /// <summary>
    /// Reads the built-in structure into Data.pictograms and the user's data into this object
    /// (custom pictograms stay out of Data.pictograms until MergeCustomData), then the views.
    /// </summary>
    public void Load()
    {
        customPictograms.Clear();
        Nouns.Clear();
        Verbs.Clear();
        Adjectives.Clear();
        changes.Clear();
        order.Clear();
        views.Clear();
        counter = firstCustomID;

        string baseText = IO.ReadFromFile(Data.self.appStructPath);
        if (!string.IsNullOrEmpty(baseText))
        {
            JSONObject json = new JSONObject(baseText);
            if (json.HasField("Data") && json["Data"].HasField("Data"))
            {
                json = json["Data"]["Data"];
                if (json.HasField("Pictograms") && json["Pictograms"].list != null)
                {
                    foreach (JSONObject pj in json["Pictograms"].list)
                    {
                        Pictogram p = new Pictogram(pj);
                        Data.pictograms[p.id] = p;
                    }
                }
                LoadForms(json);
            }
        }
        else
            Debug.LogWarning("No pictogram structure at " + Data.self.appStructPath);

        string customText = IO.ReadFromFile(dataFile);
        if (!string.IsNullOrEmpty(customText))
        {
            JSONObject json = new JSONObject(customText);
            if (json.HasField("Counter"))
                counter = (int)json["Counter"].f;
            if (json.HasField("Pictograms") && json["Pictograms"].list != null)
            {
                foreach (JSONObject pj in json["Pictograms"].list)
                {
                    Pictogram p = new Pictogram(pj);
                    customPictograms[p.id] = p;
                }
            }
            if (json.HasField("Changes") && json["Changes"].list != null)
            {
                foreach (JSONObject cj in json["Changes"].list)
                {
                    CustomChanges c = new CustomChanges(cj);
                    changes[c.id] = c;
                }
            }
            if (json.HasField("Order") && json["Order"].list != null)
            {
                foreach (JSONObject oj in json["Order"].list)
                {
                    CustomOrder o = new CustomOrder(oj);
                    order[o.id] = o;
                }
            }
            LoadForms(json);
            if (json.HasField("ViewsCategories") && json["ViewsCategories"].list != null)
            {
                foreach (JSONObject cj in json["ViewsCategories"].list)
                {
                    string category = cj["name"].str;
                    AddViewCategory(category);
                    if (cj.HasField("views") && cj["views"].list != null)
                        foreach (JSONObject v in cj["views"].list)
                            if (!viewsCategories[category].Contains(v.str))
                                viewsCategories[category].Add(v.str);
                }
            }
        }

        LoadViews();
        currentView = PlayerPrefs.HasKey("CurrentView") ? PlayerPrefs.GetString("CurrentView") : null;
    }

    /// <summary>
    /// Verb, noun and adjective forms; later files override earlier ones per pictogram.
    /// </summary>
    void LoadForms(JSONObject json)
    {
        if (json.HasField("Verbs") && json["Verbs"].list != null)
            foreach (JSONObject v in json["Verbs"].list)
                Verbs[(int)v["id"].f] = new Verb(v["forms"]);
        if (json.HasField("Nouns") && json["Nouns"].list != null)
            foreach (JSONObject n in json["Nouns"].list)
                Nouns[(int)n["id"].f] = new Noun(n);
        if (json.HasField("Adjectives") && json["Adjectives"].list != null)
            foreach (JSONObject a in json["Adjectives"].list)
                Adjectives[(int)a["id"].f] = new Adjective(a["forms"]);
    }

    /// <summary>
    /// One view per file in viewsPath, in file name order. A view that no category lists goes
    /// to the category saved in its file; ids of views that are gone leave the categories.
    /// </summary>
    void LoadViews()
    {
        if (Directory.Exists(viewsPath))
        {
            foreach (string file in Directory.GetFiles(viewsPath).OrderBy(f => f, System.StringComparer.Ordinal))
            {
                DataReferenceTree drt = new DataReferenceTree(Path.GetFileName(file), this);
                views[drt.StructID] = drt;
            }
        }

        foreach (List<string> ids in viewsCategories.Values)
            ids.RemoveAll(id => !views.ContainsKey(id));

        foreach (DataReferenceTree drt in views.Values)
        {
            if (!viewsCategories.Values.Any(ids => ids.Contains(drt.StructID)))
            {
                string category = string.IsNullOrEmpty(drt.Category) ? defaultCategory : drt.Category;
                AddViewCategory(category);
                viewsCategories[category].Add(drt.StructID);
            }
        }
    }

    /// <summary>
    /// Puts the custom pictograms into Data.pictograms and links them with their parents and
    /// children; links to pictograms that no longer exist are dropped first.
    /// </summary>
    public void MergeCustomData()
    {
        foreach (Pictogram p in customPictograms.Values)
        {
            p.Parents.RemoveAll(id => !Data.pictograms.ContainsKey(id) && !customPictograms.ContainsKey(id));
            p.Children.RemoveAll(id => !Data.pictograms.ContainsKey(id) && !customPictograms.ContainsKey(id));
        }
        foreach (Pictogram p in customPictograms.Values.ToList())
            Data.ConnectPictogram(p);
    }

    /// <summary>
    /// Applies the local changes to built-in pictograms: added parents and a new image.
    /// </summary>
    public void CombineWithChanges()
    {
        foreach (CustomChanges change in changes.Values)
        {
            if (!Data.pictograms.ContainsKey(change.id))
                continue;
            Pictogram p = Data.pictograms[change.id];
            foreach (int parent in change.newParents)
            {
                if (!Data.pictograms.ContainsKey(parent))
                    continue;
                if (!p.Parents.Contains(parent))
                    p.Parents.Add(parent);
                if (!Data.pictograms[parent].Children.Contains(p.id))
                    Data.pictograms[parent].Children.Add(p.id);
            }
            if (!string.IsNullOrEmpty(change.newImage))
                p.image = change.newImage;
        }
    }

    /// <summary>
    /// Puts children in the user's order; children missing from the saved order keep their
    /// place after the ordered ones. The order entry then shares the Children list, as
    /// Pictogram.ChangeOrder leaves it.
    /// </summary>
    public void SetCustomOrder()
    {
        foreach (CustomOrder o in order.Values)
        {
            if (!Data.pictograms.ContainsKey(o.id))
                continue;
            Pictogram p = Data.pictograms[o.id];
            List<int> ordered = o.children.Where(c => p.Children.Contains(c)).Distinct().ToList();
            ordered.AddRange(p.Children.Where(c => !ordered.Contains(c)).ToList());
            p.Children.Clear();
            p.Children.AddRange(ordered);
            o.children = p.Children;
        }
    }

    /// <summary>
    /// Built-in catalogues without an image of their own show one of a child. When there is no
    /// view yet, the standard view is made from the whole tree under pictogram 0. The current
    /// view falls back to the first one.
    /// </summary>
    public void PrepareStandard()
    {
        foreach (Pictogram p in Data.pictograms.Values)
            if (!p.IsCustom() && p.Children.Count > 0 && p.GetImage() == null)
                p.FindImageInChildren();

        if (views.Count == 0)
        {
            DataReferenceTree drt = AddView(standardViewName, defaultCategory);
            if (Data.pictograms.ContainsKey(0))
                foreach (int child in Data.pictograms[0].Children.ToList())
                    drt.AddReference(child, 0, true);
        }

        if (string.IsNullOrEmpty(currentView) || !views.ContainsKey(currentView))
            SetView(views.Keys.First());
    }

    public void ClearMissingsInViews()
    {
        foreach (DataReferenceTree drt in views.Values)
            drt.ClearMissings();
    }

    /// <summary>
    /// Forgets every custom pictogram and local change and deletes the user's data folder.
    /// </summary>
    public void ClearCustoms()
    {
        foreach (int id in customPictograms.Keys)
            Data.pictograms.Remove(id);
        customPictograms.Clear();
        Nouns.Clear();
        Verbs.Clear();
        Adjectives.Clear();
        changes.Clear();
        order.Clear();
        views.Clear();
        viewsCategories.Clear();
        counter = firstCustomID;
        if (Directory.Exists(dataPath))
            Directory.Delete(dataPath, true);
    }

    #endregion

    #region Saving

    /// <summary>
    /// Writes the data file; the views save themselves.
    /// </summary>
    public void SaveNow()
    {
        JSONObject json = new JSONObject();
        json.AddField("Counter", counter);

        JSONObject pictograms = new JSONObject();
        foreach (Pictogram p in customPictograms.Values)
            pictograms.Add(p.GetJson());
        json.AddField("Pictograms", pictograms);

        JSONObject changesJson = new JSONObject();
        foreach (CustomChanges c in changes.Values)
            changesJson.Add(c.GetJson());
        json.AddField("Changes", changesJson);

        JSONObject orderJson = new JSONObject();
        foreach (CustomOrder o in order.Values)
            orderJson.Add(o.GetJson());
        json.AddField("Order", orderJson);

        json.AddField("Verbs", FormsList(Verbs.Select(v => (v.Key, v.Value.GetJson()))));

        JSONObject nouns = new JSONObject();
        foreach (var n in Nouns)
        {
            JSONObject nj = n.Value.GetJson();
            nj.AddField("id", n.Key);
            nouns.Add(nj);
        }
        json.AddField("Nouns", nouns);

        json.AddField("Adjectives", FormsList(Adjectives.Select(a => (a.Key, a.Value.GetJson()))));

        JSONObject categories = new JSONObject();
        foreach (var c in viewsCategories)
        {
            JSONObject cj = new JSONObject();
            cj.AddField("name", c.Key);
            JSONObject ids = new JSONObject();
            foreach (string id in c.Value)
                ids.Add(id);
            cj.AddField("views", ids);
            categories.Add(cj);
        }
        json.AddField("ViewsCategories", categories);

        IO.SaveToFile(dataFile, json.ToString());
        Config_CYRORIX.MarkChanges();
    }

    /// <summary>
    /// [{"id":n,"forms":[..]}] of the verbs' or adjectives' forms.
    /// </summary>
    static JSONObject FormsList(IEnumerable<(int id, JSONObject forms)> items)
    {
        JSONObject list = new JSONObject();
        foreach (var item in items)
        {
            JSONObject j = new JSONObject();
            j.AddField("id", item.id);
            j.AddField("forms", item.forms);
            list.Add(j);
        }
        return list;
    }

    #endregion

    /// <summary>
    /// A new custom pictogram id, below every id in use.
    /// </summary>
    public int GetCounter()
    {
        int id = counter;
        while (Data.pictograms.ContainsKey(id) || customPictograms.ContainsKey(id))
            id--;
        counter = id - 1;
        return id;
    }

    #region Views

    public DataReferenceTree AddView(string viewName, string categoryName)
    {
        DataReferenceTree drt = new DataReferenceTree(this, viewName, categoryName);
        views[drt.StructID] = drt;
        AddViewCategory(categoryName);
        viewsCategories[categoryName].Add(drt.StructID);
        Data.Save();
        return drt;
    }

    /// <summary>
    /// A view from JSON (an imported package) under a new id, filed under categoryName, or under
    /// the category saved in the JSON when none is given.
    /// </summary>
    public DataReferenceTree AddNewView(JSONObject json, string viewName, string categoryName, bool save = true)
    {
        DataReferenceTree drt = new DataReferenceTree(json, this, viewName, save);
        views[drt.StructID] = drt;
        string category = string.IsNullOrEmpty(categoryName) ? drt.Category : categoryName;
        AddViewCategory(category);
        viewsCategories[category].Add(drt.StructID);
        Data.Save();
        return drt;
    }

    /// <summary>
    /// Deletes the view and its file. CurrentView is left as it was, so the caller can see that
    /// the current view went away.
    /// </summary>
    public bool RemoveView(string viewID)
    {
        if (!views.ContainsKey(viewID))
            return false;
        string path = views[viewID].StructPath;
        views.Remove(viewID);
        foreach (List<string> ids in viewsCategories.Values)
            ids.Remove(viewID);
        if (File.Exists(path))
            File.Delete(path);
        Data.Save();
        return true;
    }

    public List<string> GetViewsIDs()
    {
        return views.Keys.ToList();
    }

    public List<string> GetViewsCategories()
    {
        return viewsCategories.Keys.ToList();
    }

    public DataReferenceTree SetView(string viewID)
    {
        if (!views.ContainsKey(viewID))
            return null;
        currentView = viewID;
        PlayerPrefs.SetString("CurrentView", viewID);
        return views[viewID];
    }

    public DataReferenceTree GetCurrentView()
    {
        if (currentView != null && views.ContainsKey(currentView))
            return views[currentView];
        if (views.Count > 0)
            return SetView(views.Keys.First());
        return null;
    }

    public bool ContainsView(string viewID)
    {
        return viewID != null && views.ContainsKey(viewID);
    }

    public bool ContainsViewCategory(string categoryName)
    {
        return categoryName != null && viewsCategories.ContainsKey(categoryName);
    }

    public void AddViewCategory(string categoryName)
    {
        if (!viewsCategories.ContainsKey(categoryName))
        {
            viewsCategories.Add(categoryName, new List<string>());
            Data.Save();
        }
    }

    public void RemoveViewCategory(string categoryName)
    {
        if (viewsCategories.Remove(categoryName))
            Data.Save();
    }

    public void MoveViewToCategory(string viewID, string categoryName)
    {
        foreach (List<string> ids in viewsCategories.Values)
            ids.Remove(viewID);
        AddViewCategory(categoryName);
        viewsCategories[categoryName].Add(viewID);
        Data.Save();
    }

    #endregion
}
