/*
 * Base class for shape previews. On records the canvas's pixelPerfect flag and resets rotation and
 * scale; Off restores the flag and hides the object. Subclasses override Set with UI-space points.
 */
using UnityEngine;
using UnityEngine.UI;


namespace PELVIREX
{
public class PainterShape : PainterLayer
{
    public Transform sheetScaleTrans;

    bool wasPixelPerf;

    public void SetWithScreenPos (Vector2 start, Vector2 end)
    {
        // Converts both screen points to UI space before the subclass's Set runs.
        Set (UICalc.ScreenToUIposition (start, painter.canvas), UICalc.ScreenToUIposition (end, painter.canvas));
    }

    public virtual void Set (Vector2 start, Vector2 end) { }

    public void Off ()
    {
        painter.canvas.pixelPerfect = wasPixelPerf;
        this.gameObject.SetActive (false);

    }

    public void On ()
    {
        wasPixelPerf = painter.canvas.pixelPerfect;
        transform.localEulerAngles = Vector3.zero;
        transform.localScale = Vector3.one;
        this.gameObject.SetActive (true);
    }
}
}
