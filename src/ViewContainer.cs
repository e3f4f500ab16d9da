/*
 * Adds a GridContainer to a View so that the container's visible buttons join the selectable set
 * while the virtual mouse switch is on. Enable leaves edit mode and, unless the container scrolls,
 * registers listeners on the container's back and change events that restart TimeButtonsSelector
 * with fresh selectables. Disable clears the container before the object is deactivated.
 */
using PELVIREX;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ViewContainer : View
{
    public GridContainer container;
    public override void Enable()
    {
        base.Enable();
        inEditMode = false;
        this.gameObject.SetActive(true);
        if (VirtualMouse.IfSwitch() && !container.CheckIfScrollStyle())
        {
            // Both handlers rebuild the list when they fire, so the selector follows whichever
            // buttons the container currently shows.
            container.OnBackEvent.AddListener(delegate {
                TimeButtonsSelector.Instance.StartSelector(GetSelectables());
            });
            container.OnContainerChange.AddListener(delegate{
                TimeButtonsSelector.Instance.StartSelector(GetSelectables());
            });
        }
    }

    public override List<GameObject> GetSelectables()
    {

        List<GameObject> selectableButtons = new List<GameObject>();
        if (VirtualMouse.IfSwitch())
        {
            selectableButtons.AddRange(base.GetSelectables());
            // Container buttons are added only when the list is non-empty and the container does
            // not scroll. In scroll style, a toast appears and just the base's tagged buttons are
            // returned.
            if (container != null && container.GetVisibleButtons() != null && container.GetVisibleButtons().Count > 0)
            {
                if (!container.CheckIfScrollStyle())
                {
                    selectableButtons.AddRange(container.GetVisibleButtons());
                }
                else
                {
                    PELVIREX.UI.Dialogs.Toast.Create("Kontener w trybie przewijania - switch nieaktywny");
                }
                
            }
            else
            {
                // A null container, a null button list or an empty one all end up in this log.
                Extensions.Log("container null or empty",string.Empty);
            }
            
        }
        return selectableButtons;
    
    }


    public override void Disable()
    {
        base.Disable();
        // A missing container is skipped, so the view still deactivates.
        if (container != null)
        {
            container.Clear();
        }
        this.gameObject.SetActive(false);
    }
}
