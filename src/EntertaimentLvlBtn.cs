/*
 * Level button holding an id and a callback set by Init with its label and tint; a click passes
 * the id to the callback if one is set.
 */
using PELVIREX;
using UnityEngine;
using UnityEngine.UI;

public class EntertaimentLvlBtn : MonoBehaviour
{
    public Button btn;
    public Text descriptionTxt;

    private int lvlID;
    private IntMethod OpenFun;
    public void Init(int ID, IntMethod fun, string descr, Color btnColor)
    {
        lvlID = ID;
        OpenFun = fun;
        descriptionTxt.text = descr;
        btn.image.color = btnColor;
    }

    public void OnClick()
    {
        if (OpenFun != null)
            OpenFun(lvlID);
    }
}
