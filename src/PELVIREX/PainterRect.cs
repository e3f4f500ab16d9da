/*
 * Previews a rectangle between two UI-space points. Set centers rect on their midpoint and gives
 * it the absolute difference as its size. On applies the stroke width to the four edge lines and
 * the two extra side lines and colors them. On also switches the canvas's pixelPerfect off; the
 * base Off restores it.
 */
using UnityEngine;
using UnityEngine.UI;


namespace PELVIREX
{
public class PainterRect : PainterShape
{
    public RectTransform rect;
    public RectTransform lineR;
    public RectTransform lineL;
    public RectTransform lineU;
    public RectTransform lineB;
    public RectTransform lineRO;
    public RectTransform lineLO;

    public override void Set (Vector2 start, Vector2 end)
    {
        rect.position = (start + end) / 2;
        // Each side is at least one stroke wide, so a click without a drag still shows a square.
        // Example: start (10,10), end (12,40) and stroke 7 give (7,30).
        Vector2 total = new Vector2 (Mathf.Abs (start.x - end.x), Mathf.Abs (start.y - end.y));
        float strokeWidth;
        if (painter.ToolRadius == 0)
            strokeWidth = painter.ScaleFactor;
        else
            strokeWidth = painter.ToolRadius * 2 * painter.ScaleFactor + 1f;
        if (total.x < strokeWidth)
            total.x = strokeWidth;
        if (total.y < strokeWidth)
            total.y = strokeWidth;
        // Converted to local units the same way as in PainterLine, through the canvas scale and
        // the sheet's x scale.
        rect.sizeDelta = total/painter.canvas.scaleFactor / sheetScaleTrans.localScale.x;
    }

    public void On (Color color)
    {
        On ();
        // The base On() above has already saved the old pixelPerfect value, so the order of these
        // two lines matters.
        painter.canvas.pixelPerfect = false;
        float strokeWidth;
        if (painter.ToolRadius == 0)
            strokeWidth = painter.ScaleFactor;
        else
            strokeWidth = painter.ToolRadius * 2 * painter.ScaleFactor + 1f;

        // Vertical edges get only a width and horizontal edges only a height; the other dimension
        // is left at 0.
        lineR.sizeDelta = new Vector2 (strokeWidth, 0);
        lineRO.sizeDelta = new Vector2 (strokeWidth, 0);
        lineL.sizeDelta = new Vector2 (strokeWidth, 0);
        lineLO.sizeDelta = new Vector2 (strokeWidth, 0);
        lineU.sizeDelta = new Vector2 (0, strokeWidth);
        lineB.sizeDelta = new Vector2 (0, strokeWidth);

        lineR.GetComponent <Image> ().color = color;
        lineRO.GetComponent <Image> ().color = color;
        lineL.GetComponent <Image> ().color = color;
        lineLO.GetComponent <Image> ().color = color;
        lineU.GetComponent <Image> ().color = color;
        lineB.GetComponent <Image> ().color = color;

        rect.sizeDelta = Vector2.zero;
    }
}
}
