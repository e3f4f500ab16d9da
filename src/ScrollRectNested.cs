using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A scroll list inside another one: a drag along this list's direction scrolls it, a drag across
/// it goes to the parent list (parentScrollRect).
/// </summary>
public class ScrollRectNested : ScrollRect
{
    public ScrollRect parentScrollRect;

    private bool routeToParent;

    public override void OnBeginDrag(PointerEventData eventData)
    {
        bool acrossThis = horizontal && !vertical
            ? Mathf.Abs(eventData.delta.y) > Mathf.Abs(eventData.delta.x)
            : vertical && !horizontal && Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y);
        routeToParent = acrossThis && parentScrollRect != null;

        if (routeToParent)
            parentScrollRect.OnBeginDrag(eventData);
        else
            base.OnBeginDrag(eventData);
    }

    public override void OnDrag(PointerEventData eventData)
    {
        if (routeToParent)
            parentScrollRect.OnDrag(eventData);
        else
            base.OnDrag(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        if (routeToParent)
            parentScrollRect.OnEndDrag(eventData);
        else
            base.OnEndDrag(eventData);
        routeToParent = false;
    }
}
