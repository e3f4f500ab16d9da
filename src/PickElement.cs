/*
 * Initializes a grid element with respectHierarchy turned off, set before calling Initialize.
 */
using PELVIREX;
using UnityEngine;

public class PickElement : GridElement, IGridElement
{
    public void Init(object ob, GridContainer container, ObjectMethod onClick)
    {
        respectHierarchy = false;
        Initialize(ob, container, onClick);
    }
}
