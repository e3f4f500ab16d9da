/*
 * Lays out child BootstrapElements in a 12-column row by setting their anchors. Each child spans
 * columnCount/12 of the parent's width, starting at margins.left, and margins.bottom and
 * margins.top trim its vertical span. Layout runs on the next Update after refreshChildrenTrigger
 * is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BootstrapElement : MonoBehaviour
{
    public int columnCount;
    public float padding;
    public float percentageHeight = 20f;
    public bool refreshChildrenTrigger;
    public BootstrapMargin margins;

    void Update()
    {
        if (refreshChildrenTrigger)
        {
            RefreshChildrenLayout();
            refreshChildrenTrigger = false;
        }
    }

    public void RefreshChildrenLayout()
    {
        float left = margins.left;
        for (int i = 0; i < transform.childCount; ++i)
        {
            BootstrapElement be = transform.GetChild(i).GetComponent<BootstrapElement>();
            if (be != null)
            {
                if (be.GetColumnCount() > 0)
                {
                    // Example: with margins.left 0, children of 3 and 9 columns get x spans 0–0.25
                    // and 0.25–1; children without the component or with 0 columns take no width.
                    float size = (1f / (12f / be.GetColumnCount()));
                    be.GetComponent<RectTransform>().anchorMin = new Vector2(left, margins.bottom);
                    be.GetComponent<RectTransform>().anchorMax = new Vector2(left + (1f / (12f / be.GetColumnCount())), 1f - margins.top);
                    be.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
                    be.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                    // Zeroing the position and size offsets makes each child fill exactly its
                    // anchor rectangle.
                    be.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
                    left += size;
                }
            }
        }
    }

    public void Col(int val)
    {
        // Values outside 1..12 are ignored; for val 4, both anchors go to x 0.25, y 1.
        if(val >= 1 && val <= 12)
        {
            RectTransform parent = transform.parent.GetComponent<RectTransform>();
            GetComponent<RectTransform>().anchorMax = new Vector2(1f / val, 1f);
            GetComponent<RectTransform>().anchorMin = new Vector2(1f / val, 1f);
        }
    }

    public int GetColumnCount()
    {
        return columnCount;
    }
}

[Serializable]
public class BootstrapMargin
{
    public float top;
    public float bottom;
    public float left;
    public float right;
}
