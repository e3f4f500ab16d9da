/*
 * A list row that shows a title and forwards clicks on its main area and on its delete, up, down
 * and edit buttons to callbacks supplied at initialization. Each callback receives the row itself.
 * A list controller hands itself in through SetList, and OnClick can clear that controller
 * afterwards when the row was built with closeAfterClick.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListVerticalTextElement : MonoBehaviour, PELVIREX.IClear, IListControllerChanger, ISearchable
{
    //UI
    public Text title;
    public GameObject deleteButton;
    public GameObject moveUpButton;
    public GameObject moveDownButton;
    public GameObject editButton;

    //Other
    public PELVIREX.UI.ListController listController;
    public object data;
    public PELVIREX.ObjectMethod deleteCallback;
    public PELVIREX.ObjectMethod onClick;
    public PELVIREX.ObjectMethod upDelegate, downDelegate, editDelegate;
    public delegate void Delegate(object o);

    //Internal
    private bool closeAfterClick;
    /// <summary>
    /// Delete is the one button hidden when its callback is null. Edit, up and down are only
    /// switched on when given, so otherwise their visibility comes from the prefab.
    /// </summary>
    public void Initialize(string name, PELVIREX.ObjectMethod deleteCallback, PELVIREX.ObjectMethod onClick = null, object data = null,
                           PELVIREX.ObjectMethod upDelegate = null, PELVIREX.ObjectMethod downDelegate = null, PELVIREX.ObjectMethod editDelegate = null,
                           bool closeAfterClick = false)
    {
        title.text = name;
        if (deleteCallback == null) deleteButton.SetActive(false);
        if (editDelegate != null) editButton.SetActive(true);
        if (upDelegate != null) moveUpButton.SetActive(true);
        if (downDelegate != null) moveDownButton.SetActive(true);

        this.upDelegate = upDelegate;
        this.downDelegate = downDelegate;
        this.editDelegate = editDelegate;
        this.data = data;
        this.deleteCallback = deleteCallback;
        this.onClick = onClick;
        this.closeAfterClick = closeAfterClick;
    }
    /// <summary>
    /// Short form for rows that only react to clicks. It hides the delete button and nulls every
    /// other callback and the data, but leaves the edit, up and down buttons' visibility untouched.
    /// </summary>
    public void Initialize(string name, PELVIREX.ObjectMethod onClick = null,bool closeAfterClick = false)
    {
        title.text = name;
        deleteButton.SetActive(false);

        this.upDelegate = null;
        this.downDelegate = null;
        this.editDelegate = null;
        this.data = null;
        this.deleteCallback = null;
        this.onClick = onClick;
        this.closeAfterClick = closeAfterClick;
    }

    public void OnClick()
    {
        if (onClick != null) onClick(this);
        // Runs after onClick, so the callback still sees the row before the controller clears.
        // When closeAfterClick is true, listController must already have been set through SetList.
        if (closeAfterClick) listController.Clear();
    }
    public void Delete()
    {
        if (deleteCallback != null) deleteCallback(this);
    }
    public void Up()
    {
        if (upDelegate != null) upDelegate(this);
    }
    public void Down()
    {
        if (downDelegate != null) downDelegate(this);
    }
    public void Edit()
    {
        if (editDelegate != null) editDelegate(this);
    }

    public void Clear()
    {
        Destroy(gameObject);
    }

    public void SetList(PELVIREX.UI.ListController listController)
    {
        this.listController = listController;
    }

    public string GetTitle()
    {
        return title.text;
    }
}
