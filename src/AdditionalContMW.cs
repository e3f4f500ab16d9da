/*
 * Shows one chosen view's pictograms in a side panel next to the main grid, and remembers that
 * choice between runs. The chosen view id lives in `current` and is saved as JSON under
 * "viewName". OnAppStart must run before any Save, because it turns `confPath` from a bare file
 * name into a full path. OpenClose either hides the panel and clears the saved choice, or opens a
 * picker with two levels: categories, then the views in one category. Picking a view saves it and
 * calls Init, which narrows the main grid and fills the side grid. Close gives the main grid back
 * its full width and can ask Return to rebuild the panel later.
 */
using PELVIREX;
using PELVIREX.UI;
using PELVIREX.UI.Dialogs;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AdditionalContMW : MonoBehaviourPELVIREX
{
    private string tempCattegoryName;

    public string current;
    public RectTransform mainContainer;
    public GridContainer additionalContainer;
    public GameObject additionalContainerParent;

    /// <summary>
    /// Falls back to Resources.FindObjectsOfTypeAll, which also finds inactive objects, and takes
    /// the first match, so at least one instance must exist.
    /// </summary>
    public static AdditionalContMW Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Resources.FindObjectsOfTypeAll(typeof(AdditionalContMW))[0] as AdditionalContMW;
            }

            return instance;
        }
    }

    private static AdditionalContMW instance;

    /// <summary>
    /// Set by Close and read by Return; Return does not reset it.
    /// </summary>
    private bool remember;

    public override void OnAppStart()
    {
        instance = this;
        var configPath = System.IO.Path.Combine(Application.persistentDataPath, "Config");

        if (!System.IO.Directory.Exists(configPath))
        {
            System.IO.Directory.CreateDirectory(configPath);
        }

        // Only a bare file name works as the initial value, since it is combined with the Config
        // folder here.
        confPath = System.IO.Path.Combine(configPath, confPath);

        if (System.IO.File.Exists(confPath))
        {
            var res = new JSONObject(IO.ReadFromFile(confPath), -2, false, false);
            current = res["viewName"].str;
        }
    }

    /// <summary>
    /// Bare file name until OnAppStart replaces it with the full path under the Config folder.
    /// </summary>
    public string confPath = "additionalContainer";

    public void Enable()
    {
        Init();
    }

    /// <summary>
    /// Only empties the side grid; the panel stays active and the main grid keeps its narrowed
    /// width.
    /// </summary>
    public void Disable()
    {
        additionalContainer.Clear();
    }

    public void OpenClose()
    {
        // In edit mode an info dialog is shown and the panel is neither opened nor closed.
        if (View_Main.Instance.inEditMode)
        {
            Information.Create(MyExtensions.LangGet("information"), MyExtensions.LangGet("naInEditMode"), null, Information.InfoType.Info);
            return;
        }

        if (additionalContainerParent.activeSelf)
        {
            Close();
            // Clearing and saving `current` means nothing is reopened on the next start, because
            // Init skips an empty id.
            current = null;
            Save();
        }
        else
        {
            ChooseViewCategory();
        }
    }

    public void ChooseViewCategory()
    {
        var views = new List<object>();

        // Adds one entry per category key, labelled with its localized name; the raw key is passed
        // as data to ClickCattegoryCallback.
        foreach (var v in Data.customData.viewsCategories.Keys.ToList())
        {
            var obj = Instantiate(View_EditElement.Instance.listVerticalPrefab);
            obj.GetComponent<ListVerticalTextElement>().Initialize(Lang.Get(v), null, ClickCattegoryCallback, v);
            views.Add(obj);
        }

        ListController.Create("Kategorie", views);
    }

    /// <summary>
    /// Builds the second level from the chosen category's view ids; a view without an avatar gets a
    /// null image id.
    /// </summary>
    private void ClickCattegoryCallback(object o)
    {
        var value = o as ListVerticalTextElement;
        var views = new List<object>();

        tempCattegoryName = value.data as string;

        foreach (var v in Data.customData.viewsCategories[value.data as string])
        {
            var obj = Instantiate(UniversalElements.Instance.listVerticalImage);
            Pictogram avatar = Data.GetView(v).GetAvatar();

            obj.GetComponent<ListVerticalImage>().Initialize(Data.GetView(v).Name, null, avatar != null ? avatar.id : (int?)null, ClickViewCallback, v);
            views.Add(obj);
        }

        // The category list is cleared before the view list opens, and the back action rebuilds
        // the categories through ChooseViewCategory.
        value.listController.Clear();
        ListController.Create(value.title.text, views, null, true, false, () => ChooseViewCategory(), false);
    }

    private void ClickViewCallback(object o)
    {
        var value = o as ListVerticalImage;
        // The view id is saved before Init, so the choice is stored even when Init skips an id it
        // cannot find.
        current = value.data as string;
        Save();
        Init();
        value?.listController.Clear();
    }

    private void Save()
    {
        var json = new JSONObject();
        json.AddField("viewName", current);
        IO.SaveToFile(confPath, json.ToString());
    }

    /// <summary>
    /// Persists the id but does not rebuild the panel; a later Init or Return shows it.
    /// </summary>
    public void SetCurrent(string viewID)
    {
        current = viewID;
        Save();
    }

    private void Init()
    {
        // Does nothing when the id is empty or names no known view.
        if (!string.IsNullOrEmpty(current))
        {
            if (Data.GetView(current) != null)
            {
                // An already visible panel is cleared first so that filling it again does not add
                // duplicate elements.
                if (additionalContainerParent.activeSelf)
                {
                    additionalContainer.Clear();
                }

                additionalContainerParent.SetActive(true);
                // Sets the main grid's right anchor to 85% of the parent width, which leaves the
                // remaining 15% for the side panel; zero offsetMax removes any leftover margin.
                mainContainer.anchorMax = new Vector2(0.85f, mainContainer.anchorMax.y);
                mainContainer.offsetMax = Vector2.zero;
                mainContainer.GetComponent<GridContainer>().RefreshParameters();
                additionalContainer.SetNameGetMethod(Data.GetView(current).GetName);

                additionalContainer.Init(
                    "mainViewAdditional",
                    (i) => Data.GetView(current).GetInits(),
                    0, 3, 1,
                    new Vector2(15, 15),
                    (o) =>
                    {
                        // A tap adds the pictogram to the sentence bar and loads that pictogram's
                        // suggestions.
                        var pictogram = (o as GridElement).pictogram;
                        View_Main.Instance.sentenceBar.AddToBar(pictogram);
                        SuggestionsController.Instance.Reload(pictogram.Suggestions);
                    },
                    0, true, null, GridContainer.PaginationStyle.scroll, true, true, 8
                );

                // Listeners are removed first so that calling Init again does not stack handlers.
                additionalContainer.OnContainerChange.RemoveAllListeners();

                additionalContainer.OnContainerChange.AddListener(() =>
                {
                    // Looks up the view reference at the grid's current index and reloads the
                    // suggestions for its pictogram.
                    SuggestionsController.Instance.Reload(Data.pictograms[Data.GetView(current).references[additionalContainer.GetCurrentID()].GetPictogramID()].Suggestions);
                });
            }
        }
    }

    public void Refresh()
    {
        // Only rebuilds layout while the panel is shown.
        if (additionalContainerParent.activeSelf)
        {
            additionalContainer.RefreshParameters();
        }
    }

    public void Return()
    {
        if (remember)
        {
            Init();
        }
    }

    public void Close(bool remember = false)
    {
        // When the panel is already hidden nothing changes, including `remember`.
        if (additionalContainerParent.activeSelf)
        {
            this.remember = remember;
            additionalContainer.Clear();
            // Restores full width before refreshing the main grid so that its cells are sized for
            // the wider area.
            mainContainer.anchorMax = new Vector2(1, mainContainer.anchorMax.y);
            mainContainer.offsetMax = Vector2.zero;
            additionalContainerParent.SetActive(false);
            mainContainer.GetComponent<GridContainer>().RefreshParameters();
        }
    }
}
