/*
 * Describes one tutorial chapter: title, text, layout, an optional UI rectangle to capture or a
 * sprite to show, and an optional submenu.
 */
using System;
using UnityEngine;

[Serializable]
public class TutorialStep
{
    public string title;
    [TextArea(5,10)]
    public string text;
    public LayoutType layout;

    public RectTransform toHighlight;
    public TutorialList subMenu;
    public Sprite additionallSprite;
    public Vector3 imageScale = Vector3.one;

    public enum LayoutType
    {
        NORMAL, LEFT
    }
}
