/*
 * Grid item that shows a Texture2D as a sprite and hands the object it was given back to the click
 * callback. GetID always returns 0.
 */
using UnityEngine;
using UnityEngine.UI;
using PELVIREX;

public class PuzzleTexture : MonoBehaviour, IGridElement
{
    public object texture;
    public ObjectMethod clickMethod;

    public Image image;

    public void OnClick()
    {
        clickMethod.Invoke(texture);
    }

    public void Init(object ob, GridContainer container, ObjectMethod onClick)
    {
        image.CreateSprite(ob as Texture2D);
        clickMethod = onClick;
        texture = ob;
    }

    public void Clear()
    {
        image.ClearSelf();
    }

    public int GetID()
    {
        return 0;
    }
}
