/*
 * Runs single-switch scanning over UI buttons. StartSelector reads the speed and reversed-mode
 * settings, gathers the active global buttons and then the active Buttons among the given objects,
 * and starts a coroutine that outlines each button in turn, looping without end. In normal mode a
 * switch press clicks the highlighted button: keypad Enter, a right click, a left click within 10
 * pixels of the right screen edge, W/A/S/D when switch type 3 is set, or the readCurrent flag. In
 * reversed mode a press advances the highlight instead, and the button is clicked automatically
 * each time its timer runs out. Clear stops scanning and removes the current outline.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PELVIREX;
using System.Linq;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;
using UnityEngine.SceneManagement;

/// <summary>
/// A button to press, with waits before and after; IsReady finishes once the button's own object is
/// active or no button is set, and Invoke fires its click listeners.
/// </summary>
[Serializable]
public class TestStep
{
    public float waitBefore;
    public float waitAfter;
    public Button selectable;

    public IEnumerator IsReady()
    {
        while (selectable != null && !selectable.gameObject.activeSelf)
            yield return null;
    }

    public void Invoke()
    {
        if (selectable != null)
            selectable.onClick.Invoke();
    }
}
public class TimeButtonsSelector : MonoBehaviour
{
    private static TimeButtonsSelector instance;

    private List<Button> scanList = new List<Button>();
    public List<Button> globalSelectables = new List<Button>();
    private Button currentButton;
    public Sprite outlineSprite;
    public Color selectedOutline;
    public float timeBetween = 1;
    public bool readCurrent;
    public bool reversedSwitch;

    private OutlineObject currentOutline;

    public AudioSource aSource;
    private float currentTimer;
    private bool moveToNext;
    private float timer;
    /// <summary>
    /// Found lazily by searching all loaded objects, inactive ones included; indexing [0] throws
    /// when no instance exists.
    /// </summary>
    public static TimeButtonsSelector Instance
    {
        get
        {
            if (instance == null)
                instance = Resources.FindObjectsOfTypeAll(typeof(TimeButtonsSelector))[0] as TimeButtonsSelector;

            return instance;
        }
    }

    void Start()
    {

    }

    void Update()
    {
        // Each of these inputs counts as one switch press, and readCurrent lets code request a
        // press without input; nothing happens while the scan list is empty.
        if (scanList.Count > 0 && (readCurrent || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetMouseButtonDown(1) || (Input.GetMouseButtonDown(0) && Input.mousePosition.x > Screen.width - 10)))
        {
            if (reversedSwitch)
                moveToNext = true;
            else
                ClickSelected();
        }

        if (scanList.Count > 0 && Settings.GetVariantsObj("switch_type") != null && Settings.GetVariantsObj("switch_type").current == 3)
        {
            if (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.D))
            {
                if (reversedSwitch)
                    moveToNext = true;
                else
                    ClickSelected();
            }
        }
    }

    public void ClickSelected()
    {
        if (currentButton != null)
        {
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(null);

            currentButton.onClick.Invoke();
            // readCurrent is a one-shot request, so clearing it stops Update from clicking again
            // on the next frame.
            readCurrent = false;
        }
    }

    public void StartSelector(List<GameObject> objects)
    {
        // Speed defaults to one second per button when the switch_speed setting is missing.
        timeBetween = 1;

        if (Settings.GetFloatObj("switch_speed") != null)
            timeBetween = Settings.GetFloatObj("switch_speed").value;

        // Reversed mode turns on when the setting exists with any variant but 0; a missing setting
        // keeps the previous value.
        if (Settings.GetVariantsObj("reversed_switch") != null)
        {
            reversedSwitch = true;

            if (Settings.GetVariantsObj("reversed_switch").current == 0)
                reversedSwitch = false;
        }

        currentTimer = timeBetween;

        // Clearing first makes the new list replace the previous scan instead of extending it, and
        // stops any running scan.
        Clear();

        if (objects != null && objects.Count > 0)
        {
            // Global buttons come first, then the view's own; a null or empty objects list scans
            // nothing at all, not even global buttons.
            scanList.AddRange(globalSelectables.Where(selectable => selectable.gameObject.activeInHierarchy));

            foreach(GameObject g in objects)
            {
                if(g!=null && g.gameObject.activeInHierarchy && g.GetComponent<Button>() != null)
                    scanList.Add(g.GetComponent<Button>());
            }

            if (scanList.Count > 0)
                StartCoroutine("SelectingCoroutine");
        }
    }

    /// <summary>
    /// Each button gets a fresh countdown of currentTimer seconds. In normal mode the loop ends
    /// when the countdown expires or a press sets moveToNext; in reversed mode only a press ends
    /// it, and each expiry clicks the button and restarts the countdown. For example, at 1.5 s in
    /// reversed mode the highlighted button is clicked at 1.5 s, 3 s and so on until the switch is
    /// pressed.
    /// </summary>
    IEnumerator SelectingCoroutine()
    {
        foreach (Button b in scanList)
        {
            moveToNext = false;
            timer = currentTimer;

            // A destroyed button stops the whole scan instead of being skipped.
            if (b == null)
            {
                Clear();
                yield break;
            }
          
            // The previous frame is removed before the next button is outlined, so only one frame
            // shows at a time.
            if (currentOutline != null)
                currentOutline.Clear();

            currentOutline = b.gameObject.AddComponent<OutlineObject>();
            currentButton = b;

            while (!moveToNext || (reversedSwitch && !moveToNext))
            {
                if (!moveToNext && timer <= 0 && !reversedSwitch)
                    break;

                timer -= Time.deltaTime;

                if (reversedSwitch && timer <= 0)
                {
                    ClickSelected();
                    timer = currentTimer;
                }

                yield return null;
            }
        }

        if (currentOutline != null)
            currentOutline.Clear();

        // After the last button a new copy is started by name, so the scan restarts from the first
        // button and StopCoroutine with the same name can still end it.
        StartCoroutine("SelectingCoroutine");
    }

    IEnumerator WaitForKeyDown(KeyCode keyCode)
    {
        while (!Input.GetKeyDown(keyCode))
            yield return null;
    }

    public void Clear()
    {
        if (currentOutline != null)
            currentOutline.Clear();

        scanList.Clear();
        StopCoroutine("SelectingCoroutine");
        currentButton = null;
    }
}
