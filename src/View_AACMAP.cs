/*
 * A view that disables the main menu view before it enables itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class View_AACMAP : View
{
    public Image[] img;
    public RectTransform container;

    public override void Enable()
    {
        View_Menu.Instance.Disable();
        base.Enable();
    }

    public override void Disable()
    {
        base.Disable();
    }
}
