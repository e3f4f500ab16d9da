/*
 * A grid cell for a pictogram or a reference in the book view, working through the View_Book
 * singleton. A press held for pressTime seconds without dragging adds the pictogram to the
 * selection and enters edit mode. Init restores the cell's selection state, adds its check-mark
 * button and shows a shadow when the item has children. In catalogs mode, the drag callbacks
 * shrink this cell and fade non-custom cells, and hovering scales this cell up and the target
 * down. Dropping a custom target onto this cell reparents it under this cell's pictogram after a
 * yes/no dialog, and OnEnd restores every cell and refreshes the container.
 */
using PELVIREX;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BookElement : GridElement, IGridElement, IMovable, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler
{
    public int shiftID = 8;
    public Image corner;
    public CanvasGroup cGroup;
    public bool isPressed = false;
    public bool dragActive = false;

    PointerEventData currentPed;
    bool pressing = false;
    float pressTimer;
    float pressTime = 0.5f;

    void Update()
    {
        // The timer only runs while the pointer is down; OnBeginDrag and OnPointerUp clear
        // pressing, so a drag or a release before 0.5 s cancels the long press.
        if (pressing)
        {
            pressTimer += Time.deltaTime;
            if (pressTimer >= pressTime)
            {
                // The selection and the edit-mode switch run inside the delegate given to
                // AuthorizedEntry.Knock, so that call decides whether they happen.
                PELVIREX.AuthorizedEntry.Knock(delegate {
                    View_Book.Instance.selectedUnits.Add(pictogram);
                    View_Book.Instance.EditMode();
                });
                // Clearing pressing here makes the long press fire once per press, even if the
                // pointer stays down.
                pressing = false;
                pressTimer = 0;
            }
        }
    }

    public void OnBeginDrag(PointerEventData ped)
    {
        pressing = false;
        pressTimer = 0;
    }

    public void OnPointerDown(PointerEventData ped)
    {
        pressing = true;
        pressTimer = 0;
    }

    public void OnPointerUp(PointerEventData ped)
    {
        pressing = false;
        pressTimer = 0;
    }

    public void Init(object ob, GridContainer container, PELVIREX.ObjectMethod onClick)
    {
        Initialize(ob, container, onClick);
        SelectMode(View_Book.Instance.inEditMode);
        // A cell rebuilt while edit mode is on gets its mark back if its element is already in
        // View_Book's selection.
        if (View_Book.Instance.inEditMode && View_Book.Instance.selectedUnits.Contains(pictogramElement))
        {
            Mark();
        }

        // A new Button is added to checkPlace on each Init call, and its listener reports this
        // cell to View_Book.OnCheckMarkClick.
        checkPlace.gameObject.AddComponent<Button>().onClick.AddListener(delegate {
            View_Book.Instance.OnCheckMarkClick(this);
        });

        // The child count comes from Data.pictograms for a pictogram and from the current view's
        // references for a reference; a count above zero enables the Shadow, if the cell has one.
        if ((pictogramElement.IsPictogram() && Data.pictograms[pictogramElement.GetPictogramID()].Children.Count > 0)
            || (!pictogramElement.IsPictogram() && Data.GetCurrentView().references[pictogramElement.GetReferenceID()].Children.Count > 0))
        {
            {
                Shadow shadow = GetComponent<Shadow>();
                if (shadow != null)
                {
                    shadow.enabled = true;
                }
            }
        }
    }


    public void Delete()
    {
        // DeleteCallback is passed to the dialog; it removes the pictogram and refreshes the grid
        // so the cell disappears.
        PELVIREX.UI.Dialogs.PopUpYesNo.Create("Usunąć piktogram permanentnie?", null, DeleteCallback);
    }

    public void DeleteCallback() {
        pictogram.RemovePictogram();
        View_Book.Instance.container.Refresh();
    }

    public void OnHoverStart(GameObject target)
    {
        // The effect applies only in catalogs mode and only to custom targets; OnHoverEnd puts
        // both scales back to 1.
        if (View_Book.Instance.catalogsMode && target.GetComponent<BookElement>().pictogram.IsCustom())
        {
            gameObject.transform.localScale = Vector3.one * 1.2f;
            target.transform.localScale = Vector3.one * 0.8f;
        }
    }

    public void OnHover(GameObject target)
    {

    }

    public void OnHoverEnd(GameObject target)
    {
        if (View_Book.Instance.catalogsMode && target.GetComponent<BookElement>().pictogram.IsCustom())
        {
            gameObject.transform.localScale = Vector3.one;
            target.transform.localScale = Vector3.one * 1;
        }
    }

    public void OnDrop(GameObject target)
    {
        // Outside catalogs mode a drop does nothing here.
        if (View_Book.Instance.catalogsMode)
        {
            if (target.GetComponent<GridElement>().pictogram.IsCustom())
            {

                PELVIREX.UI.Dialogs.PopUpYesNo.Create("Przenieść element w hierarchii?", null,
                    delegate 
                    {
                        // The target is detached from the catalog the container currently shows
                        // and attached under this cell's pictogram, then the grid is refreshed to
                        // show the new hierarchy.
                        target.GetComponent<GridElement>().pictogram.RemoveParent(View_Book.Instance.container.GetCurrentID());
                        target.GetComponent<GridElement>().pictogram.AddParent(gameObject.GetComponent<GridElement>().pictogram.GetPictogramID());
                        View_Book.Instance.container.Refresh();
                    });
            }
            else
            {
                PELVIREX.UI.Dialogs.Information.Create("Uwaga", "Nie można przenosić piktogramów podstawowych.", null);
            }
        }
    }

    public void OnStart()
    {
        View_Book.Instance.container.ProtectElement(this);
        View_Book.Instance.dropArea.SetActive(true);
        if (View_Book.Instance.catalogsMode)
        {
            gameObject.transform.localScale = Vector3.one * 0.8f;
            foreach(var item in container.Elements)
            {
                BookElement element = item.GetComponent<BookElement>();
                // Cells that are not custom are faded to 0.1 alpha, matching OnDrop, which refuses
                // to move them; this cell is set back to full alpha after the loop in case the
                // loop faded it.
                if (element != null && !element.pictogram.IsCustom())
                {
                    element.cGroup.alpha = 0.1f;
                }
            }
            cGroup.interactable = true;
            cGroup.alpha = 1f;
        }
    }

    public void OnEnd()
    {
        View_Book.Instance.dropArea.SetActive(false);
        if (View_Book.Instance.catalogsMode)
        {
            gameObject.transform.localScale = Vector3.one;
            foreach (var item in container.Elements)
            {
                BookElement element = item.GetComponent<BookElement>();
                // Every cell is reset to interactable and full alpha, not only the faded ones.
                if (element != null)
                {
                    element.cGroup.interactable = true;
                    element.cGroup.alpha = 1f;
                }
            }
        }
        // The container is refreshed after every drag end, whatever the mode.
        View_Book.Instance.container.Refresh();
    }

    public bool IsInteractable()
    {
        return true;
    }

    public int GetShiftID()
    {
        return shiftID;
    }
}
