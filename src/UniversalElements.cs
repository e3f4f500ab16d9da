/*
 * Holds scene-wide UI objects and prefabs assigned in the Inspector and reached through a lazily
 * found static instance, plus a helper that places a RectTransform into a shared canvas container.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class UniversalElements : MonoBehaviour
{
    private static UniversalElements instance;
    public static UniversalElements Instance
    {
        get
        {
            if (instance == null)
            {
                // FindObjectsOfTypeAll also returns inactive objects; the first match is cached,
                // and an empty result throws IndexOutOfRangeException.
                instance = (UniversalElements)Resources.FindObjectsOfTypeAll(typeof(UniversalElements))[0];
            }
            return instance;
        }
    }
    //-------
    //global usage data
    [Header("Pop Up Windows")]
    public GameObject puYesNo;
    public GameObject information;
    public GameObject puText;

    public GameObject list;
    public GameObject fastInfo;
    public GameObject yesNoImage;


    //複製錄製縮圖在錄製介面
    public GameObject popUpRecord;
    //Vertical List Prefab
    public GameObject listVerticalPrefab;
    public GameObject listVerticalImage;

    public GameObject rectRenderPrefab;
    public GameObject pcsPCinfo;//physic constants

    public Transform modulesParent;
    //------
    public static void ResetElementInCanvas(RectTransform rt)
    {
        var t = rt.transform;
        // Because worldPositionStays is false, local values are kept; the last sibling draws on
        // top, and zero offsets put the edges on the anchors.
        t.SetParent(StaticElements.Instance.canvasContainer, false);
        t.SetAsLastSibling();
        t.localScale = Vector3.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
    }
}
