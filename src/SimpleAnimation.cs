using UnityEngine;

/// <summary>
/// Slides the element into its place from one side: it starts moved away by the distance (its own
/// width or height when none is given) and comes back in a short time.
/// </summary>
public class SimpleAnimation : MonoBehaviour
{
    public enum AnimationType { LeftToRight, RightToLeft, TopToBottom }

    private const float duration = 0.3f;

    private RectTransform rectTransform;
    private Vector2 place;
    private bool placeKnown;
    private Vector2 start;
    private float time = -1;

    public void Initialize(AnimationType type, float distance = 0)
    {
        rectTransform = GetComponent<RectTransform>();
        // The place is taken once, so an animation started during another ends in the same place.
        if (!placeKnown)
        {
            place = rectTransform.anchoredPosition;
            placeKnown = true;
        }

        Vector2 offset = Vector2.zero;
        switch (type)
        {
            case AnimationType.LeftToRight:
                offset = new Vector2(-(distance != 0 ? distance : rectTransform.rect.width), 0);
                break;
            case AnimationType.RightToLeft:
                offset = new Vector2(distance != 0 ? distance : rectTransform.rect.width, 0);
                break;
            case AnimationType.TopToBottom:
                offset = new Vector2(0, distance != 0 ? distance : rectTransform.rect.height);
                break;
        }

        start = place + offset;
        rectTransform.anchoredPosition = start;
        time = 0;
    }

    private void Update()
    {
        if (time < 0)
            return;
        time += Time.deltaTime;
        float t = Mathf.Clamp01(time / duration);
        rectTransform.anchoredPosition = Vector2.Lerp(start, place, t);
        if (t >= 1)
            time = -1;
    }
}
