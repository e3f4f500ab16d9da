/*
 * Previews a straight line as a UI object rotated and stretched between two UI-space points. Its
 * end nodes and middle segment are sized to the brush's stroke width. On resets every part to zero
 * size at the start point and colors it. Set is then called with the current end point.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX
{
public class PainterLine : PainterShape
{
    public RectTransform node1;
    public RectTransform node2;
    public RectTransform inter;
    public RectTransform obj;

    public override void Set (Vector2 start, Vector2 end)
    {
        //UI rotation
        Vector2 total = end-start;
        // Vector2.Angle returns an unsigned angle from 0 to 180, so the sign comes from y.
        // Example: total (0,-10) gives 90, which is applied as -90.
        if(total.y>0)
            obj.localEulerAngles = new Vector3 (0, 0,Vector2.Angle(total,Vector2.right) );
        else
            obj.localEulerAngles = new Vector3 (0, 0,-Vector2.Angle(total,Vector2.right) );
        //UI pixel perfect adjustment
        obj.sizeDelta = new Vector2 (total.magnitude / painter.canvas.scaleFactor / sheetScaleTrans.localScale.x, 20);
        float strokeWidth;
        // Example: radius 3 with ScaleFactor 1 gives 3*2*1+1 = 7; radius 0 gives just ScaleFactor.
        if (painter.ToolRadius == 0)
            strokeWidth = painter.ScaleFactor;
        else
            strokeWidth = painter.ToolRadius * 2 * painter.ScaleFactor + 1f;
        Vector2 v = new Vector2 (strokeWidth, strokeWidth);
        node1.sizeDelta = v;
        node2.sizeDelta = v;
        inter.sizeDelta = new Vector2 (inter.sizeDelta.x, strokeWidth);
    }

    public void On (Color color, Vector2 start)
    {
        On ();
        obj.sizeDelta = Vector2.zero;
        obj.position = UICalc.ScreenToUIposition (start, painter.canvas);
        node1.sizeDelta = Vector2.zero;
        node2.sizeDelta = Vector2.zero;
        inter.sizeDelta = Vector2.zero;

        node1.GetComponent <Image> ().color = color;
        node2.GetComponent <Image> ().color = color;
        inter.GetComponent <Image> ().color = color;
    }
}
}
