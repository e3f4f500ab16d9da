/*
 * Virtualises a long vertical list. Generator delegates create only a window of about one screen
 * plus three items, and top and bottom layout padding stand in for the rest. Init stores the
 * generators and starts InitCo, which builds item 0, waits two frames, measures it to derive the
 * row counts and fills the window. CheckHeight turns a scroll position into a shift of the window,
 * moving it item by item or rebuilding it on a long jump, and then updates the padding.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX
{
    public class InstancesCtrl : MonoBehaviour
    {
        /// <summary>
        /// firstLine follows the window start as scrolling moves it; firstID and lastID are the
        /// inclusive index range of live items.
        /// </summary>
        public int firstLine;
        public int firstID;
        public int lastID;
        private List<InstObject> instList;
        public Transform content;
        private float delta;
        private float spacing;
        private int rowsPerScreen;
        private int maxRowsNumber;
        private float rowHeight;
        private LayoutGroup layout;

        /// <summary>
        /// Set once InitCo has measured the rows; CheckHeight ignores scroll events before then and
        /// after Clear.
        /// </summary>
        private bool ready = false;

        /// <summary>
        /// Called each time its item enters the window; the object it returns is destroyed when the
        /// item leaves again.
        /// </summary>
        public delegate GameObject InstObject();

        /// <summary>
        /// Live item objects keyed by their index in instList.
        /// </summary>
        Dictionary<int, GameObject> elements = new Dictionary<int, GameObject>();

        /// <summary>
        /// An empty list is ignored. The scroll position is reset to the top (normalized 1) so the
        /// first window matches the start of the list.
        /// </summary>
        public void Init(List<InstObject> instancesGenerateMethods, float spacingBtwElements, LayoutGroup layout)
        {
            if (instancesGenerateMethods.Count > 0)
            {
                instList = instancesGenerateMethods;
                spacing = spacingBtwElements;
                this.layout = layout;
                firstLine = 0;
                firstID = 0;
                lastID = 0;
                content.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;
                StartCoroutine(InitCo());
            }
        }

        IEnumerator InitCo()
        {
            // Item 0 is built alone first, and its size is read only after the two yields, once
            // layout has had frames to size it.
            var go = Inst(0);
            yield return null;
            yield return null;
            // Example: a 30 unit item, spacing 5 and a 400 unit viewport give delta 35,
            // rowsPerScreen ceil(400/35) = 12 and maxRowsNumber 15.
            delta = go.GetComponent<RectTransform>().sizeDelta.y + spacing;
            RectTransform contentParentRt = content.parent.GetComponent<RectTransform>();
            rowsPerScreen = Mathf.CeilToInt(contentParentRt.rect.height / delta);
            maxRowsNumber = rowsPerScreen + 3;
            rowHeight = go.GetComponent<RectTransform>().rect.height;
            // Starts at 1 because item 0 already exists; lastID ends at the last built index,
            // capped by the list length.
            for (int i = 1; i < maxRowsNumber; i++)
            {
                if (i >= instList.Count)
                {
                    break;
                }
                Inst(i);
                lastID = i;
            }
            RefreshPads();
            ready = true;
        }

        void RefreshPads()
        {
            // Padding equals the number of missing rows times the row height plus spacing.
            // Example: firstID 10 with rowHeight 30 and spacing 5 gives a top padding of 350.
            float toppad = firstID;
            // Counts the items after lastID: 25 items with lastID 14 leave 10 missing rows below.
            float bottompad = instList.Count - lastID - 1;
            toppad *= rowHeight + spacing;
            bottompad *= rowHeight + spacing;
            layout.padding.top = (int)toppad;
            layout.padding.bottom = (int)bottompad;
        }


        /// <summary>
        /// value.y is the normalized vertical scroll position, 1 at the top, as used by
        /// CalculateFirstLine.
        /// </summary>
        public void CheckHeight(Vector2 value)
        {
            if (ready == false)
            {
                return;
            }
            int firstVisibleLine = CalculateFirstLine(value.y);
            int lineShift = firstVisibleLine - firstLine;

            // On a jump longer than the window, every live item is destroyed and the window is
            // rebuilt from the new first line instead of stepping one item at a time.
            if (Mathf.Abs(lineShift) > maxRowsNumber)
            {
                for (int i = firstID; i <= lastID; i++)
                {
                    Destruct(i);
                }
                firstLine = firstVisibleLine;
                firstID = firstVisibleLine;
                lastID = firstVisibleLine;
                for (int i = firstVisibleLine; i < (maxRowsNumber + firstVisibleLine); i++)
                {
                    if (i >= instList.Count)
                    {
                        break;
                    }
                    InstLast(i);
                    lastID = i;
                }
            }
            else
            {
                Move(lineShift);
            }
            RefreshPads();
        }

        private GameObject InstLast(int i)
        {
            GameObject go = Inst(i);
            // Sibling order must match item index, because the layout group stacks children in
            // hierarchy order.
            go.transform.SetAsLastSibling();
            return go;
        }

        private GameObject InstFirst(int i)
        {
            GameObject go = Inst(i);
            go.transform.SetAsFirstSibling();
            return go;
        }

        /// <summary>
        /// Parents the new object under content at unit scale; if the index already has an object,
        /// that one is destroyed and replaced.
        /// </summary>
        private GameObject Inst(int i)
        {
            GameObject go = instList[i]();
            go.transform.SetParent(content);
            go.transform.localScale = Vector2.one;
            if (!elements.ContainsKey(i))
            {
                elements.Add(i, go);
            }
            else
            {
                // Destruct removes the key, and the indexer assignment adds it back for the new
                // object.
                Destruct(i);
                elements[i] = go;
            }
            return go;
        }

        /// <summary>
        /// Clears and destroys the object at index i if it still exists, then always removes the
        /// key; the index must be present, or the dictionary lookup throws.
        /// </summary>
        private void Destruct(int i)
        {
            if (elements[i] != null)
            {
                var c = elements[i].GetComponent<IClear>();
                if (c != null)
                {
                    c.Clear();
                }
                Destroy(elements[i]);
            }
            elements.Remove(i);
        }

        public void Clear()
        {
            // Keys are copied first because Destruct removes entries during the loop.
            var keyList = elements.Keys.ToList();

            foreach (var k in keyList)
            {
                Destruct(k);
            }
            // After Clear, Init must run again before scrolling has any effect.
            instList = null;
            ready = false;
        }

        /// <summary>
        /// Maps v to a first index three rows above the proportional position, clamped to the range
        /// 0 to Count minus rowsPerScreen. Example: 25 items, rowsPerScreen 12 and v 0.5 give 0.5 *
        /// 13 + 1 = 7.5, truncated to 7, minus 3 gives 4.
        /// </summary>
        public int CalculateFirstLine(float v)
        {
            int index;
            index = (int)(((1 - v) * (instList.Count - rowsPerScreen)) + 1);
            int IDFromScrollBarPos = index - 3;
            if (IDFromScrollBarPos < 0)
            {
                IDFromScrollBarPos = 0;
            }
            else if (IDFromScrollBarPos + rowsPerScreen > instList.Count)
            {
                IDFromScrollBarPos = instList.Count - rowsPerScreen;
            }
            return IDFromScrollBarPos;
        }
        /// <summary>
        /// Each step forward destroys the first item and appends the next; each step back destroys
        /// the last item and prepends the previous. Stepping stops at either end of the list, and
        /// firstLine moves only by the steps actually taken.
        /// </summary>
        private void Move(int moved)
        {
            int change = 0;
            if (moved != 0)
            {
                if (moved > 0)
                {
                    for (int i = 0; i < moved; i++)
                    {
                        if (lastID < instList.Count - 1)
                        {
                            Destruct(firstID);
                            lastID++;
                            firstID++;
                            change++;
                            InstLast(lastID);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i > moved; i--)
                    {
                        if (firstID > 0)
                        {
                            Destruct(lastID);
                            lastID--;
                            firstID--;
                            change--;
                            InstFirst(firstID);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            if (change != 0)
            {
                firstLine += change;
            }
        }
    }
}
