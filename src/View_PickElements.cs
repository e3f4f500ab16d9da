/*
 * Runs a picker screen where the user browses pictograms or view references in a grid, filters
 * them by name, and collects picks into a top bar of removable items. Enable must run first: it
 * stores the mode flags and callbacks, builds one colored button per category, seeds the bar from
 * preselected IDs and fills the grid through Initialize. Grid clicks pass through OnElementClick
 * to AddPictogramToTopBar, and each bar item's delete action leads back to DeleteElementCallback.
 * Complete hands the caller the bar's IDs and, if requested, a rendered texture; Decline hands
 * null. Both end in Disable, which clears the category buttons and the bar.
 */
using PELVIREX;
using PELVIREX.UI.Dialogs;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class View_PickElements : ViewContainer
{
    public GameObject switchButtonsContainer, switchButtonPrefab;
    public GameObject fromGalleryButton, fromCameraButton;
    /// <summary>
    /// Kept parallel to categories: the button at index i belongs to categories[i], and
    /// SwitchCategory relies on that to color the right button.
    /// </summary>
    private List<GameObject> categoryButtons = new List<GameObject>();
    public InputField searchInput;
    public Button showSelectedBtton, editButton, deleteButton;
    public Transform choosenContainer;
    /// <summary>
    /// Bar items in pick order. Complete reads the IDs from them, and their count drives the
    /// placeholder and the selection limit.
    /// </summary>
    public List<GameObject> choosenGO = new List<GameObject>();
    public Text title, placeholder;

    private ObjectMethod callback;
    private Texture2DMethod textureCallback;
    private bool multiselect = true, showMainCatalog = true;
    private System.Collections.Generic.List<PickerCategory> categories;
    private int currentCategory;
    private bool pictogramMode = true;
    private bool catalogMode;
    private bool addCatalogs;

    private static View_PickElements instance;
    /// <summary>
    /// -1 means no limit; see AddPictogramToTopBar for how other values are treated.
    /// </summary>
    private int maxPictogramNumbers = -1;

    /// <summary>
    /// Found lazily with Resources.FindObjectsOfTypeAll, which also returns inactive objects, so
    /// the view can be reached while hidden; indexing [0] throws when no instance exists.
    /// </summary>
    public static View_PickElements Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Resources.FindObjectsOfTypeAll(typeof(View_PickElements))[0] as View_PickElements;
            }

            return instance;
        }
    }

    /// <summary>
    /// The categories list is modified in place: when it has more than one entry, an aggregate
    /// category is inserted at index 0, so the caller's list grows by one.
    /// </summary>
    public void Enable(List<PickerCategory> categories, List<int> alreadyChoosen, ObjectMethod callback, bool multiselect = true, bool showMainCatalog = false, bool allowEditAndDelete = false, string title = "Wybierz piktogram", bool catalogMode = false, bool pictogramMode = true, bool addCatalogs = true, int maxPictogramNumbers = -1)
    {
        lastInsertedID = 0;
        gameObject.SetActive(true);
        this.maxPictogramNumbers = maxPictogramNumbers;
        this.addCatalogs = addCatalogs;
        this.pictogramMode = pictogramMode;
        this.catalogMode = catalogMode;

        this.title.text = TextTranslationModule.GetWord(title);
        this.multiselect = multiselect;
        this.showMainCatalog = showMainCatalog;

        this.categories = categories;
        this.callback = callback;
        this.textureCallback = null;

        fromCameraButton.SetActive(pictogramMode);
        fromGalleryButton.SetActive(pictogramMode);

        // With a single category no aggregate is added; an empty list makes categoryButtons[0] and
        // categories[0] below throw.
        if (categories.Count > 1)
        {
            // Concatenates every category's elements without removing repeats, so an element that
            // sits in two categories appears twice in the aggregate.
            List<IPictogramElement> smashed = new List<IPictogramElement>();
            foreach (PickerCategory c in categories)
            {
                smashed.AddRange(c.myGroup);
            }

            // Inserted before the buttons are built so that button i and categories[i] line up,
            // with the aggregate first and therefore selected by default.
            categories.Insert(0, new PickerCategory(smashed, "Wszystkie", ColorsController.Instance.picotgramColor));
        }

        foreach (PickerCategory p in categories)
        {
            GameObject g = Instantiate(switchButtonPrefab);
            // The label shows the name and the element count; for example, a category named A with
            // 3 elements reads "A [3]".
            g.transform.GetChild(0).GetComponent<Text>().text = string.Format("{0} [{1}]", p.name, p.myGroup.Count);
            g.SetActive(true);
            // IndexOf runs at click time and finds the category's position in the list after the
            // insertion, which matches this button's slot.
            g.GetComponent<Button>().onClick.AddListener(delegate { SwitchCategory(categories.IndexOf(p)); });
            g.transform.SetParent(switchButtonsContainer.transform, false);
            categoryButtons.Add(g);
        }

        categoryButtons[0].GetComponent<Button>().image.color = categories[0].activeColor;
        currentCategory = 0;

        searchInput.text = string.Empty;

        // Each preselected ID is a key into Data.pictograms. These bar items use the image-only
        // prefab with the text hidden, unlike the items that clicks add later.
        if (alreadyChoosen != null)
        {
            foreach (int i in alreadyChoosen)
            {
                GameObject c = Instantiate(PictogramTypes.Instance.onlyImage, choosenContainer);
                c.transform.localScale = Vector3.one;
                c.GetComponent<ContainerElement>().textIsHidden = true;
                c.GetComponent<ContainerElement>().respectHierarchy = true;
                c.GetComponent<ContainerElement>().Init(Data.pictograms[i], delete: new ObjectMethod(DeleteElementCallback));
                choosenGO.Add(c);
                AddCover(c);
                c.GetComponent<RectTransform>().MatchWidthToHeight(choosenContainer.parent.parent.GetComponent<RectTransform>());
            }
        }

        Initialize(categories[currentCategory].myGroup);

        // Edit and delete are offered only when allowed and when exactly one item was preselected;
        // with none or several they stay disabled.
        editButton.interactable = allowEditAndDelete && alreadyChoosen != null && alreadyChoosen.Count == 1;
        deleteButton.interactable = allowEditAndDelete && alreadyChoosen != null && alreadyChoosen.Count == 1;

        placeholder.gameObject.SetActive(choosenGO.Count == 0);

        // Forces the bar's layout to recalculate now, so the new items are sized this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(choosenContainer.GetComponent<RectTransform>());
    }

    /// <summary>
    /// Creates a pictogram under the grid's current ID with a fixed name and no image step, then
    /// puts it in the bar and reloads the grid.
    /// </summary>
    public void AddTest()
    {
        lastInsertedID = Data.AddPictogram(container.GetCurrentID());
        Data.pictograms[lastInsertedID].name = "Testowy";
        AddPictogramToTopBar(Data.pictograms[lastInsertedID]);

        container.Refresh();
    }

    int lastInsertedID;
    /// <summary>
    /// Checks the creation limit first; past it, an info dialog is shown and nothing is created.
    /// Otherwise it asks for a name and creates the pictogram under the grid's current ID before
    /// the image is chosen. If the image step reports failure the pictogram is removed again, so a
    /// cancelled pick leaves no empty entry behind.
    /// </summary>
    public void AddFromGallery()
    {
        if(!Data.CanCreate())
        {
            Information.Create("Uwaga!", "Osigąnięto limit własnych symboli.", null, Information.InfoType.Info);
            return;
        }

        PopUpText.Create("Dodaj nowy piktogram", "Podaj nazwę...", null, (text) =>
        {
            lastInsertedID = Data.AddPictogram(container.GetCurrentID());
            Data.pictograms[lastInsertedID].name = text;

            ImageEditor.SetImageFromGallery(Data.pictograms[lastInsertedID], (b) =>
            {
                if (!b)
                {
                    if (Data.pictograms.ContainsKey(lastInsertedID))
                        Data.RemovePictogram(lastInsertedID);
                }
                else
                {
                    // On success the name is recorded as a statistic, the new pictogram joins the
                    // bar, and the grid is refreshed so it appears there too.
                    ServerStatistics.Instance.AddStatistic("pictogram_add", text);
                    AddPictogramToTopBar(Data.pictograms[lastInsertedID]);
                    container.Refresh();
                }
            });
        });
    }
    /// <summary>
    /// Follows the same flow as AddFromGallery, with the image taken from the camera.
    /// </summary>
    public void AddFromCamera()
    {
        if (!Data.CanCreate())
        {
            Information.Create("Uwaga!", "Osigąnięto limit własnych symboli.", null, Information.InfoType.Info);
            return;
        }

        PopUpText.Create("Dodaj nowy piktogram:", "Podaj nazwę...", null, (text) =>
        {
            lastInsertedID = Data.AddPictogram(container.GetCurrentID());
            Data.pictograms[lastInsertedID].name = text;

            ImageEditor.SetImageFromCamera(Data.pictograms[lastInsertedID], (b) =>
            {
                if (!b)
                {
                    if (Data.pictograms.ContainsKey(lastInsertedID))
                        Data.RemovePictogram(lastInsertedID);
                }
                else
                {
                    ServerStatistics.Instance.AddStatistic("pictogram_add", text);
                    AddPictogramToTopBar(Data.pictograms[lastInsertedID]);
                    container.Refresh();
                }
            });
        });
    }

    /// <summary>
    /// Places a delete overlay over a bar item and tags it RenderIgnore for the texture render in
    /// Complete.
    /// </summary>
    public void AddCover(GameObject parent)
    {
        GameObject cover = Instantiate(StaticElements.Instance.deleteCover, parent.transform);
        cover.AddComponent<RendererTag>().option = RendererTag.TagOption.RenderIgnore;
    }

    /// <summary>
    /// Must be called after Enable, because Enable resets textureCallback to null.
    /// </summary>
    public void ReturnTextureOnAccept(Texture2DMethod om)
    {
        textureCallback = om;
    }

    public void Edit()
    {

    }

    #region CLEARS

    /// <summary>
    /// Receives the bar item's ContainerElement from its delete action and drops it from choosenGO,
    /// so Complete no longer returns its ID. It then clears and destroys the item and updates the
    /// placeholder and layout.
    /// </summary>
    private void DeleteElementCallback(object o)
    {
        ContainerElement c = o as ContainerElement;

        choosenGO.Remove(c.gameObject);
        c.Clear();
        Destroy(c.gameObject);

        placeholder.gameObject.SetActive(choosenGO.Count == 0);
        LayoutRebuilder.ForceRebuildLayoutImmediate(choosenContainer.GetComponent<RectTransform>());
    }

    public void DeleteCallback()
    {

    }

    public void Delete()
    {

    }


    /// <summary>
    /// White is the inactive look of a category button.
    /// </summary>
    private void ChangeButtonColor(GameObject g)
    {
        g.GetComponent<Button>().image.color = Color.white;
    }

    /// <summary>
    /// Rebuilds the grid for the current category, picking up the current search text.
    /// </summary>
    public void RefreshButton()
    {
        Initialize(categories[currentCategory].myGroup);
    }

    #endregion

    /// <summary>
    /// The grid calls the delegate with the ID it is showing, and the delegate returns the items to
    /// display. It reads searchInput.text on each call, so the results follow the current search.
    /// </summary>
    public void Initialize(List<IPictogramElement> pictograms)
    {
        container.Init("pickGrid", (o) =>
        {
            List<object> result = new List<object>();

            // In catalog mode the pictograms argument is ignored, and items come from the tree
            // under o.
            if (catalogMode)
            {
                if (pictogramMode)
                {
                    if (string.IsNullOrEmpty(searchInput.text))
                    {
                        foreach (int i in Data.pictograms[o].Children)
                            result.Add(Data.pictograms[i]);
                    }
                    else
                    {
                        // With a search, the whole store is scanned regardless of o, matching
                        // names by case-insensitive substring: searching "ca" finds "Cat".
                        foreach (int i in Data.pictograms.Keys)
                        {
                            if (Data.pictograms[i].GetName().ToLower().Contains(searchInput.text.ToLower()))
                                result.Add(Data.pictograms[i]);
                        }
                    }
                }
                else
                {
                    // The same two cases apply, but over the current view's references instead of
                    // pictograms.
                    if (string.IsNullOrEmpty(searchInput.text))
                    {
                        foreach (int i in Data.GetCurrentView().references[o].Children)
                            result.Add(Data.GetCurrentView().references[i]);
                    }
                    else
                    {
                        foreach (int i in Data.GetCurrentView().references.Keys)
                        {
                            if (Data.GetCurrentView().references[i].GetName().ToLower().Contains(searchInput.text.ToLower()))
                                result.Add(Data.GetCurrentView().references[i]);
                        }
                    }
                }


                return result;
            }

            foreach (IPictogramElement p in pictograms)
            {
                // The condition reduces to: the search is empty, or the name contains the search
                // text.
                if (!string.IsNullOrEmpty(searchInput.text) && p.GetName().ToLower().Contains(searchInput.text.ToLower())
                    || string.IsNullOrEmpty(searchInput.text))
                {
                    // ID 0 is left out unless showMainCatalog is set.
                    if (showMainCatalog || !showMainCatalog && p.GetID() != 0)
                    {
                        result.Add(p);
                    }
                }
            }
            return result;
        }, 0, 5, 4, paginStyle: GridContainer.PaginationStyle.scrollWithBar, onClick: OnElementClick, spacing: new Vector2(15, 15), forceInit: true);
    }

    /// <summary>
    /// Clicking the already active category does nothing. Otherwise the old grid is cleared before
    /// the chosen category's elements are loaded.
    /// </summary>
    public void SwitchCategory(int i)
    {
        if (currentCategory != i)
        {
            categoryButtons.ForEach(ChangeButtonColor); // wyłacza inne kategorie
            categoryButtons[i].GetComponent<Button>().image.color = categories[i].activeColor;//wlacza aktywną kategorie
            currentCategory = i;
            container.Clear();
            Initialize(categories[i].myGroup);
        }
    }

    /// <summary>
    /// Toggles the search field. Hiding it clears the text and rebuilds the grid so the unfiltered
    /// list returns; showing it rebuilds nothing.
    /// </summary>
    public void SearchButton()
    {
        searchInput.gameObject.SetActive(!searchInput.gameObject.activeSelf);

        if (!searchInput.gameObject.activeSelf)
        {
            searchInput.text = string.Empty;
            RefreshButton();
        }
    }

    public void ShowSelected()
    {

    }

    /// <summary>
    /// IDs are collected in bar order. The callback gets this list even when it is empty, unlike
    /// Decline, which passes null.
    /// </summary>
    public void Complete()
    {
        List<int> selected = new List<int>();

        foreach (GameObject g in choosenGO)
        {
            selected.Add(g.GetComponent<ContainerElement>().pictogramElement.GetID());
        }

        if (callback != null)
        {
            callback(selected);
        }

        if (textureCallback != null)
        {
            // With picks, choosenContainer is rendered on gray to a texture 150 units high and
            // delivered through textureCallback; with none, textureCallback gets null.
            if (selected.Count > 0)
            {
                RenderCanvas r = Instantiate(UniversalElements.Instance.rectRenderPrefab).GetComponent<RenderCanvas>();
                r.cam.backgroundColor = Color.gray;
                r.Render(RenderCanvas.Dimension.Height, 150,
                    textureCallback,
                    choosenContainer.GetComponent<RectTransform>(), true, RenderCanvas.Content.Duplicate,
                    new RenderCanvasOption[] { new RenderCanvasOption("Suggestions", RenderCanvasOption.Option.destroyGameObject) });
            }
            else
            {
                textureCallback(null);
            }
        }

        Disable();
    }

    /// <summary>
    /// Passes null so callers can tell a cancel apart from an empty selection.
    /// </summary>
    public void Decline()
    {
        if(callback != null)
        {
            callback.Invoke(null);
        }
        Disable();
    }

    /// <summary>
    /// Resets the button template to white and hides it, then empties categoryButtons and the bar
    /// through CompleteClear before the base teardown; the next Enable rebuilds them.
    /// </summary>
    public override void Disable()
    {
        switchButtonPrefab.GetComponent<Button>().image.color = Color.white;
        switchButtonPrefab.SetActive(false);
        categoryButtons.CompleteClear(false);
        ClearGOs();
        base.Disable();
    }

    #region AddingFunctions
    /// <summary>
    /// In catalog mode, clicking an element that has children moves the grid into it. With
    /// addCatalogs false that ends the click; otherwise the element is also added. Leaf elements,
    /// and every click outside catalog mode, go straight to the bar.
    /// </summary>
    private void OnElementClick(object o)
    {
        GridElement g = o as GridElement;

        if (catalogMode)
        {
            if (pictogramMode && Data.pictograms[g.pictogramElement.GetPictogramID()].Children.Count > 0)
            {
                container.Change(g.pictogramElement.GetPictogramID(), true);

                if (!addCatalogs)
                    return;
            }
            if (!pictogramMode && Data.GetCurrentView().references[g.pictogramElement.GetReferenceID()].Children.Count > 0) //jesli nie piktogram, wchodz¹ce redereferencji nie bierz¹ pod uwage, bo interesuje nas prefereancja linkuj¹ca do piktogramu
            {
                container.Change(g.pictogramElement.GetReferenceID(), true);
                
                if (!addCatalogs)
                    return;
            }
        }
        AddPictogramToTopBar(g.pictogramElement);
    }

    /// <summary>
    /// Limit rules: -1 accepts everything; a positive N accepts a new item only while fewer than N
    /// are in the bar, so N = 3 with 3 items ignores the click; 0 or other negatives accept
    /// nothing. The limit is checked before the single-select clearing.
    /// </summary>
    private void AddPictogramToTopBar(IPictogramElement pictogramElement)
    {
        if (maxPictogramNumbers == -1 || (maxPictogramNumbers > 0 && choosenGO.Count < maxPictogramNumbers))
        {
            // Single-select empties the bar first, so it holds only the newest item.
            if (!multiselect)
            {
                ClearGOs();
            }

            // Click-added items use the image-with-text prefab.
            GameObject c = Instantiate(PictogramTypes.Instance.imageText, choosenContainer);
            c.transform.localScale = Vector3.one;

            AddCover(c);

            c.GetComponent<ContainerElement>().respectHierarchy = true;
            c.GetComponent<ContainerElement>().Init(pictogramElement, delete: new ObjectMethod(DeleteElementCallback));
            choosenGO.Add(c);
            c.GetComponent<RectTransform>().MatchWidthToHeight(choosenContainer.parent.parent.GetComponent<RectTransform>());

            placeholder.gameObject.SetActive(choosenGO.Count == 0);
            LayoutRebuilder.ForceRebuildLayoutImmediate(choosenContainer.GetComponent<RectTransform>());
        }
    }

    private void ClearGOs()
    {
        choosenGO.CompleteClear(true);
    }

    #endregion

}

/// <summary>
/// A named group of elements, plus the color its button takes when active.
/// </summary>
public class PickerCategory
{
    public List<IPictogramElement> myGroup;
    public string name;
    public Color activeColor;

    /// <summary>
    /// A List&lt;Pictogram&gt; can't be passed as a List&lt;IPictogramElement&gt;, so the elements
    /// are copied into a new list.
    /// </summary>
    public PickerCategory(List<Pictogram> myGroup, string name, Color activeColor)
    {
        this.activeColor = activeColor;
        this.name = name;
        List<IPictogramElement> converted = new List<IPictogramElement>();
        foreach (Pictogram p in myGroup)
        {
            converted.Add(p);
        }
        this.myGroup = converted;
    }

    /// <summary>
    /// Keeps the caller's list itself, so later changes to that list show up in the category.
    /// </summary>
    public PickerCategory(List<IPictogramElement> myGroup, string name, Color activeColor)
    {
        this.activeColor = activeColor;
        this.name = name;
        this.myGroup = myGroup;
    }
}
