/*
 * Tints registered images with one skin colour. AddToList applies skinColor and the turnOnOutline
 * setting to an image and keeps it in a static list. ChangeColor recolours every listed image but
 * leaves skinColor unchanged, so later additions still get skinColor.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SkinController : MonoBehaviour
{
    public static List<Image> list = new List<Image>();
    public Color skinColor;
    public bool turnOnOutline = true;

    static SkinController instance;
    public static SkinController Instance
    {
        get
        {
            if(instance == null)
            {
                // Throws when no SkinController is loaded.
                instance = Resources.FindObjectsOfTypeAll(typeof(SkinController))[0] as SkinController;
            }

            return instance;
        }
    }

    public static void AddToList(Image img)
    {
        img.color = Instance.skinColor;
        Outline outline = img.GetComponent<Outline>();
        if (outline != null)
        {
            outline.enabled = Instance.turnOnOutline;
        }
        list.Add(img);
    }

    public static void ChangeColor(Color color)
    {
        list.ForEach(delegate(Image image)
        {
            image.color = color;
        });
    }
}
