/*
 * One entertainment entry with a title, a description, its object and its level options; clicking
 * opens View_Entertaiment's info for it.
 */
using System.Collections.Generic;
using UnityEngine;

public class EntertaimentElement : MonoBehaviour
{
    public string title;
    [TextArea]
    public string description;
    public GameObject enterteimentObject;
    public List<EntertaimentLevel> levels = new List<EntertaimentLevel>();

    public void OnClick()
    {
        View_Entertaiment.OpenInfo(this);
    }

}

[System.Serializable]
public class EntertaimentLevel
{
    public string description;
    public int value;
}
