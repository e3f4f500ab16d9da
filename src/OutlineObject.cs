/*
 * Draws a selection frame over the UI element it is attached to. On Start it creates a child Image
 * from the selector's shared outline sprite, sliced with the centre left unfilled, and adds an
 * Outline effect whose colour and thickness come from the "switch_color" and "switch_width"
 * settings. Clear removes the frame and then this component, which lets the scanner move the
 * highlight from button to button.
 */
using UnityEngine;
using UnityEngine.UI;
using PELVIREX;
using System;
using Random = UnityEngine.Random;


public class OutlineObject : MonoBehaviour, IClear
{
    GameObject img;
    Outline outline;
    void Start()
    {
        img = new GameObject();
        img.transform.SetParent(transform);
        img.name = "outline_image";
        // Making the frame the last sibling draws it above the element's other children.
        img.transform.SetAsLastSibling();
        img.transform.localScale = Vector3.one * 1;
        Image image = img.AddComponent<Image>();
        image.sprite = TimeButtonsSelector.Instance.outlineSprite;
        image.fillCenter = false;
        image.type = Image.Type.Sliced;
        image.color = GetColorFromSettings();
        img.AddComponent<Outline>().effectColor = GetColorFromSettings();

        // Width variants 0, 1 and 2 give effect distances of 1, 2 and 3; any other value keeps the
        // Outline component's default distance.
        switch(Settings.GetVariantsObj("switch_width").current)
        {
            case 0: img.GetComponent<Outline>().effectDistance = Vector2.one*1;break;
            case 1: img.GetComponent<Outline>().effectDistance = Vector2.one*2;break;
            case 2: img.GetComponent<Outline>().effectDistance = Vector2.one*3;break;
        }

        img.GetComponent<RectTransform>().ResetPositionsFit();
    }

    public void Clear()
    {
        if (img != null)
            Destroy(img);

        if (outline != null)
            Destroy(outline);

        Destroy(this);
    }

    public Color GetColorFromSettings()
    {
        // Variants 0, 1 and 2 map to red, green and white, and any other value falls back to red.
        switch(Settings.GetVariantsObj("switch_color").current)
        {
            case 0: return Color.red;
            case 1: return Color.green;
            case 2: return Color.white;
            default: return Color.red;
        }
    }


}
