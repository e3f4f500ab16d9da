/*
 * Sets the brush radius and offers a picker for it. OnAppStart sets radius 1. OnClick builds five
 * list entries, each carrying an integer radius as data, and opens them in a list controller. A
 * chosen entry calls ChangeBrushSize, which resizes the indicator image, applies the radius to the
 * painter and clears the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PELVIREX
{
public class PainterToolSizeSlider : MonoBehaviourPELVIREX
{
    public RectTransform imageRt;
    public Painter painter;
    public float onePxHeight=0.7692308f;

    public override void OnAppStart ()
    {
        painter.ChangeSize(1);
    }

    public void OnClick ()
    {
        // The pixel count in each label equals 2*radius+1. Example: data 6 gives 13px, and data 16
        // gives 33px.
        var items=new List <System.Object> ();
        var go=GameObject.Instantiate (UniversalElements.Instance.listVerticalPrefab);
        go.GetComponent <ListVerticalTextElement> ().Initialize ("Bardzo cienki 3px", null, ChangeBrushSize, 1, null, null, null);
        items.Add (go);
        go=GameObject.Instantiate (UniversalElements.Instance.listVerticalPrefab);
        go.GetComponent <ListVerticalTextElement> ().Initialize ("Cienki 7px", null, ChangeBrushSize, 3, null, null, null);
        items.Add (go);
        go=GameObject.Instantiate (UniversalElements.Instance.listVerticalPrefab);
        go.GetComponent <ListVerticalTextElement> ().Initialize ("Średni 13px", null, ChangeBrushSize, 6, null, null, null);
        items.Add (go);
        go=GameObject.Instantiate (UniversalElements.Instance.listVerticalPrefab);
        go.GetComponent <ListVerticalTextElement> ().Initialize ("Gruby 25px", null, ChangeBrushSize, 12, null, null, null);
        items.Add (go);
        go=GameObject.Instantiate (UniversalElements.Instance.listVerticalPrefab);
        go.GetComponent <ListVerticalTextElement> ().Initialize ("Bardzo gruby 33px", null, ChangeBrushSize, 16, null, null, null);
        items.Add (go);

        UI.ListController.Create ("Grubość pędzla.", items,null,false,true,null,false,6);
    }

    void ChangeBrushSize (System.Object o)
    {
        int radius=(int)o.Convert<ListVerticalTextElement> ().data;
        // The indicator height grows with the stroke diameter. Example: radius 6 gives
        // 0.7692308*13 ≈ 10.
        imageRt.sizeDelta = new Vector2 (imageRt.sizeDelta.x, onePxHeight * (radius*2 + 1));
        painter.ChangeSize (radius);
        // The list is cleared only after the new size has been applied.
        o.Convert<ListVerticalTextElement> ().listController.Clear ();
    }
}
}
