/*
 * Shows help chapters for the current view in a popup. Enable(list) removes earlier chapters,
 * builds a chapter button for each step, each followed by slightly shorter buttons for the steps
 * of its submenu, and then opens the first one. EnableChapter marks the chosen chapter, picks the
 * centred or left layout, fills its texts, and shows either a new render of the step's highlighted
 * rectangle or its fixed sprite. The imageCreated flag records whether the shown sprite was
 * generated here, so ClearFields destroys only generated sprites and textures and merely detaches
 * shared ones.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using PELVIREX;
using System;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using PELVIREX.UI;
using UnityEngine.EventSystems;
using UnityEngine.Networking;

public class Tutorial_PopUp : SubView
{
    public Text title;
    public LayoutSet leftImage;
    public LayoutSet centerImage;
    public Transform chaptersContainer;
    public GameObject chapterPrefab;

    public List<TutorialStep> currentTutorial;
    LayoutSet currentLayout;
    bool imageCreated;
    static Tutorial_PopUp instance;
    /// <summary>
    /// Found lazily among all loaded objects, inactive ones included; indexing [0] throws when none
    /// exists.
    /// </summary>
    public static Tutorial_PopUp Instance
    {
        get
        {
            if (instance == null)
                instance = Resources.FindObjectsOfTypeAll(typeof(Tutorial_PopUp))[0] as Tutorial_PopUp;

            return instance;
        }
    }

    public float elementsHeight = 50;
    List<GameObject> chapters = new List<GameObject>();
    public void EnableChapter(TutorialChapter tc)
    {
        // Clearing relies on the previous chapter's flag, so it must run before imageCreated is
        // reset.
        ClearFields();
        imageCreated = false;

        foreach (GameObject g in chapters)
        {
            TutorialChapter c = g.GetComponent<TutorialChapter>();

            if (c.submenu)
                c.Mark(ColorsController.Instance.unselectedButton);
            else
                c.Mark(ColorsController.Instance.unselectedButton);
        }

        tc.Mark(ColorsController.Instance.selectedButton);

        if (tc.ts.layout == TutorialStep.LayoutType.NORMAL)
            currentLayout = centerImage;
        else
            currentLayout = leftImage;

        currentLayout.Enable();
        currentLayout.title.text = tc.ts.title;
        currentLayout.text.text = tc.ts.text;

        // A highlight target takes priority over a fixed sprite; with neither, no new image is
        // set.
        if (tc.ts.toHighlight != null)
        {
            currentLayout.img.enabled = true;
            currentLayout.img.transform.localScale = tc.ts.imageScale;
            // The render arrives later through TakeScreenshotCallback, and setting imageCreated
            // now lets the callback accept it.
            TakseScreenshot(tc.ts.toHighlight);
            imageCreated = true;
        }
        else if(tc.ts.additionallSprite != null)
        {
            currentLayout.img.enabled = true;
            currentLayout.img.transform.localScale = tc.ts.imageScale;
            currentLayout.img.sprite = tc.ts.additionallSprite;
            imageCreated = false;
        }
    }

    public void Enable(List<TutorialStep> currentTutorial)
    {
        ClearFields();
        chapters.CompleteClear();
        Enable();
        this.currentTutorial = currentTutorial;
        title.text = string.Format("Pomoc dla: <i>{0}</i>", View_LeftMenu.Instance.GetCurrentView().viewTitle);

        foreach (TutorialStep ts in currentTutorial)
        {
            GameObject go = Instantiate(chapterPrefab, chaptersContainer);
            go.SetActive(true);
            go.GetComponent<TutorialChapter>().Initialize(ts);
            // Top-level chapters are elementsHeight tall and submenu entries 10 units shorter, so
            // 50 and 40 by default.
            go.GetComponent<RectTransform>().sizeDelta = new Vector2(0, elementsHeight);
            chapters.Add(go);

            if (ts.subMenu != null)
            {
                foreach(TutorialStep t in ts.subMenu.viewTutorial)
                {
                    GameObject go_sub = Instantiate(chapterPrefab, chaptersContainer);
                    go_sub.SetActive(true);
                    go_sub.GetComponent<TutorialChapter>().Initialize(t, true);
                    go_sub.GetComponent<RectTransform>().sizeDelta = new Vector2(0, elementsHeight-10);
                    chapters.Add(go_sub);
                }
            }
        }

        // Requires at least one step, because indexing an empty chapter list throws.
        EnableChapter(chapters[0].GetComponent<TutorialChapter>());
    }

    public void Read()
    {
        SpeakerController.Read(currentLayout.text.text, true);
    }

    void ClearFields()
    {
        leftImage.Clear(imageCreated);
        centerImage.Clear(imageCreated);
    }

    /// <summary>
    /// Asks a render-canvas prefab to render the target, sized by height with 400, over a fixed
    /// dark background, and to pass the texture to TakeScreenshotCallback.
    /// </summary>
    public void TakseScreenshot(RectTransform target)
    {
        RenderCanvas rc = Instantiate(UniversalElements.Instance.rectRenderPrefab).GetComponent<RenderCanvas>();
        rc.cam.backgroundColor = new Color32(17, 21, 32, 255);
        rc.Render(RenderCanvas.Dimension.Height, 400, TakeScreenshotCallback, target, true, RenderCanvas.Content.Duplicate, new RenderCanvasOption("Suggestions", RenderCanvasOption.Option.destroyGameObject));
    }

    void TakeScreenshotCallback(Texture2D tex)
    {
        // A late screenshot for a chapter left meanwhile for one without a screenshot is dropped,
        // so the shared sprite is kept.
        if (!imageCreated)
        {
            Destroy(tex);
            return;
        }
        // The old generated sprite and its texture are destroyed before they are replaced, so
        // repeated renders do not pile up.
        if (currentLayout.img.sprite != null)
        {
            if (currentLayout.img.sprite.texture != null)
                Destroy(currentLayout.img.sprite.texture);

            Destroy(currentLayout.img.sprite);
        }

        // The sprite covers the whole texture with a centred pivot.
        currentLayout.img.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
    }

    public override void Disable()
    {
        base.Disable();
        ClearFields();
        chapters.CompleteClear();
    }
}

/// <summary>
/// One popup layout: its root object, text, title and image.
/// </summary>
[Serializable]
public class LayoutSet
{
    public GameObject top;
    public Text text;
    public Text title;
    public Image img;

    public void Enable()
    {
        top.SetActive(true);
    }

    /// <summary>
    /// With destroyImage the generated sprite and its texture are destroyed; without it only the
    /// reference is dropped, so a shared asset survives. In both cases the body text is emptied,
    /// the scale reset and the layout hidden.
    /// </summary>
    public void Clear(bool destroyImage)
    {
        text.text = string.Empty;

        if (destroyImage)
        {
            if (img.sprite != null)
            {
                if (img.sprite.texture != null)
                    UnityEngine.Object.Destroy(img.sprite.texture);

                UnityEngine.Object.Destroy(img.sprite);
            }
        }
        else
        {
            img.sprite = null;
        }

        img.transform.localScale = Vector3.one;
        top.SetActive(false);
    }
}
