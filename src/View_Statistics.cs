/*
 * Builds a text report of how often each pictogram was chosen, using UserConfig.statistics. Enable
 * first drops statistics for pictograms no longer in Data.pictograms and saves the pruned data. It
 * then makes three passes over the remaining keys, counting entries with source 1,
 * UserConfig.StatisticType.fromPictograms and 3, and lists each pictogram whose count is above
 * zero.
 */
using PELVIREX.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class View_Statistics : View
{
    public Text mainText;

    #region SINGLETON
    private static View_Statistics instance;
    public static View_Statistics Instance
    {
        get
        {
            if (instance == null)
            {
                instance = (View_Statistics)Resources.FindObjectsOfTypeAll(typeof(View_Statistics))[0];
            }
            return instance;
        }
    }
    #endregion

    public override void Enable()
    {
        base.Enable();

        int index = 0;
        string report = "<b>Używane piktogramy.</b> ";

        // Keys are collected first and removed in a second loop, because removing from a
        // Dictionary while enumerating its Keys throws InvalidOperationException.
        List<int> toRemove = new List<int>();

        foreach (int key in UserConfig.statistics.Keys)
        {
            if (!Data.pictograms.ContainsKey(key))
            {
                toRemove.Add(key);
            }
        }

        foreach (int key in toRemove)
        {
            UserConfig.statistics.Remove(key);
        }

        UserConfig.SaveStatistics();

        report += "\n\n<b>Wybierane do układania wyrażeń:</b> ";
        index = 0;

        foreach (int key in UserConfig.statistics.Keys)
        {
            // Example: a key whose entries have sources 1, 1 and 3 gets size 2 here and appears as
            // " - name (2 x razy), ", then appears again with a count of 1 in the last section.
            int size = UserConfig.statistics[key].FindAll(obj => obj.source == 1).Count;

            if (size > 0 && Data.pictograms.ContainsKey(key))
            {
                report += "\n" + " - " + Data.pictograms[key].GetName() + " (" + size + " x razy), ";
                index++;
            }
        }

        index = 0;
        report += "\n\n<b>Wybierane do tablic komunikacyjnych:</b> ";
        foreach (int key in UserConfig.statistics.Keys)
        {
            int size = UserConfig.statistics[key].FindAll(obj => obj.source == UserConfig.StatisticType.fromPictograms).Count;

            if (size > 0 && Data.pictograms.ContainsKey(key))
            {
                report += "\n" + " - " + Data.pictograms[key].GetName() + " (" + size + " x razy), ";
                index++;
            }
        }

        index = 0;
        report += "\n\n<b>Wybierane do gier:</b> ";
        foreach (int key in UserConfig.statistics.Keys)
        {
            int size = UserConfig.statistics[key].FindAll(obj => obj.source == 3).Count;

            if (size > 0 && Data.pictograms.ContainsKey(key))
            {
                report += "\n" + " - " + Data.pictograms[key].GetName() + " (" + size + " x razy), ";
                index++;
            }
        }

        mainText.text = report;
        // Rebuilds the parent layout in this frame so it fits the new text length.
        LayoutRebuilder.ForceRebuildLayoutImmediate(mainText.transform.parent.GetComponent<RectTransform>());
    }

    public override void Disable()
    {
        base.Disable();
    }
}
