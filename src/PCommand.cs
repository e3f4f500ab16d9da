using PELVIREX;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Grid element of a communication board: shows a CommandPictogram's command text (the
/// pictogram's name when it has none). In edit mode its check place selects it through
/// View_Communicate.OnCheckmarkClick, and dropping it on another board element swaps the two
/// commands (View_Communicate.ReplaceElements). respectEditMode off keeps edit marks away, for
/// previews.
/// </summary>
public class PCommand : GridElement, IGridElement, IMovable
{
    public bool respectEditMode = true;
    public int shiftID = 5;

    public void Init(object ob, GridContainer container, ObjectMethod onClick)
    {
        Initialize(ob, container, onClick);

        CommandPictogram cp = ob as CommandPictogram;
        if (text != null && cp != null && !string.IsNullOrEmpty(cp.command))
            text.text = cp.command;

        if (respectEditMode)
        {
            SelectMode(View_Communicate.Instance.inEditMode);
            if (View_Communicate.Instance.inEditMode && View_Communicate.Instance.selected.Contains(cp))
                Mark();
            if (checkPlace != null && checkPlace.GetComponent<Button>() == null)
                checkPlace.gameObject.AddComponent<Button>().onClick.AddListener(() => View_Communicate.Instance.OnCheckmarkClick(this));
            // Dragging onto another element swaps them (see OnDrop); the prefab needs a LayoutElement.
            if (GetComponent<ElementReplacement>() == null)
                gameObject.AddComponent<ElementReplacement>().Initialize(container != null ? container.gameObject : null, gameObject, shiftID);
        }
        else
            SelectMode(false);
    }

    public int GetShiftID()
    {
        return shiftID;
    }

    /// <summary>
    /// Elements are moved only in edit mode.
    /// </summary>
    public bool IsInteractable()
    {
        return respectEditMode && View_Communicate.Instance.inEditMode;
    }

    public void OnDrop(GameObject dragged)
    {
        PCommand other = dragged.GetComponent<PCommand>();
        if (other != null && other != this)
            View_Communicate.Instance.ReplaceElements(other, this);
    }

    public void OnHover(GameObject dragged)
    {
    }

    public void OnHoverStart(GameObject dragged)
    {
        transform.localScale = Vector3.one * 0.9f;
    }

    public void OnHoverEnd(GameObject dragged)
    {
        transform.localScale = Vector3.one;
    }

    public void OnStart()
    {
    }

    public void OnEnd()
    {
        transform.localScale = Vector3.one;
    }
}
