/*
 * Hides the main menu, then sizes the image to its parent's width using an aspect of source height
 * multiplied by number.
 */
using UnityEngine;
using UnityEngine.UI;
using PELVIREX;

public class View_Presentation : View
{
    public Image img;
    public int number;

    public override void Enable()
    {
        View_Menu.Instance.Disable();
        img.GetComponent<RectTransform>().sizeDelta = UICalc.MatchAspectUpTo(img.sprite.texture.width, img.sprite.texture.height * number, img.transform.parent.GetComponent<RectTransform>().rect.width, 100000f);

        base.Enable();
    }

    public override void Disable()
    {
        base.Disable();
    }
}
