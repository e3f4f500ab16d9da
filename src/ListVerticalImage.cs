using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A list popup row like ListVerticalTextElement with the avatar pictogram's image beside the
/// title; the delete and click actions receive this row.
/// </summary>
public class ListVerticalImage : MonoBehaviour, PELVIREX.IClear, IListControllerChanger, ISearchable
{
    public Text title;
    public Image avatar;
    public GameObject deleteButton;

    public PELVIREX.UI.ListController listController;
    public object data;
    public PELVIREX.ObjectMethod deleteCallback;
    public PELVIREX.ObjectMethod onClick;

    ulong? imageID;

    /// <summary>
    /// pictogramID null (or unknown) leaves the avatar empty.
    /// </summary>
    public void Initialize(string name, PELVIREX.ObjectMethod deleteCallback, int? pictogramID, PELVIREX.ObjectMethod onClick = null, object data = null)
    {
        title.text = name;
        if (deleteButton != null)
            deleteButton.SetActive(deleteCallback != null);
        this.deleteCallback = deleteCallback;
        this.onClick = onClick;
        this.data = data;

        if (pictogramID != null && Data.pictograms.ContainsKey((int)pictogramID))
            imageID = ImageUtility.AddImage(Data.pictograms[(int)pictogramID], avatar);
        else
            avatar.enabled = false;
    }

    public void OnClick()
    {
        if (onClick != null) onClick(this);
    }

    public void Delete()
    {
        if (deleteCallback != null) deleteCallback(this);
    }

    public void Clear()
    {
        if (imageID != null)
            ImageUtility.RemoveImage(imageID);
        imageID = null;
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
