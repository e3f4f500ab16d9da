/*
 * Runs a grid picker that either lists a fixed set of objects or browses the pictogram tree or the
 * current view's reference tree, and reports the result through one callback. In element-choice
 * mode a click returns the item and closes the view. Otherwise clicks move into items, and the
 * accept button returns the ID being shown. Decline passes null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PELVIREX;
using PELVIREX.UI.Dialogs;

public class View_PlacePicker : ViewContainer {

    private static View_PlacePicker instance;
    public Text title;
    private ObjectMethod callback;
    private bool elementChoice;
    public Button acceptButton;

    /// <summary>
    /// Found lazily with FindObjectsOfTypeAll, which includes inactive objects.
    /// </summary>
    public static View_PlacePicker Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Resources.FindObjectsOfTypeAll(typeof(View_PlacePicker))[0] as View_PlacePicker;
            }

            return instance;
        }
    }

    /// <summary>
    /// The clicked grid object is passed to the callback unchanged and the view closes. The accept
    /// button is hidden because elementChoice is forced true.
    /// </summary>
    public void EnableWithCustom(List<object> objects,GameObject prefab, string title, ObjectMethod callback)
    {
        gameObject.SetActive(true);

        title = TextTranslationModule.GetWord(title);
        this.title.text = title;
        this.callback = callback;
        elementChoice = true;
        acceptButton.gameObject.SetActive(!elementChoice);
        container.Init("pickGrid", (o) =>
        {
            return objects;
        }, 0, onClick: (o) =>
        {
            callback(o);
            Disable();
        }, paginStyle: GridContainer.PaginationStyle.scrollWithBar, spacing: new Vector2(15f, 15f), rootID: 0, collsNumber: 4, rowsNumber: 5, elementPrefab : prefab, forceInit: true);
    }

    public void Enable(string title, ObjectMethod callback, bool pictogramsType = true, int startID = 0, bool elementChoice = false)
    {
        gameObject.SetActive(true);

        title = TextTranslationModule.GetWord(title);
        this.title.text = title;
        this.callback = callback;
        this.elementChoice = elementChoice;
        acceptButton.gameObject.SetActive(!elementChoice);
        container.Init("pickGrid", (o) =>
        {
            List<object> result = new List<object>();
            if (pictogramsType)
            {
                // Child IDs are copied to a new list and mapped to elements, so the grid gets a
                // snapshot of o's children.
                List<IPictogramElement> children = new List<int>(Data.pictograms[o].Children).ConvertAll((childID) => { return (IPictogramElement)Data.pictograms[childID]; });
                foreach (IPictogramElement p in children)
                {
                    result.Add(p);
                }
            }
            else
            {
                List<IPictogramElement> children = new List<int>(Data.GetCurrentView().references[o].Children).ConvertAll((childID) => { return (IPictogramElement)Data.GetCurrentView().references[childID]; });
                foreach (IPictogramElement p in children)
                {
                    result.Add(p);
                }
            }
            return result;
        }, startID, onClick: OnElementClick, paginStyle: GridContainer.PaginationStyle.scrollWithBar, spacing: new Vector2(15f, 15f), rootID: 0, collsNumber: 4, rowsNumber: 5, forceInit: true);
    }

    private void OnElementClick(object o)
    {
        GridElement g = o as GridElement;

        if (elementChoice)
        {
            callback(g.pictogramElement.GetID());
            Disable();
        }
        else
        {
            container.Change(g.pictogramElement.GetID(), true);
        }
    }

    /// <summary>
    /// Returns the ID the grid currently shows, meaning the node navigated to.
    /// </summary>
    public void Complete()
    {
       callback(container.GetCurrentID());
       Disable();
    }

    public void Decline()
    {
        callback(null);
        Disable();
    }

    public override void Disable()
    {
        base.Disable();
    }
}
