/*
 * Fetches the list of resource categories from the server when the view is enabled, and builds one
 * category object for each entry. It then shows the details of a chosen resource and adds that
 * resource to the user's cloud after checking free space. The pending list request and the created
 * categories are kept so that Disable can release them. InitializeActual must run before
 * ActualDownload, because the download does nothing while no resource is selected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PELVIREX;
using PELVIREX.UI.Dialogs;

public class Resources_Global : SubView
{
    /// <summary>
    /// Every request uses this base, and the endpoint is chosen by the method query parameter.
    /// </summary>
    private const string API_URL = "http://server.example/api/";

    public LayoutGroup[] layoutElements;
    public GameObject categoryPrefab;
    public GameObject elementPrefab;
    public Transform categoryContainer;
    /// <summary>
    /// Only the list request from Enable is stored here, so it can be disposed later. The requests
    /// made by ActualDownload are not stored.
    /// </summary>
    private WWW wwwCall;
    public ScrollRect scrollrect;
    public Image actualsImage;
    public Text actualDescription;
    public Text actualTitle;
    private ServerResource actualResource;

    public List<ServerResource> resources = new List<ServerResource>();

    private bool imageLoaded;

    private static Resources_Global instance;
    public static Resources_Global Instance
    {
        get
        {
            // FindObjectsOfTypeAll also finds inactive objects, and the first match is cached. If
            // no such object exists, indexing the empty array throws.
            if (instance == null) instance = Resources.FindObjectsOfTypeAll(typeof(Resources_Global))[0] as Resources_Global;
            return instance;
        }
    }

    private void DisposeWWW()
    {
        if (wwwCall != null) wwwCall.Dispose();
    }

    public override void Enable()
    {
        base.Enable();

        StaticElements.Instance.cornerLoader.SetActive(true);

        // Releasing the previous request first means at most one list request is held at a time.
        DisposeWWW();
        wwwCall = ServerManager.SendField(string.Empty,string.Empty,API_URL + "get?method=GetResources", false, delegate (bool success, object data)
        {
            if(success)
            {
                ServerAnswer answer = new ServerAnswer(data.ToString());
                // Only answer code 100 counts as success. Any other code is logged and builds
                // nothing.
                if (answer.IsCode100())
                {
                    if(answer.data.IsArray)
                    {
                        for(int i = 0;i < answer.data.list.Count; i++)
                        {
                            // Entries without an array-valued resources field are skipped, so no
                            // empty category is created.
                            if (answer.data.list[i].HasField("resources") == false || answer.data.list[i]["resources"].IsArray == false) continue;

                            GameObject newCategory = Instantiate(categoryPrefab, categoryContainer);
                            newCategory.SetActive(true);
                            newCategory.GetComponent<ResourcesCategory>().Initialize(answer.data.list[i]);
                            // Links the category's nested scroll component to this view's outer
                            // ScrollRect.
                            newCategory.GetComponent<ResourcesCategory>().container.parent.GetComponent<ScrollRectNested>().parentScrollRect = scrollrect;
                            // Registered under the resourcesView category so that Disable's
                            // ClearCategory removes every created category together.
                            Garbage.Instance.AddTrash("resourcesView", newCategory.GetComponent<IClear>());
                        }
                    }
                }
                else
                {
                    Extensions.Log("error");
                }
            }
            else
            {
                // On connection failure this shows an error dialog, closes the resources view and
                // returns to the menu.
                Information.Create("Uwaga","Brak połączenia z internetem.",null,Information.InfoType.Error);
                View_Resources.Instance.Disable();
                View_Menu.Instance.Enable();
            }

            // Runs on every outcome, so the layout is rebuilt and the loader is always hidden.
            ForceLayoutsUpdate();
            StaticElements.Instance.cornerLoader.SetActive(false);
        },"cloud");
    }

    private void ForceLayoutsUpdate()
    {
        foreach (LayoutGroup layout in layoutElements)
        {
            // An immediate rebuild makes the sizes match the newly added or changed children in
            // the same frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(layout.GetComponent<RectTransform>());
        }
    }

    public void InitializeActual(ServerResource resource)
    {
        actualResource = resource;
        // The size string is parsed with the current culture and throws if it is not numeric. The
        // constructor's default of "0" always parses.
        actualTitle.text = string.Format("{0} [{1}]", resource.name, Extensions.GetMemoryFormat(float.Parse(resource.size)));
        // Literal backslash-n pairs in the description become real line breaks.
        actualDescription.text = resource.description.Replace("\\n", "\n");

        this.actualsImage.enabled = false;
        ForceLayoutsUpdate();
        // A value of 1 scrolls the view back to the top.
        scrollrect.verticalNormalizedPosition = 1.0f;
    }

    public void ActualDownload()
    {
        // Nothing happens until InitializeActual has selected a resource.
        if (actualResource != null)
        {
            ServerManager.SendField("id", UserConfig.USER_ID.ToString(), API_URL + "get?method=GetCloudStatus", false, delegate (bool success, object data)
            {
                if (success)
                {
                    ServerAnswer answer = new ServerAnswer(data.ToString());
                    if (answer.code == 100)
                    {
                        float maxSpace = float.Parse(answer.data["maxSpace"].str);
                        float space = float.Parse(answer.data["space"].str);

                        // For example, with maxSpace 1000, space 900 and size 150, the total is
                        // 1050, which is more than 1000, so the request is refused. A total
                        // exactly equal to maxSpace is allowed.
                        if (space + float.Parse(actualResource.size) > maxSpace)
                        {
                            Information.Create("Uwaga!", "Brak wolnego miejsca w chmurze.", null, Information.InfoType.Info);
                            return;
                        }

                        WWWForm postData = new WWWForm();
                        postData.AddField("resourceID", actualResource.id);
                        postData.AddField("userID", UserConfig.USER_ID);

                        // Only success shows a message, so a failed post is silent.
                        ServerManager.SendForm(postData, API_URL + "get?method=AcceptAsMine", false, delegate (bool success1, object data1) 
                        {
                            if (success1)
                            {
                                Information.Create("Sukces", "Dodano nowy element.", null, Information.InfoType.Info);
                            }
                        },"cloud");
                    }
                }
            },"cloud");
        }
    }

    public override void Disable()
    {
        base.Disable();

        // Closes the detail panel together with this view.
        ResourceDetail.Instance.Disable();

        StaticElements.Instance.cornerLoader.SetActive(false);
        DisposeWWW();
        Garbage.Instance.ClearCategory("resourcesView");
        // The image is cleared only while the flag marks it as loaded.
        if(imageLoaded)
        {
            actualsImage.ClearSelf();
            imageLoaded = false;
        }

        resources.Clear();
    }
}

/// <summary>
/// Built from one JSON resource entry received from the server.
/// </summary>
[System.Serializable]
public class ServerResource
{
    public string id;
    public string name;
    public string description;
    public string icon;
    public string splash;
    public string type;
    public string price;
    public string hash;
    public string size;
    public float gradeCount;
    public float gradeSum;
    public float gradeAvg;
    public bool overSpace;
    public List<ResourceFile> files = new List<ResourceFile>();

    public ServerResource(JSONObject j)
    {
        this.id = j["id"].str;
        this.name = j["name"].str;
        this.description = j["description"].str;
        this.icon = j["icon"].str;
        this.splash = j["splash"].str;
        this.type = j["type"].str;
        this.price = j["price"].str;
        this.hash = j["hash"].str;

        // A missing size falls back to "0" so that later parsing still works.
        if (j.HasField("size")) size = j["size"].str;
        else size = "0";

        gradeCount = gradeSum = gradeAvg = 0.0f;
        if (j.HasField("grade"))
        {
            if (!j["grade"]["count"].IsNull) gradeCount = float.Parse(j["grade"]["count"].str);
            if (!j["grade"]["sum"].IsNull) gradeSum = float.Parse(j["grade"]["sum"].str);

            // The average is computed only when both values are positive. For example, count 4 and
            // sum 18 give 4.5.
            if (gradeCount > 0 && gradeSum > 0)
            {
                gradeAvg = gradeSum / gradeCount;
            }
        }

        if (j.HasField("files") && j["files"].IsArray)
        {
            for (int i = 0; i < j["files"].list.Count; i++)
            {
                ResourceFile file = JsonUtility.FromJson<ResourceFile>(j["files"].list[i].ToString());
                // When no icon was given, the url of a file with type 3 is used as the icon.
                if (string.IsNullOrEmpty(icon) && file.type == 3) icon = file.url;
                if (!string.IsNullOrEmpty(file.url))
                {
                    var info = new System.IO.FileInfo(file.url);
                    // Urls without an extension get .dat appended, so .../abc becomes .../abc.dat.
                    // Files with an empty url are dropped.
                    if (string.IsNullOrEmpty(info.Extension)) file.url += ".dat";

                    files.Add(file);
                }
            }
        }
    }
}

/// <summary>
/// Filled by JsonUtility, which matches the JSON keys to these field names.
/// </summary>
public class ResourceFile
{
    public int id;
    public int type;
    public string name;
    public string url;
}
