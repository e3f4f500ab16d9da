/*
 * A dialog of number pickers that hands the chosen values back as a list. Create instantiates the
 * Dialogs/TimePicker resource under the first Canvas found. Enable clones the unit template once
 * per TimePickerUnit, in order. Disable parses each unit's digit text into an int, passes the list
 * to the callback in that same order, then destroys the units and the dialog.
 */
using PELVIREX;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TimePicker : MonoBehaviour
{
    private static TimePicker instance;
    public static TimePicker Instance
    {
        get
        {
            if (instance == null)
            {
                // FindObjectsOfTypeAll also returns inactive objects; the first match is cached.
                instance = Resources.FindObjectsOfTypeAll(typeof(TimePicker))[0] as TimePicker;
            }

            return instance;
        }
    }

    public delegate void IntListMethod(List<int> values);
    public IntListMethod callback;
    public GameObject unit;

    public Transform container;
    public Text titleText;
    public List<GameObject> units = new List<GameObject>();

    public static bool Hello() {
        return true;
    }

    public static GameObject Create(List<TimePickerUnit> units, IntListMethod callback, string title = "Podaj liczbę")
    {
        GameObject go = GameObject.Instantiate(Resources.Load<GameObject>("Dialogs/TimePicker"),
            GameObject.FindObjectOfType<Canvas>().GetComponent<RectTransform>());
        go.GetComponent<TimePicker>().Enable(units, callback, title);
        return go;
    }

    public void Enable(List<TimePickerUnit> units, IntListMethod callback, string title = "Podaj liczbę")
    {
        titleText.text = title;
        foreach (var item in units)
        {
            // The clones are kept in units so that Disable can read them back in creation order.
            GameObject go = GameObject.Instantiate(unit, container);
            this.units.Add(go);
            go.GetComponent<TimePickerUnitPrefab>().Initialize(item);
            go.SetActive(true);
        }
        this.callback = callback;
    }

    public void Disable()
    {
        if (callback != null)
        {
            List<int> values = new List<int>();
            foreach (var item in units)
            {
                // Example: units for hours 0–23 and minutes 0–59 showing "07" and "30" give the
                // callback [7, 30]; int.Parse throws on text that is not a number.
                values.Add(int.Parse(item.GetComponent<TimePickerUnitPrefab>().digit.text));
            }
            callback(values);
        }
        foreach (var item in units)
        {
            Destroy(item);
        }
        units.Clear();
        Destroy(gameObject);
    }
}

public class TimePickerUnit
{
    public int current;
    public int max;
    public int min;

    /// <summary>
    /// Arguments are taken in the order current, min, max.
    /// </summary>
    public TimePickerUnit(int current, int min, int max)
    {
        this.current = current;
        this.min = min;
        this.max = max;
    }
}
