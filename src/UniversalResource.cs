/*
 * A resource row that can be laid out as a list or a grid and loads its picture on demand. Visible
 * fetches the image from a server URL or a pictogram, fills title and size from the supplied
 * delegates, and shows the image at full scale. Invisible cancels the server request, frees any
 * downloaded texture, blanks the delegate-driven texts and halves the image scale. The
 * externalImage flag marks sprites created here, which Invisible and Clear destroy together with
 * their textures.
 */
using System;
using UnityEngine;

using Random = UnityEngine.Random;
using UnityEngine.UI;
using PELVIREX;
using UnityEngine.Networking;

public class UniversalResource : MonoBehaviour, IClear, IInit, IDynamicList
{  
    public Image img;
    public Image cloud;
    public Text txt;
    public Text sizeText;

    public UniversalResourceLayoutSet listLayout;
    public UniversalResourceLayoutSet gridLayout;

    VoidMethod onClick;

    public bool externalImage;
    /// <summary>
    /// A pictogram callback that arrives after the row was hidden checks this and discards its
    /// bytes.
    /// </summary>
    bool visible;
    StringResultMethod titleMethod;
    StringResultMethod sizeMethod;

    public string textureURL;
    public Pictogram pictogramTexture;
    WWW textureWWW;

    public void Init(object o)
    {

    }

    /// <summary>
    /// Title and size are read from the delegates on every Visible; a URL or pictogram must be set
    /// before this call or before a later Visible, because storing one starts no load.
    /// </summary>
    public void Init(StringResultMethod titleMethod, StringResultMethod sizeMethod, VoidMethod clickMethod, Sprite s = null)
    {
        DisplayAsList();
        this.titleMethod = titleMethod;
        this.sizeMethod = sizeMethod;
        onClick = clickMethod;
        Visible();
    }

    public void Init(string title, string size, VoidMethod clickMethod, Sprite s = null)
    {
        DisplayAsList();
        txt.text = title;
        // float.Parse throws on non-numeric size text; the number is then formatted by
        // GetMemoryFormat.
        sizeText.text = float.Parse(size).GetMemoryFormat();
        onClick = clickMethod;

        if (s != null)
        {
            img.sprite = s;
        }
        else
        {
            img.enabled = false;
        }
    }

    /// <summary>
    /// Only stores the URL; loading happens on the next Visible.
    /// </summary>
    public void LoadTextureUrl(string url)
    {
        textureURL = url;
    }

    public void LoadTexturePictogram(Pictogram p)
    {
        pictogramTexture = p;
    }

    public void OnClick()
    {
        if (onClick != null)
            onClick();
    }

    public void Clear()
    {
        Invisible();
        if (externalImage && img.sprite != null)
        {
            if (img.sprite.texture != null)
                Destroy(img.sprite.texture);

            Destroy(img.sprite);
        }
        Destroy(gameObject);
    }

    public void DisplayAsList()
    {
        // Moves each part under its list parent, and RefreshLayout then resets each part's rect
        // transform.
        img.transform.SetParent(listLayout.imgParent);
        txt.transform.SetParent(listLayout.txtParent);
        sizeText.transform.SetParent(listLayout.txtSizeParent);
        RefreshLayout();
    }

    public void RefreshLayout()
    {
        img.GetComponent<RectTransform>().ResetPositions();
        txt.GetComponent<RectTransform>().ResetPositions();
        sizeText.GetComponent<RectTransform>().ResetPositions();
    }
    
    /// <summary>
    /// Unlike DisplayAsList, this does not call RefreshLayout.
    /// </summary>
    public void DisplayAsGrid()
    {
        img.transform.SetParent(gridLayout.imgParent);
        txt.transform.SetParent(gridLayout.txtParent);
        sizeText.transform.SetParent(gridLayout.txtSizeParent);
    }

    public void Visible()
    {
        visible = true;

        // A URL takes priority over a pictogram and is appended to the configured server address.
        if (!string.IsNullOrEmpty(textureURL))
            textureWWW = ServerManager.GetTextureFromServer(UserConfig.serverURL + textureURL, (bool b, Texture2D t) =>
            {
                // A failed or empty download falls back to the shared logo sprite, which is not
                // marked external and so is never destroyed here.
                if (b)
                {
                    if (t != null)
                    {
                        externalImage = true;
                        img.sprite = t.ToSprite();
                    }
                    else
                    {
                        img.sprite = StaticElements.Instance.cyrorixLogo;
                    }
                }
                else
                {
                    img.sprite = StaticElements.Instance.cyrorixLogo;
                }
            });
        else if (pictogramTexture != null)
        {
            ImageUtility.GetTextureSeparated(pictogramTexture, delegate (byte[] bytes, object o)
            {
                // Unity's destroyed-object comparison makes this != null false for a destroyed
                // row, so a late callback after destruction or hiding does nothing.
                if (bytes != null && this != null && visible)
                {

                    // LoadImage replaces the 1x1 size with that of the decoded image data.
                    Texture2D texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                    texture.LoadImage(bytes);

                    externalImage = true;
                    img.sprite = texture.ToSprite();
                    img.enabled = true;
                }

            }, ImageUtility.ImageSize._50);
        }

        img.transform.localScale = Vector2.one;

        if (titleMethod != null)
            txt.text = titleMethod.Invoke();

        if (sizeMethod != null)
            sizeText.text = sizeMethod.Invoke();
    }

    public delegate string StringResultMethod();

    public void Invisible()
    {
        visible = false;

        // Disposing the request aborts a download still in progress.
        if (textureWWW != null)
            textureWWW.Dispose();

		if (externalImage && img.sprite != null)
		{
			if (img.sprite.texture != null)
				Destroy(img.sprite.texture);

			Destroy(img.sprite);
            img.sprite = null;
            externalImage = false;
		}

        img.transform.localScale = Vector2.one / 2;

        if (sizeMethod != null)
            sizeText.text = string.Empty;

        if (titleMethod != null)
            txt.text = string.Empty; 
    }
}

[Serializable]
public class UniversalResourceLayoutSet
{
    public Transform imgParent;
    public Transform txtParent;
    public Transform txtSizeParent;
}

/// <summary>
/// Plain data for one row's title, size, click method and sprite, matching the string overload of
/// Init.
/// </summary>
public class HierarchyUniversalResource
{
    public string title = string.Empty;
    public string size = string.Empty;
    public VoidMethod vm;
    public Sprite s;
}
