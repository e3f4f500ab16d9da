/*
 * Five seconds after start, collects the text of every loaded Text component. It logs how many
 * were found, how many are non-empty, and which strings repeat and how often. It then logs the
 * distinct strings as a JSON array, once as formatted and once with newlines removed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class TextFinder : MonoBehaviour
{
    // Use this for initialization
    IEnumerator Start()
    {
        yield return new WaitForSeconds(5);


        List<string> allStrings = new List<string>();
        // FindObjectsOfTypeAll also returns inactive objects and assets, not only components in
        // the open scene.
        var list = Resources.FindObjectsOfTypeAll(typeof(Text)) as Text[];

        Debug.Log(list.Length);

        int i = 0;
        foreach (Text t in list)
        {
            if (string.IsNullOrEmpty(t.text))
                continue;

            allStrings.Add(t.text);
            i++;
        }

        allStrings.Count.Log("All not empty: ");

        List<string> uniqueStrings = new List<string>();
        Dictionary<string, int> repeated = new Dictionary<string, int>();

        allStrings.ForEach(str =>
        {
            // The first occurrence goes to uniqueStrings, and the second creates a count of 2.
            // Each later occurrence adds 1, so a string seen three times ends with 3.
            if (uniqueStrings.FindAll(o => o == str).Count == 0)
                uniqueStrings.Add(str);
            else if (repeated.ContainsKey(str))
                repeated[str] += 1;
            else
                repeated.Add(str, 2);

        });

        repeated.Count.Log("Repeated: ");
        uniqueStrings.Count.Log("Unique: ");

        foreach(var v in repeated)
        {
            Debug.Log(v.Key + " - " + v.Value);
        }

        JSONObject newJson = new JSONObject();
        foreach (var s in uniqueStrings)
        {
            newJson.Add(s);
        }

        newJson.ToString().Log();
        newJson.ToString().Replace("\n", "").Log();
    }

    void Update ()
    {
    }
}
