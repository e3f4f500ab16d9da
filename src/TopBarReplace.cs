/*
 * Lets a dragged item replace another in the main view's sentence bar: on drop it passes itself
 * and the drop target to the bar's Replace. The other movable callbacks do nothing, the item
 * always reports itself interactable, and its shift ID is fixed at 3.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using PELVIREX;
using UnityEngine.UI;

public class TopBarReplace : MonoBehaviour, IMovable
{
    public void OnHover(GameObject target){}
    public void OnHoverStart (GameObject target){}
    public void OnHoverEnd(GameObject target){}

    public void OnDrop(GameObject target)
    {
        View_Main.Instance.sentenceBar.Replace(gameObject,target);
    }

    public void OnStart(){}

    public bool IsInteractable()
    {
        return true;
    }

    public void OnEnd()
    {
       
    }
    public int GetShiftID()
    {
        return 3;
    }
}
