/*
 * On Enable, creates one DayController per entry of daysStrings, passing its index 0 to 6 and its
 * name, and tracks the objects. Disable clears them through CompleteClear before disabling the
 * view.
 */
using System.Collections.Generic;
using PELVIREX;
using UnityEngine;

public class ScheduleManager : SubView
{
    public GameObject dayPrefab;
    public Transform container;

    string[] daysStrings = new [] { "Niedziela", "Poniedziałek", "Wtorek", "Środa", "Czwartek", "Piątek", "Sobota" };

    public List<GameObject> instantiatedObjects = new List<GameObject>();

    public override void Enable()
    {
        base.Enable();

        // Nothing is cleared first, so a second Enable without a Disable in between adds another
        // seven days.
        for (int i = 0; i < daysStrings.Length; i++)
        {
            GameObject go = Instantiate(dayPrefab, container);
            go.SetActive(true);
            go.GetComponent<DayController>().Initialize(i, daysStrings[i]);
            instantiatedObjects.Add(go);
        }
    }

    public override void Disable()
    {
        instantiatedObjects.CompleteClear(true);
        base.Disable();
    }
}
