/*
 * Grid element that opens View_OneElement for its pictogram when it is held down for more than
 * half a second. Pressing enables the component so Update counts time, and releasing disables it.
 */
using PELVIREX;
using UnityEngine;
using UnityEngine.UI;

public class ContainerElement : GridElement, IGridElement
{
    public float timer;

    public void Init(object ob, GridContainer container, ObjectMethod onClick)
    {
        // Disabled so Update does not run until a press.
        enabled = false;
        Initialize(ob, container, onClick);
    }

    void Update()
    {
        timer += Time.deltaTime;
        if (timer > 0.5f)
        {
            View_OneElement.Enable(pictogram);

            // Fires once per hold, then resets as on release.
            OnPointerUp();
        }
    }
    
    public void OnPointerUp()
    {
        enabled = false;
        timer = 0;
    }

    public void OnPointerDown()
    {
        timer = 0;
        enabled = true;
    }
}
