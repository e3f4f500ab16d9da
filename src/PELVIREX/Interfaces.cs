using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX
{
    /// <summary>
    /// Anything that frees what it holds (images, requests, its own object) when it is removed.
    /// </summary>
    public interface IClear
    {
        void Clear();
    }

    /// <summary>
    /// A row content that is filled from its data object.
    /// </summary>
    public interface IInit
    {
        void Init(object data);
    }

    /// <summary>
    /// A data object shown in grids and hierarchies: an id, a name and the data objects under it.
    /// </summary>
    public interface IInitData
    {
        int GetID();
        string GetName();
        List<object> GetChildrenInits(bool onlyVisible);
    }

    /// <summary>
    /// A cell of a GridContainer. The defaults let a cell be filled outside a grid, as the PDF
    /// pages do.
    /// </summary>
    public interface IGridElement
    {
        void Init(object data, GridContainer container = null, ObjectMethod onClick = null);
        void Clear();
        int GetID();
    }

    public interface IScrollNested
    {
        void SetNestedContainer(ScrollRect scrollRect);
    }

    /// <summary>
    /// A settings row that keeps the edited value until the settings are accepted or cancelled.
    /// </summary>
    public interface ISetMenuElement
    {
        void Accept();
        void Cancel();
    }

    /// <summary>
    /// Marks the content of a HierarchyContainer row.
    /// </summary>
    public interface IHierarchyElement
    {
    }

    /// <summary>
    /// Tells whether the user is already inside the part that the password guards.
    /// </summary>
    public interface IGrantedEntry
    {
        bool IsGranted();
    }

    /// <summary>
    /// Marks a row of the messenger's lists.
    /// </summary>
    public interface IMessangerUnit
    {
    }

    public interface JSerializable
    {
        JSONObject GetJson();
    }
}

/// <summary>
/// A pictogram or a reference to one, as the lists of the book and the pickers hold them.
/// </summary>
public interface IPictogramElement
{
    int GetID();
    string GetName();
    int GetPictogramID();
    int GetReferenceID();
    bool IsPictogram();
}

/// <summary>
/// An element that can be dragged onto others of the same shift id (ElementReplacement).
/// </summary>
public interface IMovable
{
    int GetShiftID();
    bool IsInteractable();
    void OnStart();
    void OnEnd();
    void OnHover(GameObject target);
    void OnHoverStart(GameObject target);
    void OnHoverEnd(GameObject target);
    void OnDrop(GameObject target);
}

/// <summary>
/// A game started from the games menu; it calls EndCallback with its result when it ends.
/// </summary>
public interface IEntertiment
{
    void StartGame(int value, PELVIREX.ParamsMethod EndCallback);
}

public interface ISlashable
{
    void Slash(Vector3 position);
}

/// <summary>
/// A list item that is shown or hidden as it scrolls into or out of view.
/// </summary>
public interface IDynamicList
{
    void Visible();
    void Invisible();
}

public interface IListControllerChanger
{
    void SetList(PELVIREX.UI.ListController list);
}

public interface ISearchable
{
    string GetTitle();
}
