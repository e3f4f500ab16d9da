using System.Collections;
using System.Collections.Generic;
using PELVIREX;
using UnityEngine;

/// <summary>
/// Renders a piece of UI into a texture. It sits on the render prefabs: a canvas (canvasTransform)
/// seen by its own camera (cam). The piece is put on that canvas (moved, or copied so the original
/// stays), prepared with the options, and rendered on the next frame; the callback gets the texture.
/// </summary>
public class RenderCanvas : MonoBehaviour
{
    /// <summary>
    /// Which side of the picture the given size is.
    /// </summary>
    public enum Dimension { Height, Width }

    /// <summary>
    /// Destroy: the target itself is rendered and goes away with the renderer. Duplicate: a copy
    /// is rendered and the target stays where it is.
    /// </summary>
    public enum Content { Destroy, Duplicate }

    public Camera cam;
    public Transform canvasTransform;

    /// <summary>
    /// Renders the target so that the picture's height (or width) is size pixels and the other
    /// side keeps the target's aspect ratio. With destroyAfter the renderer object is destroyed
    /// after the callback.
    /// </summary>
    public void Render(Dimension dimension, int size, Texture2DMethod callback, RectTransform target, bool destroyAfter = true, Content content = Content.Destroy, params RenderCanvasOption[] options)
    {
        RectTransform piece = Place(target, content, options);
        Rect r = piece.rect;
        int width = size, height = size;
        if (r.width > 0 && r.height > 0)
        {
            if (dimension == Dimension.Height)
                width = Mathf.Max(1, Mathf.RoundToInt(size * r.width / r.height));
            else
                height = Mathf.Max(1, Mathf.RoundToInt(size * r.height / r.width));
        }
        StartCoroutine(RenderLater(width, height, new Rect(0, 0, width, height), callback, destroyAfter));
    }

    /// <summary>
    /// Renders the target into a picture of exactly width x height pixels.
    /// </summary>
    public void Render(int width, int height, Texture2DMethod callback, RectTransform target, bool destroyAfter, Content content)
    {
        Place(target, content, null);
        StartCoroutine(RenderLater(width, height, new Rect(0, 0, width, height), callback, destroyAfter));
    }

    /// <summary>
    /// Renders what already is on this canvas and gives the area (in pixels of a picture whose
    /// height or width is size) as the texture.
    /// </summary>
    public void Render(Dimension dimension, int size, Texture2DMethod callback, Rect area, bool destroyAfter)
    {
        Rect canvasRect = CanvasRect();
        int width = size, height = size;
        if (canvasRect.width > 0 && canvasRect.height > 0)
        {
            if (dimension == Dimension.Height)
                width = Mathf.Max(1, Mathf.RoundToInt(size * canvasRect.width / canvasRect.height));
            else
                height = Mathf.Max(1, Mathf.RoundToInt(size * canvasRect.height / canvasRect.width));
        }
        StartCoroutine(RenderLater(width, height, area, callback, destroyAfter));
    }

    /// <summary>
    /// A new element with the source's place and size on this canvas, without its children or
    /// components.
    /// </summary>
    public RectTransform CopyRectTransformNoChildren(RectTransform source)
    {
        GameObject go = new GameObject(source.name, typeof(RectTransform));
        RectTransform copy = go.GetComponent<RectTransform>();
        copy.SetParent(Canvas(), false);
        copy.anchorMin = source.anchorMin;
        copy.anchorMax = source.anchorMax;
        copy.pivot = source.pivot;
        copy.sizeDelta = source.sizeDelta;
        copy.anchoredPosition = source.anchoredPosition;
        copy.localScale = source.localScale;
        copy.localRotation = source.localRotation;
        return copy;
    }

    /// <summary>
    /// A full copy of the source put under parent, moved by offset from the parent's origin.
    /// </summary>
    public RectTransform CopyRectTransform(RectTransform source, RectTransform parent, Vector3 offset)
    {
        GameObject go = Instantiate(source.gameObject, parent, false);
        RectTransform copy = go.GetComponent<RectTransform>();
        copy.localPosition = offset;
        return copy;
    }

    /// <summary>
    /// Applies the options to every element under root that has the option's name.
    /// </summary>
    public void RectTransformChildrenOptions(RectTransform root, params RenderCanvasOption[] options)
    {
        if (options == null)
            return;
        foreach (RenderCanvasOption option in options)
        {
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
            {
                if (t == root || t.name != option.childName)
                    continue;
                switch (option.option)
                {
                    case RenderCanvasOption.Option.enable:
                        t.gameObject.SetActive(true);
                        break;
                    case RenderCanvasOption.Option.disable:
                        t.gameObject.SetActive(false);
                        break;
                    case RenderCanvasOption.Option.destroyGameObject:
                        // Taken out of the hierarchy at once, so it is not rendered this frame.
                        t.SetParent(null, false);
                        Destroy(t.gameObject);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Puts the target (or its copy) on the canvas at its origin, applies the options and takes
    /// out the elements tagged RenderIgnore.
    /// </summary>
    private RectTransform Place(RectTransform target, Content content, RenderCanvasOption[] options)
    {
        RectTransform piece;
        if (content == Content.Duplicate)
        {
            piece = Instantiate(target.gameObject, Canvas(), false).GetComponent<RectTransform>();
        }
        else
        {
            piece = target;
            piece.SetParent(Canvas(), false);
        }
        piece.gameObject.SetActive(true);
        piece.localPosition = Vector3.zero;
        piece.localScale = Vector3.one;

        RectTransformChildrenOptions(piece, options);
        foreach (RendererTag tag in piece.GetComponentsInChildren<RendererTag>(true))
        {
            if (tag != null && tag.option == RendererTag.TagOption.RenderIgnore)
                tag.gameObject.SetActive(false);
        }
        return piece;
    }

    private IEnumerator RenderLater(int width, int height, Rect area, Texture2DMethod callback, bool destroyAfter)
    {
        // The layout of the placed piece is brought up to date before the picture is taken.
        yield return new WaitForEndOfFrame();

        RenderTexture renderTexture = new RenderTexture(width, height, 24);
        RenderTexture previous = RenderTexture.active;
        cam.targetTexture = renderTexture;
        cam.Render();
        RenderTexture.active = renderTexture;

        int w = Mathf.Max(1, Mathf.RoundToInt(area.width));
        int h = Mathf.Max(1, Mathf.RoundToInt(area.height));
        Texture2D texture = new Texture2D(w, h, TextureFormat.RGBA32, false);
        texture.ReadPixels(area, 0, 0);
        texture.Apply();

        RenderTexture.active = previous;
        cam.targetTexture = null;
        Destroy(renderTexture);

        if (callback != null)
            callback(texture);
        if (destroyAfter)
            Destroy(gameObject);
    }

    private Transform Canvas()
    {
        return canvasTransform != null ? canvasTransform : transform;
    }

    private Rect CanvasRect()
    {
        RectTransform rt = Canvas() as RectTransform;
        return rt != null ? rt.rect : new Rect(0, 0, Screen.width, Screen.height);
    }
}
