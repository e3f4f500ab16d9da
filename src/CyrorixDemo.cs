/*
 * Demo lock that exposes the inherited demo flag through a lazily found instance. It also reports
 * through a callback whether no custom pictograms exist yet.
 */
using PELVIREX;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CyrorixDemo : DemoLock
{
    public List<GameObject> demoObjects = new List<GameObject>();
    public List<GameObject> fullObjects = new List<GameObject>();
    public GameObject demoIcon;
    public Text demoText;
    public CyrorixDemoCounter demoCounterScript;


    private bool isSending;
    private int timeoutCounter;
    private bool answered;

    private static CyrorixDemo instance;

    /// <summary>
    /// Found lazily among every loaded CyrorixDemo, inactive ones included; this throws if none exists.
    /// </summary>
    public static CyrorixDemo Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Resources.FindObjectsOfTypeAll(typeof(CyrorixDemo))[0] as CyrorixDemo;
            }
            return instance;
        }
    }

    public static bool IsDemo()
    {
        return Instance.demo;
    }
    public void DemoCustomsCondition(BoolMethod callback)
    {
        // Passes true only while there are zero custom pictograms.
        callback((Data.customData.customPictograms.Count < 1));
    }
    public void Enable()
    {

    }


}
