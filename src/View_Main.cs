/*
 * Drives the main pictogram board: it opens the current view's reference tree in a grid container,
 * and a click either descends into a catalog or adds a pictogram to the sentence bar, while edit
 * mode lets the user select, add, move, reorder and delete references. Navigation cycles through
 * Data's view IDs, and list dialogs let the user pick, add, rename and delete views grouped by
 * category. selectedReferences is the shared edit state: checkmark clicks fill it, edit actions
 * consume and clear it, and ActualizeEditMenuObjects must run after each change so the counter and
 * buttons match it. It also records which pictogram follows which, offers screenshots, and turns
 * typed text into pictograms by string matching.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using static PELVIREX.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using PELVIREX;
using PELVIREX.UI;
using PELVIREX.UI.Dialogs;
using static PELVIREX.Native;

public class View_Main : ViewContainer
{
    public bool removeUnusedCatalogs;
    /// <summary>
    /// Reference IDs (keys of the current view's references) ticked in edit mode; emptied when edit
    /// mode ends, the view is disabled or an edit action completes.
    /// </summary>
    public List<int> selectedReferences = new List<int>();
    /// <summary>
    /// Minimum StringCompare score, on its 0–100 scale, for a word to count as matching a pictogram
    /// name, synonym or conjugation.
    /// </summary>
    public float compareBorder = 60;
    /// <summary>
    /// Words whose length is at most this value are skipped by the text-to-pictogram matcher; with
    /// 2, a two-letter word is skipped and a three-letter word is matched.
    /// </summary>
    public int ignoreWordsShorterThan = 2;
    /// <summary>
    /// Switch the synonym and conjugation passes of the matcher on or off; the name comparison runs
    /// regardless.
    /// </summary>
    public bool compareWithSynonims = true, compareWithConjugations = true;

    public Text viewName, viewName1, viewNameSpecial;
    public GameObject sendPanel;
    public GameObject additionalMenu, addButton;
    public SentenceController sentenceBar;
    public AdditionalContMW helpContainer;
    public ContainerCascade cascadeContainers;
    public PictogramEditMenu editMenu;
    public RectTransform readBtnSmall, readBtnBig;
    public RectTransform sentencePanel;
    /// <summary>
    /// Category chosen in ClickCattegoryCallback; AddViewCallback files new views under it, so the
    /// category list has to be opened before a view is added.
    /// </summary>
    private string tempCattegoryName;

    private static View_Main instance;
    /// <summary>
    /// Lazily caches the first View_Main found by Resources.FindObjectsOfTypeAll, which also
    /// returns inactive objects, so the view can be reached while it is hidden.
    /// </summary>
    public static View_Main Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Resources.FindObjectsOfTypeAll(typeof(View_Main))[0] as View_Main;
            }
            return instance;
        }
    }

    public TextAsset inputJson, standartPictograms, rawText, json;

    public void GetPDF()
    {
        container.ExportPDF();
    }
    /// <summary>
    /// Offers every distinct leaf pictogram of the current view for picking and adds the chosen one
    /// to the sentence bar.
    /// </summary>
    public void button_Search()
    {
        List<PickerCategory> categories = new List<PickerCategory>();
        List<Pictogram> leaves = new List<Pictogram>();
        // References are ordered by pictogram name so the picker lists leaves alphabetically; a
        // leaf is a reference with no children, and the Contains check keeps a pictogram
        // referenced more than once from appearing twice.
        foreach (PictogramReference reference in Data.GetCurrentView().references.Values.OrderBy((PictogramReference o) => o.GetPictogram().GetName()).ToList<PictogramReference>())
        {
            if (reference.Children.Count == 0 && !leaves.Contains(reference.GetPictogram()))
            {
                leaves.Add(reference.GetPictogram());
            }
        }
        categories.Add(new PickerCategory(leaves, "Piktogramy", ColorsController.Instance.picotgramColor));
        // The callback re-enables this view, which reopens it at the root, and adds only the first
        // picked pictogram; a null result adds nothing.
        View_PickElements.Instance.Enable(categories, null, new ObjectMethod(delegate (object o)
        {
            this.Enable();
            if (o != null)
            {
                List<int> picked = o as List<int>;
                if (picked.Count > 0)
                {
                    this.sentenceBar.AddToBar(Data.pictograms[picked[0]]);
                }
            }
            return;
        }), false, false, false, "Wybierz piktogram", false, true, true, -1);
        // Hides this view once the picker is shown; the callback above is what brings it back.
        this.Disable();
    }
    /// <summary>
    /// Works as a toggle: when the selection count equals the number of children of the current
    /// catalog everything is deselected, otherwise each missing child is added. With 4 children and
    /// 1 selected, all 4 end up selected; pressing again clears them.
    /// </summary>
    public void SelectAllReferences()
    {
        if (this.selectedReferences.Count == Data.GetCurrentView().references[this.container.GetCurrentID()].Children.Count)
        {
            this.selectedReferences.Clear();
        }
        else
        {
            foreach (int add in Data.GetCurrentView().references[this.container.GetCurrentID()].Children)
            {
                if (!this.selectedReferences.Contains(add))
                {
                    this.selectedReferences.Add(add);
                }
            }
        }
        this.container.Refresh();
        this.ActualizeEditMenuObjects();
    }
    /// <summary>
    /// Reopens the root of the current view, clears suggestions and syncs the edit menu and edit
    /// button with inEditMode, which Disable leaves unchanged.
    /// </summary>
    public override void Enable()
    {
        base.Enable();
        this.SampleMaterialsToJsonConverter();
        this.Initialize(true);
        SuggestionsController.Instance.Clear();
        this.editMenu.Set(this.inEditMode);
        this.RefreshEditButton();
    }
    public void SampleMaterialsToJsonConverter()
    {
    }
    /// <summary>
    /// Clears the grid and the selection, closes the helper panels and the single-element view, and
    /// saves suggestion counts before the base class disables the view.
    /// </summary>
    public override void Disable()
    {
        if (this.container != null)
        {
            this.container.Clear();
        }
        AdditionalContMW.Instance.Disable();
        this.helpContainer.Close(false);
        this.cascadeContainers.Close(false);
        this.selectedReferences.Clear();
        this.addButton.SetActive(false);
        View_OneElement.Instance.Disable();
        UserConfig.SaveSuggestions();
        base.Disable();
    }
    public void Back()
    {
        this.Disable();
        View_Menu.Instance.Enable();
    }

    /// <summary>
    /// With newCall the grid opens at reference ID 0; otherwise it reopens the catalog the
    /// container currently shows, so that ID has to exist in the active view. Titles are refreshed
    /// in both cases.
    /// </summary>
    public void Initialize(bool newCall = false)
    {
        this.ActualizeTitles();
        if (newCall)
        {
            this.Initialize(0);
            return;
        }
        this.Initialize(this.container.GetCurrentID());
    }

    //  On Edit mode button click event override
    public override void EditMode()
    {
        // The flag flips first because the add button and EnableMenus read the new state.
        this.inEditMode = !this.inEditMode;
        this.addButton.SetActive(this.inEditMode);
        this.EnableMenus();
        // Leaving edit mode drops the selection and restores the helper containers; entering it
        // closes them.
        if (!this.inEditMode)
        {
            this.selectedReferences.Clear();
            this.helpContainer.Return();
            this.cascadeContainers.Return();
        }
        else
        {
            this.helpContainer.Close(true);
            this.cascadeContainers.Close(true);
        }
        this.container.Refresh();
        this.ActualizeEditMenuObjects();
        base.EditMode();
    }
    /// <summary>
    /// Lets the user pick any number of pictograms from the whole library and appends them as
    /// children of the catalog currently shown.
    /// </summary>
    public void AddNewReference()
    {
        List<PickerCategory> list = new List<PickerCategory>();
        list.Add(new PickerCategory(Data.pictograms.Values.ToList<Pictogram>(), "Piktogramy", ColorsController.Instance.picotgramColor));
        View_PickElements.Instance.Enable(list, null, new ObjectMethod(delegate (object o)
        {
            List<int> pictograms = o as List<int>;
            if (pictograms != null && pictograms.Count > 0)
            {
                // The user is asked only when at least one picked pictogram has children; the
                // answer decides whether AddChild gets false (first delegate) or true (second
                // delegate) as its third argument, and without children the two-argument overload
                // is used.
                bool anyChildren = false;
                foreach (int id in pictograms)
                {
                    if (Data.pictograms[id].Children.Count > 0)
                    {
                        anyChildren = true;
                        break;
                    }
                }
                if (anyChildren)
                {
                    PopUpYesNo.Create("Dodać piktogramy wraz z zawartością?", delegate ()
                    {
                        foreach (int id in pictograms)
                        {
                            int parent = this.container.GetCurrentID();
                            Data.GetCurrentView().AddChild(parent, Data.pictograms[id], false);
                        }
                        this.RefreshContainer();
                    },
                    delegate ()
                    {
                        foreach (int id in pictograms)
                        {
                            int parent = this.container.GetCurrentID();
                            Data.GetCurrentView().AddChild(parent, Data.pictograms[id], true);
                        }
                        this.RefreshContainer();
                    }, 0);
                }
                else
                {
                    foreach (int id in pictograms)
                    {
                        int parent = this.container.GetCurrentID();
                        Data.GetCurrentView().AddChild(parent, Data.pictograms[id]);
                    }
                    this.RefreshContainer();
                }
            }
            return;
        }), true, false, false, "Wybierz piktogram", true, true, true, -1);
    }

    /// <summary>
    /// Runs after additions: resets the selection and counter, moves the grid to its last page and
    /// marks this view as active in the left menu again.
    /// </summary>
    private void RefreshContainer()
    {
        this.selectedReferences.Clear();
        this.ActualizeEditMenuObjects();
        this.container.LastPage();
        View_LeftMenu.Instance.SetActiveMenu(Instance);
    }
    /// <summary>
    /// Moves each selected reference from the current catalog to the catalog chosen in the place
    /// picker; with nothing selected it only warns.
    /// </summary>
    public void ReferencesMove()
    {
        if (this.selectedReferences.Count == 0)
        {
            Information.Create("Uwaga!", "Najpierw zaznacz dowolny element.", null, Information.InfoType.Warning);
            return;
        }
        View_PlacePicker.Instance.Enable("Przenieś element do:", new ObjectMethod(delegate (object o) 
        {
            if (o != null)
            {
                int newParent = (int)o;
                bool alreadyExists = false;
                foreach (int selected in selectedReferences)
                {
                    // A reference cannot be moved into itself; such entries are skipped, and one
                    // warning is shown after the loop.
                    if (newParent != selected)
                    {
                        Data.GetCurrentView().MoveChild(container.GetCurrentID(), newParent, selected);
                    }
                    else
                    {
                        alreadyExists = true;
                    }
                }
                if (alreadyExists)
                {
                    Information.Create("Uwaga!", "Pominięto przeniesienie niektórych elementów.", null, Information.InfoType.Warning);
                }
                selectedReferences.Clear();
                container.Refresh();
                ActualizeEditMenuObjects();
            }
            return;
        }), false, 0);
    }
    /// <summary>
    /// Steps to the next view ID, wrapping to the first: with IDs [A,B,C] and current C at index 2,
    /// the test 2 &lt; 2 fails and A is chosen. If the current ID is not in the list, IndexOf gives
    /// -1 and the move goes to index 0.
    /// </summary>
    public void MoveRight()
    {
        int currentIndex = Data.GetViewsIDs().IndexOf(Data.CurrentView);
        if (currentIndex < Data.GetViewsIDs().Count - 1)
        {
            Data.SetView(Data.GetViewsIDs()[currentIndex + 1]);
        }
        else
        {
            Data.SetView(Data.GetViewsIDs()[0]);
        }
        Initialize(true);
        ActualizeTitles();
        // The slide animation runs only with more than one view; with a single view the same view
        // is reloaded and a hint toast appears.
        if (Data.GetViewsIDs().Count > 1)
        {
            if (viewName1.GetComponent<SimpleAnimation>() != null)
            {
                viewName1.GetComponent<SimpleAnimation>().Initialize(SimpleAnimation.AnimationType.LeftToRight);
            }
        }
        else
        {
            Toast.Create("Dodaj kolejną książkę, aby przełączać widoki");
        }
    }
    private void ActualizeTitles()
    {
        this.viewName.text = Data.GetCurrentView().Name;
        this.viewName1.text = Data.GetCurrentView().Name;
        this.viewNameSpecial.text = Data.GetCurrentView().Name;
    }
    /// <summary>
    /// Mirror of MoveRight: from index 0, or from an ID missing from the list (-1), it wraps to the
    /// last view. Titles are refreshed inside Initialize(true).
    /// </summary>
    public void MoveLeft()
    {
        int currentIndex = Data.GetViewsIDs().IndexOf(Data.CurrentView);
        if (currentIndex > 0)
        {
            Data.SetView(Data.GetViewsIDs()[currentIndex - 1]);
        }
        else
        {
            Data.SetView(Data.GetViewsIDs()[Data.GetViewsIDs().Count - 1]);
        }
        Initialize(true);
        if (Data.GetViewsIDs().Count > 1)
        {
            if (viewName1.GetComponent<SimpleAnimation>() != null)
            {
                viewName1.GetComponent<SimpleAnimation>().Initialize(SimpleAnimation.AnimationType.RightToLeft);
            }
        }
        else
        {
            Toast.Create("Dodaj kolejną książkę, aby przełączać widoki");
        }
    }
    /// <summary>
    /// Builds one row per category key, labelled through TextTranslationModule, and shows them in a
    /// list; clicking a row passes that row to ClickCattegoryCallback.
    /// </summary>
    public void ChooseViewCategory()
    {
        List<object> list = new List<object>();
        foreach (string category in Data.customData.viewsCategories.Keys.ToList())
        {
            GameObject row = GameObject.Instantiate(View_EditElement.Instance.listVerticalPrefab);
            row.GetComponent<ListVerticalTextElement>().Initialize(TextTranslationModule.GetWord(category), null, new ObjectMethod(this.ClickCattegoryCallback), category, null, null, null, false);
            list.Add(row);
        }
        ListController.Create("Kategorie", list, null, false, true, null, false, 6);
    }
    /// <summary>
    /// Replaces the category list with a list of the views filed under the clicked category.
    /// </summary>
    private void ClickCattegoryCallback(object o)
    {
        ListVerticalTextElement row = o as ListVerticalTextElement;
        List<object> list = new List<object>();
        this.tempCattegoryName = (row.data as string);
        foreach (string viewID in Data.customData.viewsCategories[row.data as string])
        {
            // Category lists may hold IDs of views that no longer exist; only existing views get a
            // row.
            if (Data.ContainsView(viewID))
            {
                GameObject viewRow = GameObject.Instantiate(UniversalElements.Instance.listVerticalPrefab);
                Pictogram avatar = Data.GetView(viewID).GetAvatar();
                // Each row carries its view ID as data; the extra delegate opens a rename prompt
                // limited to 20 characters that sets the name, closes the list and refreshes the
                // titles.
                viewRow.GetComponent<ListVerticalTextElement>().Initialize(Data.GetView(viewID).Name, new ObjectMethod(this.DeleteViewCallback), new ObjectMethod(this.ClickViewCallback), viewID, null, null, delegate (object o1)
                {
                    PopUpText.Create("Zmień nazwę widoku", "Podaj nazwę widoku", null, delegate (string text)
                    {
                        Data.GetView(viewID).Name = text;
                        ListVerticalTextElement renamedRow = o1 as ListVerticalTextElement;
                        renamedRow.listController.Clear();
                        this.ActualizeTitles();
                        return;
                    }, Data.GetView(viewID).Name, 0, 20, InputField.ContentType.Standard);
                    return;
                }, false);
                // The current view's row is tinted with the selected-button colour.
                if (viewID == Data.CurrentView)
                {
                    viewRow.GetComponent<Image>().color = ColorsController.Instance.selectedButton;
                }
                list.Add(viewRow);
            }
        }
        row.listController.Clear();
        // The add callback receives this ListController, which AddViewCallback uses to append the
        // new row.
        ListController.Create(row.title.text, list, new ObjectMethod(this.AddViewCallback), true, false, delegate ()
        {
            return;
        }, false, 6);
    }
    /// <summary>
    /// Prompts for a name, rejects one already used by any view, then creates the view in
    /// tempCattegoryName and appends its row to the open list.
    /// </summary>
    private void AddViewCallback(object o)
    {
        PopUpText.Create("Dodaj widok.", "Podaj nazwę widoku", null, delegate (string text)
        {
            if (Data.GetViewsIDs().Exists(id => Data.GetView(id).Name == text))
            {
                Information.Create("Uwaga!", "Widok o podanej nazwie już istnieje.", null, Information.InfoType.Info);
                return;
            }
            DataReferenceTree newView = Data.AddView(text, this.tempCattegoryName);
            Pictogram avatar = newView.GetAvatar();
            ListController optionList = o as ListController;
            GameObject row = GameObject.Instantiate(UniversalElements.Instance.listVerticalPrefab);
            row.GetComponent<ListVerticalTextElement>().Initialize(text, new ObjectMethod(this.DeleteViewCallback), new ObjectMethod(this.ClickViewCallback), newView.StructID, null, null, null, false);
            optionList.AddElement(row);
            return;
        }, string.Empty, 0, 20, InputField.ContentType.Standard);
    }
    /// <summary>
    /// Switches to the clicked view, reopens its root and closes the list.
    /// </summary>
    private void ClickViewCallback(object o)
    {
        ListVerticalTextElement row = o as ListVerticalTextElement;
        string ID = row.data as string;
        if (Data.CurrentView != row.title.text)
        {
            Data.SetView(ID);
            this.Initialize(true);
            this.ActualizeTitles();
        }
        row.listController.Clear();
    }
    /// <summary>
    /// The last remaining view cannot be deleted. After confirmation the view is removed; if it was
    /// the current one, the first remaining view becomes current. The list is then closed and this
    /// view disabled and re-enabled to rebuild the grid.
    /// </summary>
    private void DeleteViewCallback(object o)
    {
        ListVerticalTextElement lvte = o as ListVerticalTextElement;
        string ID = lvte.data as string;
        if (Data.GetViewsIDs().Count == 1)
        {
            Information.Create("Uwaga!", "Nie można usunąć ostatniego widoku.", null, Information.InfoType.Info);
            return;
        }
        PopUpYesNo.Create(string.Format(TextTranslationModule.GetWord("Usunąć widok: {0}?"), Data.GetView(ID).Name), null, delegate 
        {
            Data.RemoveView(ID);
            if (ID == Data.CurrentView)
            {
                Data.SetView(Data.GetViewsIDs()[0]);
                Initialize(true);
                ActualizeTitles();
            }
            lvte.listController.Disable();
            Disable();
            Enable();
        }, 0);
    }
    /// <summary>
    /// Repositions each selected reference within the current catalog relative to the element
    /// picked in the place picker, which is opened on the current catalog's ID.
    /// </summary>
    public void ReferencesReplace()
    {
        View_PlacePicker.Instance.Enable("Wstaw element przed: (wybierz element)", new ObjectMethod(delegate (object o) 
        {
            if (o != null)
            {
                int newParent = (int)o;
                foreach (int selected in selectedReferences)
                {
                    Data.GetCurrentView().ChangePosition(container.GetCurrentID(), selected, newParent);
                }
                selectedReferences.Clear();
                container.Refresh();
                ActualizeEditMenuObjects();
            }
            return;
        }), false, container.GetCurrentID(), true);
    }
    /// <summary>
    /// Asks for confirmation showing how many items are selected, then removes each from the
    /// current catalog and resets the selection.
    /// </summary>
    public void ReferencesDelete()
    {
        if (selectedReferences.Count == 0)
        {
            Information.Create("Uwaga!", "Najpierw zaznacz dowolny element.", null, Information.InfoType.Warning);
            return;
        }
        PopUpYesNo.Create(string.Format(TextTranslationModule.GetWord("Usunąć {0} element/-y"), selectedReferences.Count), null, delegate 
        {
            foreach (int selected in selectedReferences)
            {
                Data.GetCurrentView().RemoveChild(container.GetCurrentID(), selected);
            }
            container.Refresh();
            selectedReferences.Clear();
            ActualizeEditMenuObjects();
        }, 0);
    }

    public GameObject referenceOrderButton, referenceMoveButton, referenceDeleteButton;
    /// <summary>
    /// Shows the selection count on the edit menu; the order, move and delete buttons are visible
    /// only while at least one reference is selected.
    /// </summary>
    public void ActualizeEditMenuObjects()
    {
        editMenu.SetText(selectedReferences.Count.ToString());
        if (selectedReferences.Count > 0)
        {
            referenceOrderButton.SetActive(true);
            referenceMoveButton.SetActive(true);
            referenceDeleteButton.SetActive(true);
        }
        else
        {
            referenceOrderButton.SetActive(false);
            referenceMoveButton.SetActive(false);
            referenceDeleteButton.SetActive(false);
        }
    }

    public void EnableMenus()
    {
        editMenu.Set(Instance.inEditMode);
    }

    /// <summary>
    /// Configures the grid for the current view and opens it at reference ID.
    /// </summary>
    public void Initialize(int ID = 0)
    {
        Data.hideInvisible = true;
        // lastPictogram, which links consecutive leaf clicks for suggestions, is set to
        // int.MaxValue on every initialization.
        UserConfig.lastPictogram = int.MaxValue;
        container.SetNameGetMethod(Data.GetCurrentView().GetName);
        GridContainer.PaginationStyle style = GridContainer.PaginationStyle.scrollWithBar;
        // With virtualMouse variant 2 the grid is forced to use no pagination and its style cannot
        // be edited; any other variant uses a scroll bar.
        if (Settings.GetVariantsObjCurrentID("virtualMouse") == 2)
        {
            container.paginStyleNoEditable = true;
            container.forceStyle = true;
            style = GridContainer.PaginationStyle.none;
        }
        else
        {
            container.paginStyleNoEditable = false;
            container.forceStyle = false;
        }
        container.Init("mainView", Data.GetCurrentView().ChangeCatalogWithVisibles, ID, 2, 6, new Vector2(15, 15), new ObjectMethod(OnElementClick), 0, true, null, style, true, true);
        AdditionalContMW.Instance.Enable();
        // Whenever the shown catalog changes, suggestions are reloaded from the pictogram behind
        // the new current reference.
        container.OnContainerChange.AddListener(delegate
        {
            SuggestionsController.Instance.Reload(Data.pictograms[Data.GetView(Data.CurrentView).references[container.GetCurrentID()].GetPictogramID()].Suggestions);
        });
        // Going back in edit mode drops the selection, because it belonged to the catalog being
        // left.
        container.OnBackEvent.AddListener(delegate
        {
            if (inEditMode)
            {
                selectedReferences.Clear();
                ActualizeEditMenuObjects();
            }
        });
    }
    /// <summary>
    /// Toggles the clicked element's reference ID in the selection together with its mark; outside
    /// edit mode the click does nothing.
    /// </summary>
    public void OnCheckmarkClick(GridElement ge)
    {
        if (inEditMode)
        {
            if (selectedReferences.Contains(ge.pictogramElement.GetReferenceID()))
            {
                ge.UnMark();
                selectedReferences.Remove(ge.pictogramElement.GetReferenceID());
            }
            else
            {
                selectedReferences.Add(ge.pictogramElement.GetReferenceID());
                ge.Mark();
            }
            ActualizeEditMenuObjects();
        }
    }
    public void OnElementClick(object o)
    {
        GridElement ge = o as GridElement;
        // In edit mode every element is opened as a catalog; outside it only references with
        // children are, while leaves pulse and go to the sentence bar. Opening a catalog in edit
        // mode clears the selection; otherwise the catalog itself is added to the bar when
        // add_catalogs_to_sentence is variant 1.
        if (!this.inEditMode && Data.GetCurrentView().references[ge.pictogramElement.GetReferenceID()].Children.Count > 0 || this.inEditMode)
        {
            container.Change(ge.pictogramElement.GetReferenceID());
            if (this.inEditMode)
            {
                selectedReferences.Clear();
                ActualizeEditMenuObjects();
            }
            else
            {
                int sentenceBarMode = Settings.GetVariantsObj("add_catalogs_to_sentence").current;
                if (sentenceBarMode == 1)
                {
                    sentenceBar.AddToBar(ge.pictogram);
                }
            }
        }
        else
        {
            ge.PulseAnimation();
            if (!inEditMode)
            {
                sentenceBar.AddToBar(ge.pictogram);
            }
        }
        // Leaves are read aloud when IsClickVoice is on; catalogs are read when cClick is variant
        // 1, whatever IsClickVoice is.
        if (Data.GetCurrentView().references.ContainsKey(ge.pictogramElement.GetReferenceID()))
        {
            if (Config_CYRORIX.IsClickVoice && Data.GetCurrentView().references[ge.pictogramElement.GetReferenceID()].Children.Count == 0)
            {
                SpeakerController.Read(ge.pictogram.GetName());
            }
            else
            {
                int cClickMode = Settings.GetVariantsObj("cClick").current;
                if (cClickMode == 1 && Data.GetCurrentView().references[ge.pictogramElement.GetReferenceID()].Children.Count > 0)
                {
                    SpeakerController.Read(ge.pictogram.GetName());
                }
            }
        }
        if (!this.inEditMode)
        {
            SuggestionsController.Instance.Reload(ge.pictogram.Suggestions);
            if (Data.GetCurrentView().references[ge.pictogramElement.GetReferenceID()].Children.Count == 0) // Ułatwienie... Można używać ciągów (połączeń) która nie zawierają podkategorii.
            {
                // When a previous pictogram is recorded and differs from this one, the count
                // stored under this pictogram's ID in the previous one's Suggestions rises by one:
                // after clicking 5 then 7, pictograms[5].Suggestions[7] goes from absent to 1, and
                // to 2 the next time 7 follows 5. The clicked ID then becomes lastPictogram.
                if (UserConfig.IsLastSet() && UserConfig.lastPictogram != ge.pictogram.GetPictogramID())
                {
                    if (Data.pictograms[UserConfig.lastPictogram].Suggestions.ContainsKey(ge.pictogram.GetPictogramID()))
                    {
                        Data.pictograms[UserConfig.lastPictogram].Suggestions[ge.pictogram.GetPictogramID()]++;
                    }
                    else
                    {
                        Data.pictograms[UserConfig.lastPictogram].Suggestions.Add(ge.pictogram.GetPictogramID(), 1);
                    }
                }
                UserConfig.AddStatistic(ge.pictogram.GetPictogramID(), 1);
                UserConfig.lastPictogram = ge.pictogram.GetPictogramID();
            }
        }
    }

    /// <summary>
    /// Warns and stops when the sentence bar is empty; otherwise renders a duplicate of g on a
    /// white background at height 1000, with a destroyGameObject option for "Suggestions", and
    /// passes the texture to TakeScreenshotCallback.
    /// </summary>
    public void TakeScreenshotSentence(RectTransform g)
    {
        if (this.sentenceBar.content.Count == 0)
        {
            Information.Create(MyExtensions.LangGet("information", Lang.CaseType.original), "Brak symboli w wyrażeniu.", null, Information.InfoType.Info);
            return;
        }

        RenderCanvas rc = GameObject.Instantiate(UniversalElements.Instance.rectRenderPrefab).GetComponent<RenderCanvas>();
        rc.cam.backgroundColor = Color.white;
        rc.Render(RenderCanvas.Dimension.Height, 1000, TakeScreenshotCallback, g, true, RenderCanvas.Content.Duplicate, new RenderCanvasOption("Suggestions", RenderCanvasOption.Option.destroyGameObject));
    }
    /// <summary>
    /// Same render as TakeScreenshotSentence without the empty-sentence check.
    /// </summary>
    public void TakseScreenshot(RectTransform g)
    {
        RenderCanvas rc = GameObject.Instantiate(UniversalElements.Instance.rectRenderPrefab).GetComponent<RenderCanvas>();
        rc.cam.backgroundColor = Color.white;
        rc.Render(RenderCanvas.Dimension.Height, 1000, TakeScreenshotCallback, g, true, RenderCanvas.Content.Duplicate, new RenderCanvasOption("Suggestions", RenderCanvasOption.Option.destroyGameObject));
    }
    /// <summary>
    /// The texture is destroyed whichever button is chosen; the file name uses hh, a 12-hour clock,
    /// so the tt designator is what tells morning and evening times apart.
    /// </summary>
    private void TakeScreenshotCallback(Texture2D tex)
    {
        YesNoImage.Create("Zapisać obraz?", tex, delegate 
        {
            Destroy(tex);
        }, delegate 
        {
            string fileName = string.Format("CYRORIX-{0:yyyy-MM-dd_hh-mm-ss-tt}", DateTime.Now);
            SaveImage.Texture(tex, fileName, delegate (bool success) 
            {
                if (success)
                {
                    Information.Create("Sukces", "Zapisano obraz w galerii", null, Information.InfoType.Info);
                }
                return;
            });
            Destroy(tex);
        }, false, 0);
    }
    /// <summary>
    /// Coroutine that grabs g straight from the screen: the back button and additional menu are
    /// hidden, WaitForEndOfFrame lets a frame render without them, and ReadPixels copies g's screen
    /// rectangle into an RGB24 texture offered for saving.
    /// </summary>
    private IEnumerator PrntScr(RectTransform g)
    {
        bool wasBackActive = container.IsBackBtnActive();
        bool wasAdditinalActive = additionalMenu.activeSelf;
        container.backBtnAsElement.SetActive(false);
        additionalMenu.SetActive(false);
        yield return new WaitForEndOfFrame();
        Rect rt = g.GetScreenRect(StaticElements.Instance.mainCanvas);
        // A rectangle with zero width or height yields a notice instead of a texture.
        if (rt.width > 0 && rt.height > 0)
        {
            Texture2D tex = new Texture2D((int)rt.width, (int)rt.height, TextureFormat.RGB24, false);
            tex.ReadPixels(rt, 0, 0);
            tex.Apply();

            YesNoImage.Create("Zapisać obraz?", tex, null, delegate 
            {
                string fileName = string.Format("CYRORIX-{0:yyyy-MM-dd_hh-mm-ss-tt}.png", DateTime.Now);
                SaveImage.Texture(tex, fileName, delegate (bool success) 
                {
                    if (success)
                    {
                        Information.Create("Sukces", "Zapisano obraz w galerii", null, Information.InfoType.Info);
                    }
                    else
                    {
                        Information.Create("Błąd", "Nie udało się zapisać", null, Information.InfoType.Info);
                    }
                    return;
                });
                return;
            }, false, 0);
        }
        else
        {
            Information.Create("Uwaga", "Brak zawartości do przechwycenia", null, Information.InfoType.Info);
        }
        // Only elements that were visible before the capture are shown again.
        if (wasBackActive)
        {
            container.backBtnAsElement.SetActive(true);
        }
        if (wasAdditinalActive)
        {
            additionalMenu.SetActive(true);
        }
    }

    /// <summary>
    /// Splits the typed text on single spaces, scores each word against all pictograms and adds the
    /// best pictogram of each non-empty group to the sentence bar; on equal scores the first found
    /// wins because OrderByDescending keeps the original order of ties.
    /// </summary>
    public void SentenceMaker()
    {
        PopUpText.Create("Przekształć tekst na piktogramy", "Wyrażenie...", null, delegate (string text)
        {
            List<List<PictogramCompareResult>> results = SentenceMakerModuleInitialize(text.Split(' '));
            foreach (List<PictogramCompareResult> group in results)
            {
                if (group.Count > 0)
                {
                    sentenceBar.AddToBar(Data.pictograms[group.OrderByDescending(o => o.compareLevel).ToList()[0].ID]);
                }
            }
        }, string.Empty, 0, 100, InputField.ContentType.Standard);
    }
    /// <summary>
    /// Returns one group per word longer than ignoreWordsShorterThan, so groups do not line up with
    /// word positions when short words are skipped.
    /// </summary>
    public List<List<PictogramCompareResult>> SentenceMakerModuleInitialize(string[] array)
    {
        List<List<PictogramCompareResult>> results = new List<List<PictogramCompareResult>>();
        container.content.GetComponent<GridLayoutGroup>().SetCellSize(5, 1);
        foreach (string str in array)
        {
            List<PictogramCompareResult> group = new List<PictogramCompareResult>();
            if (str.Length > ignoreWordsShorterThan)
            {
                foreach (Pictogram pic in Data.pictograms.Values)
                {
                    bool str1to1 = false;
                    bool syn1to1 = false;
                    bool c_str1to1 = false;
                    float synonimsLevel = 0;
                    float conjugationLevel = 0;
                    // Synonym and conjugation scores count only when they reach compareBorder, and
                    // each loop stops early at 100 because no score can beat an exact match.
                    if (compareWithSynonims)
                    {
                        foreach (string synonim in pic.GetSynonyms())
                        {
                            float temp = StringCompare(str.ToLower(), synonim.ToLower());
                            if (temp >= compareBorder)
                            {
                                syn1to1 = true;
                                if (synonimsLevel < temp) synonimsLevel = temp;
                                if (synonimsLevel == 100)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    if (compareWithConjugations)
                    {
                        foreach (string conjForm in pic.GetConjugations().Values)
                        {
                            float temp = StringCompare(str.ToLower(), conjForm.ToLower());
                            if (temp >= compareBorder)
                            {
                                c_str1to1 = true;
                                if (conjugationLevel < temp) conjugationLevel = temp;
                                if (conjugationLevel == 100)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // A pictogram joins the group if any score reaches the border; its level is
                    // the highest of the three, and the name score counts even below the border,
                    // so a name score of 40 with a synonym score of 80 gives 80.
                    float str1to1value = StringCompare(str.ToLower(), pic.GetName().ToLower());
                    if (str1to1value >= compareBorder || str1to1 || syn1to1 || c_str1to1)
                    {
                        group.Add(new PictogramCompareResult(pic.id, Mathf.Max(str1to1value, synonimsLevel, conjugationLevel)));
                    }
                }
                results.Add(group);
            }
        }
        return results;
    }
    
    /// <summary>
    /// Scores 0–100 by comparing characters at the same positions only and dividing by the longer
    /// length; equal strings give 100 and otherwise an empty one gives 0. "kot" against "koty" has
    /// 3 matching positions out of 4, so 75; "akot" against "kot" matches at no position and scores
    /// 0.
    /// </summary>
    public static float StringCompare(string a, string b)
    {
        if (a == b)
        { 
            return 100;
        }
        if (a.Length == 0 || b.Length == 0)
        {
            return 0;
        }
        
        // max is a float, so similar / max is floating-point division and not integer division.
        float max = (a.Length <= b.Length) ? b.Length : a.Length;
        var min = (a.Length >= b.Length) ? b.Length : a.Length;
        int similar = 0;
        for (int i = 0; i < min; i++)
        {
            if (a[i] == b[i])
            {
                similar += 1;
            }
        }
        return (similar / max) * 100f;
    }
}

/// <summary>
/// Pairs a pictogram ID with its StringCompare score (0–100) so matches can be ranked.
/// </summary>
public class PictogramCompareResult{
    public int ID;
    public double compareLevel;
    public PictogramCompareResult(int ID, double compareLevel)
    {
        this.ID = ID;
        this.compareLevel = compareLevel;
    }
}
