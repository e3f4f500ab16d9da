/*
 * Demonstrates InstancesCtrl by passing it 25 generators, each creating a red Text object that
 * shows its own index, with zero spacing and the assigned layout group.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PELVIREX;

public class SampleListDynamic : MonoBehaviour
{
    public Font font;
    public LayoutGroup layout;
    public InstancesCtrl insCtrl;

    // Use this for initialization
    void Start()
    {
        List<InstancesCtrl.InstObject> instObjectsList = new List<InstancesCtrl.InstObject>();
        for (int i = 0; i < 25; i++)
        {
            // Copies the loop variable so each lambda captures its own index rather than the
            // single shared i.
            var j = i;
            instObjectsList.Add(() => InstatiateObject(j.ToString()));
        }
        insCtrl.Init(instObjectsList, 0, layout);
    }

    private GameObject InstatiateObject (string str)
    {
        // Builds a new object on every call, because InstancesCtrl destroys items that scroll out
        // and calls the generator again when they return.
        var go = new GameObject();
        var txt = go.AddComponent<Text>();
        txt.text = str;
        txt.font = font;
        txt.color = Color.red;
        return go;
    }
}
