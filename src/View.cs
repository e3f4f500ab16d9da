/*
 * Base behaviour for a screen panel that is shown and hidden by switching its GameObject on and
 * off. Enable clears the time-button selector, activates the object, passes itself to the left
 * menu's Enable when a View_LeftMenu exists, and tints the left menu's edit icon from inEditMode.
 * ChangeView swaps between a layout with a top strip and a fullscreen layout, then runs Disable
 * and Enable again. GetSelectables gathers buttons only while the virtual mouse switch check is
 * true.
 */
using System.Collections.Generic;
using PELVIREX;
using UnityEngine;
using PELVIREX.UI.Dialogs;
using UnityEngine.UI;
public class View : MonoBehaviourPELVIREX
{
    public Sprite viewIcon;
    public string viewTitle;
    public GameObject viewMenu;
    public RectTransform top;
    public RectTransform content;
    public bool editable=false;
    public bool fullscreenMode=false;
    [HideInInspector]
    public bool inEditMode = false;
    public TutorialList tutorialList;
    public string tutorialLink = "";


    public virtual void Enable()
    {
        TimeButtonsSelector.Instance.Clear();
        this.gameObject.SetActive(true);
        // FindObjectsOfTypeAll also returns inactive objects, so this only confirms that some
        // View_LeftMenu exists before View_LeftMenu.Instance is used.
        if (Resources.FindObjectsOfTypeAll(typeof(View_LeftMenu)).Length > 0)
        {
            View_LeftMenu.Instance.Enable(this);
        }
            RefreshEditButton();
    }
    public virtual void Hide()
    {
        this.gameObject.SetActive(false);
    }

    public virtual List<GameObject> GetSelectables()
    {
        List<GameObject> selectableButtons = new List<GameObject>();
        // When the switch check is false, the list stays empty, and overrides that add the base
        // result get nothing from it.
        if (VirtualMouse.IfSwitch())
        {
            foreach (Button child in transform.GetComponentsInChildren<Button>())
            {
                // Only buttons that are active in the hierarchy and tagged "selectableButton"
                // qualify, searched across this object's whole subtree.
                if (child != null &&child.gameObject.activeInHierarchy && child.transform.tag == "selectableButton")
                {
                    selectableButtons.Add(child.gameObject);
                }
            }
        }
        return selectableButtons;
    }

    public virtual void Show()
    {
        this.gameObject.SetActive(true);
    }

    public virtual void Disable()
    {
        this.gameObject.SetActive(false);
        SpeakerController.Silencio();
    }

    /// <summary>
    /// The icon shows selectedButton while inEditMode is true and outstanding otherwise.
    /// </summary>
    public void RefreshEditButton()
    {
        View_LeftMenu.Instance.editIcon.GetComponent<Image>().color = inEditMode
                ? ColorsController.Instance.selectedButton
                : ColorsController.Instance.outstanding;

    }

    /// <summary>
    /// This only reads inEditMode, so the flag must already hold the new state for the icon and the
    /// toast to match it.
    /// </summary>
    public virtual void EditMode()
    {
        RefreshEditButton();

        if (inEditMode)
        {
            Toast.Create("Włączono tryb edycji");
        }
        else
        {
            Toast.Create("Wyłączono tryb edycji");
        }
    }

    public void ChangeView()
    {
        if (top != null &&
            content != null)
        {
            // The exact comparison works because the docked branch writes 0.9f itself. A top at
            // 0.9 goes fullscreen, and a top collapsed to 0 docks again.
            if (top.anchorMin.y == 0.9f)
            {
                top.gameObject.SetActive(false);
                // Top shrinks to zero-size anchors at the bottom-left corner, and content
                // stretches over the whole parent.
                top.anchorMin = new Vector2(0, 0);
                top.anchorMax = new Vector2(0, 0);
                content.anchorMin = new Vector2(0.0f, 0.0f);
                content.anchorMax = new Vector2(1.0f, 1.0f);
                fullscreenMode = true;
                Toast.Create("Włączono tryb pełnoekranowy");
            }
            else
            {
                fullscreenMode = false;
                top.gameObject.SetActive(true);
                // Top takes the upper tenth (y 0.9 to 1), and content the lower 90%.
                top.anchorMin = new Vector2(0, 0.9f);
                top.anchorMax = Vector2.one;
                content.anchorMin = new Vector2(0.0f, 0.0f);
                content.anchorMax = new Vector2(1.0f, 0.9f);
                Toast.Create("Wyłączono tryb pełnoekranowy");
            }
            // These calls are virtual, so overrides run too, and the speaker is silenced along the
            // way.
            Disable();
            Enable();
        }
        RefreshEditButton();

    }
}
