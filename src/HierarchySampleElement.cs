/*
 * Shows the Init data in its Text; anything but a string gives null.
 */
using UnityEngine;
using UnityEngine.UI;
using PELVIREX;

public class HierarchySampleElement : MonoBehaviour, IInit, IClear
{
    public Text t;

    public void Init(object data)
    {
        t.text = data as string;
    }
    public void Clear()
    {}
}
