/*
 * Windows a vertical list of GameObjects that already exist, switching items with IDynamicList
 * Visible and Invisible instead of creating or destroying them. No padding is changed. Init stores
 * the list, and InitCo waits two frames, measures item 0 to size a window of rowsPerScreen plus
 * three and shows that window. CheckHeight takes the normalized scroll value and either steps the
 * window through Move or, on a longer jump, hides it and shows a new one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using PELVIREX;

namespace PELVIREX
{
    public class VisibilityCtrl : MonoBehaviour
    {
        /// <summary>
        /// firstLine follows the window start; firstID and lastID are the inclusive range of items
        /// currently shown.
        /// </summary>
        public int firstLine;
        public int firstID;
        public int lastID;
        public List<GameObject> list;
        public Transform content;
        private float delta;
        private float spacing;
        private int rowsPerScreen;
        private int maxRowsNumber;

        /// <summary>
        /// An empty list is ignored and leaves the controller without data.
        /// </summary>
        public void Init(List<GameObject> list, float spacing)
        {
            if (list.Count > 0)
            {
                this.list = list;
                this.spacing = spacing;
                StartCoroutine(InitCo());
            }
        }

        IEnumerator InitCo()
        {
            // Waits two frames so item 0 has been laid out before its height is read.
            yield return null;
            yield return null;
            delta = list[0].GetComponent<RectTransform>().sizeDelta.y + spacing;
            RectTransform contentParentRt = content.parent.GetComponent<RectTransform>();
            rowsPerScreen = Mathf.CeilToInt(contentParentRt.rect.height / delta);
            maxRowsNumber = rowsPerScreen + 3;
            firstLine = 0;
            firstID = 0;
            lastID = 0;

            // Starts at 0 because nothing is shown yet; lastID ends at the smaller of
            // maxRowsNumber and Count, minus one.
            for (int i = 0; i < maxRowsNumber; i++)
            {
                if (i >= list.Count)
                {
                    break;
                }
                list[i].GetComponent<IDynamicList>().Visible();
                lastID = i;
            }
        }

        /// <summary>
        /// value is the vertical normalized scroll position, 1 at the top.
        /// </summary>
        public void CheckHeight(float value)
        {
            int firstVisibleLine = CalculateFirstLine(value);
            int d = firstVisibleLine - firstLine;

            // A jump longer than the window hides the whole current window and shows one starting
            // at the new line.
            if (Mathf.Abs(d) > maxRowsNumber)
            {
                for (int i = firstID; i <= lastID; i++)
                {
                    list[i].GetComponent<IDynamicList>().Invisible();
                }
                firstLine = firstVisibleLine;
                firstID = firstVisibleLine;
                lastID = firstVisibleLine;
                for (int i = firstVisibleLine; i < (maxRowsNumber + firstVisibleLine); i++)
                {
                    if (i >= list.Count)
                    {
                        break;
                    }
                    list[i].GetComponent<IDynamicList>().Visible();
                    lastID = i;
                }
            }
            else
            {
                Move(d);
            }
        }
        /// <summary>
        /// Same mapping as the scroll math above. Example: 100 items, rowsPerScreen 10 and v 0.25
        /// give 0.75 * 90 + 1 = 68.5, truncated to 68, minus 3 gives 65.
        /// </summary>
        public int CalculateFirstLine(float v)
        {
            int index;
            index = (int)(((1 - v) * (list.Count - rowsPerScreen)) + 1);
            int IDFromScrollBarPos = index - 3;
            if (IDFromScrollBarPos < 0)
            {
                IDFromScrollBarPos = 0;
            }
            else if (IDFromScrollBarPos + rowsPerScreen > list.Count)
            {
                IDFromScrollBarPos = list.Count - rowsPerScreen;
            }
            return IDFromScrollBarPos;
        }
        /// <summary>
        /// Keeps the number of shown items constant by hiding one end and showing the other on each
        /// step, stopping when the window reaches either end of the list.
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
                        if (lastID < list.Count - 1)
                        {
                            list[firstID].GetComponent<IDynamicList>().Invisible();
                            lastID++;
                            firstID++;
                            change++;
                            list[lastID].GetComponent<IDynamicList>().Visible();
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
                            list[lastID].GetComponent<IDynamicList>().Invisible();
                            lastID--;
                            firstID--;
                            change--;
                            list[firstID].GetComponent<IDynamicList>().Visible();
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
