using System.Collections;
using PELVIREX;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Base of the pictogram cells of grids and bars: shows the pictogram's image and name, keeps
/// the init object, calls the click callback with itself, and shows the edit-mode check mark.
/// The element's root Button is hooked up here (not in the inspector).
/// </summary>
public class GridElement : MonoBehaviour
{
    public Image image;
    public Text text;
    /// <summary>
    /// The area tapped to select the element in edit mode; shown only in edit mode.
    /// </summary>
    public RectTransform checkPlace;
    /// <summary>
    /// Shown while the element is selected.
    /// </summary>
    public GameObject checkmark;
    /// <summary>
    /// Optional mark for a pictogram that has children, shown when respectHierarchy is on.
    /// </summary>
    public GameObject catalogMark;

    public ImageUtility.ImageSize imageSize = ImageUtility.ImageSize._150;
    /// <summary>
    /// Fires once per initialisation, when the image is shown or there is none to show.
    /// </summary>
    public UnityEvent loaded = new UnityEvent();

    public bool textIsHidden = false;
    public bool respectHierarchy = true;

    [HideInInspector] public object myObject;
    [HideInInspector] public IPictogramElement pictogramElement;
    [HideInInspector] public Pictogram pictogram;
    [HideInInspector] public GridContainer container;

    ObjectMethod onClick;
    ObjectMethod deleteCallback;
    ulong? imageID;
    bool clickHooked;
    Coroutine pulse;
    bool textOnTop;

    /// <summary>
    /// Init for elements outside a grid; with delete given, a tap hands the element to delete
    /// instead of onClick (the chosen items of the picker, under their delete cover).
    /// </summary>
    public void Init(object ob, GridContainer container = null, ObjectMethod onClick = null, ObjectMethod delete = null)
    {
        deleteCallback = delete;
        // As ContainerElement.Init: no Update (its long-press timer) until a press starts.
        enabled = false;
        Initialize(ob, container, onClick);
    }

    public void Initialize(object ob, GridContainer container, ObjectMethod onClick)
    {
        Clear();
        myObject = ob;
        this.container = container;
        this.onClick = onClick;

        pictogramElement = ob as IPictogramElement;
        pictogram = ob as Pictogram;
        if (pictogram == null && pictogramElement != null && Data.pictograms.ContainsKey(pictogramElement.GetPictogramID()))
            pictogram = Data.pictograms[pictogramElement.GetPictogramID()];

        if (!clickHooked)
        {
            Button button = GetComponent<Button>();
            if (button != null)
                button.onClick.AddListener(OnClick);
            clickHooked = true;
        }

        if (text != null)
        {
            text.text = pictogram != null ? pictogram.GetName() : string.Empty;
            // pictogram_display: 0 text below the image, 1 text above it, 2 no text.
            int display = Settings.GetVariantsObjCurrentID("pictogram_display");
            text.gameObject.SetActive(!textIsHidden && display != 2);
            if (display == 1 && !textOnTop)
            {
                textOnTop = true;
                RectTransform rt = text.GetComponent<RectTransform>();
                rt.anchorMin = new Vector2(rt.anchorMin.x, 1f - rt.anchorMax.y);
                rt.anchorMax = new Vector2(rt.anchorMax.x, 1f - rt.anchorMin.y);
                rt.pivot = new Vector2(rt.pivot.x, 1f - rt.pivot.y);
            }
        }

        if (catalogMark != null)
            catalogMark.SetActive(respectHierarchy && pictogram != null && pictogram.Children.Count > 0);

        if (checkmark != null)
            checkmark.SetActive(false);

        if (image != null && pictogram != null)
            imageID = ImageUtility.AddImage(pictogram, image, OnImageLoaded, imageSize);
        else
            loaded.Invoke();
    }

    void OnImageLoaded(bool success, object data)
    {
        loaded.Invoke();
    }

    public void OnClick()
    {
        if (deleteCallback != null)
            deleteCallback(this);
        else if (onClick != null)
            onClick(this);
    }

    public void Mark()
    {
        if (checkmark != null)
            checkmark.SetActive(true);
    }

    public void UnMark()
    {
        if (checkmark != null)
            checkmark.SetActive(false);
    }

    /// <summary>
    /// Shows the check place in edit mode; leaving edit mode also drops the mark.
    /// </summary>
    public void SelectMode(bool on)
    {
        if (checkPlace != null)
            checkPlace.gameObject.SetActive(on);
        if (!on)
            UnMark();
    }

    /// <summary>
    /// A short grow and shrink that shows which element was used.
    /// </summary>
    public void PulseAnimation()
    {
        if (gameObject.activeInHierarchy)
        {
            if (pulse != null)
                StopCoroutine(pulse);
            pulse = StartCoroutine(Pulse());
        }
    }

    IEnumerator Pulse()
    {
        const float time = 0.3f;
        for (float t = 0; t < time; t += Time.deltaTime)
        {
            transform.localScale = Vector3.one * (1f + 0.2f * Mathf.Sin(t / time * Mathf.PI));
            yield return null;
        }
        transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Releases the image taken from ImageUtility.
    /// </summary>
    public void Clear()
    {
        if (imageID != null)
            ImageUtility.RemoveImage(imageID);
        imageID = null;
    }

    public int GetID()
    {
        IInitData data = myObject as IInitData;
        return data != null ? data.GetID() : 0;
    }
}
