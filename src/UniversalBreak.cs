/*
 * A clickable list entry with a title and an optional icon. Init sets the text, shows the given
 * sprite or hides the image when there is none, and stores the callback; the second overload also
 * stores an arbitrary data object. OnClick runs the callback if one is set, and Clear destroys the
 * entry.
 */
using System;
using UnityEngine;

using Random = UnityEngine.Random;
using UnityEngine.UI;
using PELVIREX;

public class UniversalBreak : MonoBehaviour, IClear
{  
    public Image img;
    public Text txt;

    public object data;

    VoidMethod onClick;

    public void Init(string title,  VoidMethod clickMethod = null, Sprite s = null)
    {
        txt.text = title;

        // An entry with no Image assigned skips the icon step entirely.
        if (img != null)
        {
            if (s != null)
                img.sprite = s;
            else
                img.gameObject.SetActive(false);
        }

        onClick = clickMethod;
    }

    public void Init(string title, VoidMethod clickMethod, object data, Sprite s = null)
    {
        txt.text = title;
        onClick = clickMethod;
        this.data = data;

        if (img != null)
        {
            if (s != null)
                img.sprite = s;
            else
                img.gameObject.SetActive(false);
        }
    }

    public void OnClick()
    {
        if (onClick != null)
            onClick();
    }

    public virtual void Clear()
    {
        Destroy(gameObject);
    }
}
