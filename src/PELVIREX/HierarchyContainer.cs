using UnityEngine;
using System.Collections.Generic;
using PELVIREX;
using UnityEngine.UI;
using System.Collections;
using System.Linq;
using System;
using System.Runtime.CompilerServices;

namespace PELVIREX
{
    /// <summary>
    /// Virtualized tree list: currentInitList and levels hold one entry per expanded node in
    /// display order, while rowsList holds only the rows on screen plus a few spare, which get
    /// reused as the view scrolls.
    /// </summary>
    public class HierarchyContainer : MonoBehaviour
    {
        /// <summary>
        /// Prefab that will be instantated for each displayed element of hierarchy(folders and files).
        /// It must contain script HierarchyContainerRow and some content for HierarchyContainerElement.
        /// </summary>
        [SerializeField]
        public GameObject rowPrefab;
        /// <summary>
        /// Prefab that will be instantated as content in HierarchyContainerElement.
        /// It must contain script HierarchyContainerElement.
        /// </summary>
        public GameObject elementPrefab;
        [HideInInspector]
        public GameObject textpanelPrefab;
        /// <summary>
        /// content
        /// </summary>
        public Transform content;
        private GameObject defaultElementPrefab;
        public GameObject scrollbarVertical;
        /// <summary>
        /// calculated number of element rows that could be visible in frame at once
        /// </summary>
        [HideInInspector]
        public int rowsPerScreen;
        /// <summary>
        /// Initialazed from Json.
        /// </summary>
        [HideInInspector]
        public bool jsonMode;
        [HideInInspector]
        public bool createdInRuntime;
        /// <summary>
        /// Left point of left triangle.
        /// *----
        /// -    -
        /// *----
        /// </summary>
        [SerializeField]
        public Sprite closed;
        /// <summary>
        /// Bottom point of left triangle.
        /// -----
        /// !    $
        /// *----
        /// </summary>
        [SerializeField]
        public Sprite opened;
        /// <summary>
        /// atomic element without any children. 
        /// </summary>
        [SerializeField]
        public Sprite leaf;

        [HideInInspector]
        public float levelSpacing = 10;
        [HideInInspector]
        public int maxRowsNumber = 20;

        private List<int> levels = new List<int>();
        private List<GameObject> rowsList = new List<GameObject>();

        /// <summary>
        /// Uses for store openeed folders. 
        /// </summary>
        public HashSet<int> openedDictionary = new HashSet<int>();
        /// <summary>
        /// List of loading objects.
        /// </summary>
        
        private List<object> currentInitList;
        /// <summary>
        /// currentInitList for miltiple purposes.
        /// </summary>
        public List<object> CurrentInitList { get { return currentInitList; } }

        /// <summary>
        /// Filter function. Gets list of initial objects, and sorting and filtering them according to pattern
        /// </summary>
        public delegate List<object> ReturnInits_ObjMethod(List<object> objects);
         /// <summary>
        /// Uses for passing filter from some list of objects.
        /// </summary>
        private ReturnInits_ObjMethod initsFilter;
        /// <summary>
        /// Filter function. Gets list of initial objects, and sorting and filtering them according to pattern
        /// </summary>
        public ReturnInits_ObjMethod InitsGenerator { get { return initsFilter; } }

        /// <summary>
        /// Method, that will be raised on element button click
        /// </summary>
        private ObjectMethod onClick;
        /// <summary>
        /// Method, that will be raised on element button click
        /// </summary>
        public ObjectMethod OnClick { get { return onClick; } }

        /// <summary>
        /// Height of one row with default padding.
        /// </summary>
        private float delta;
        /// <summary>
        /// Holds all rows for parent object. Sets outside
        /// </summary>
        public VerticalLayoutGroup layout;
        /// <summary>
        /// Initial vertical padding from container parent.
        /// </summary>
        private float startedPadding;

        /// <summary>
        /// Loads the container prefab from Resources and marks it as built at runtime; the caller
        /// still has to parent it and call Init.
        /// </summary>
        public static HierarchyContainer Create()
        {
            GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/HierarchyContainer"));
            HierarchyContainer h = go.GetComponent<HierarchyContainer>();
            h.createdInRuntime = true;
            return h;
        }

        bool initialized = false;

        /// <summary>
        /// Init from Json
        /// <param name="json">Json object.</param>
        /// <para name="autocompleteIds">If true ids in Json will be completed.</para>
        /// </summary>
        public void Init(JSONObject json, bool autocompleteIds = true, ObjectMethod onClick = null, GameObject elementPrefab = null, ReturnInits_ObjMethod InitsGenerator = null)
        {
            // initialized is never set to true in the code shown, so jsonMode is set to true on
            // every call.
            if (!initialized)
            {
                jsonMode = true;
            }
            // Ids get renumbered depth-first from 0 across the whole tree, so ids already in the
            // JSON are replaced and each node ends up with a unique id.
            int count = CompleteIds(json);
            Debug.Log("Number of rows = " + count);
            // Only the root's direct children are shown at first; deeper nodes are added as their
            // folders open.
            Init(GetInitObjectChildren(json), onClick, elementPrefab, InitsGenerator);
        }

        /// <summary>
        /// Init HierarchyContainter, uses once at the begining of work.
        /// </summary>
        /// <param name="initList">List of all possible console objects.</param>
        /// <param name="onClick">Buttons callback for leaf element.</param>
        /// <param name="elementPrefab">Not used.</param>
        /// <param name="InitsFilter"> Filter function. Gets list of initial objects, and sorting and filtering them.</param>
        public void Init (List<object> initList, ObjectMethod onClick = null, GameObject elementPrefab = null, ReturnInits_ObjMethod InitsFilter = null)
        {
            // Every top-level entry starts at level 0, so levels stays index-aligned with
            // currentInitList.
            if (!initialized)
            {
                this.initsFilter = InitsFilter;
                this.onClick = onClick;
                startedPadding = layout.padding.top;
                currentInitList = initList;
                for (int i = 0; i < currentInitList.Count; i++)
                {
                    levels.Add(0);
                }

                // delta is the height of one row plus layout spacing, and all padding and scroll
                // math is in units of delta. Example: a 30-unit row with spacing 5 gives a delta
                // of 35.
                delta = rowPrefab.GetComponent<RectTransform>().sizeDelta.y + layout.spacing;

                RectTransform contentParentRt = content.parent.GetComponent<RectTransform>();
                // Rows that fit in the viewport, rounded up. A 400-unit viewport with a delta of
                // 35 gives 12; three extra rows are kept as a scroll buffer.
                rowsPerScreen = Mathf.CeilToInt(contentParentRt.rect.height / delta);
                maxRowsNumber = rowsPerScreen + 3;
                firstLine = 0;
                firstID = 0;
                lastID = 0;
                Refresh();
            }
        }

        /// <summary>
        /// Clear all without destroing container.
        /// </summary>
        public void Clear()
        {
            layout.padding.top = (int)startedPadding;
            initialized = false;
            jsonMode = false;
            levels.Clear();
            openedDictionary.Clear();
            for (int i = 0; i < rowsList.Count; i++)
            {
                rowsList[i].GetComponent<HierarchyContainerRow>().Destroy();
            }
            rowsList.Clear();
        }

        /// <summary>
        /// Clear all with destroing container.
        /// </summary>
        public void ClearAndDestroy()
        {
            Clear();
            Destroy(gameObject);
        }

        bool refreshing = false;
        /// <summary>
        /// Refreshes container on next frame.
        /// </summary>
        public void Refresh()
        {
            if (!refreshing)
            {
                refreshing = true;
                StartCoroutine(RefreshCo());
            }
        }

        /// <summary>
        /// Recreate objects in list according to last opened folder. 
        /// </summary>
        private IEnumerator RefreshCo()
        {
            // Waits for the end of the frame so that several Open or Close calls in the same frame
            // lead to a single rebuild.
            yield return new WaitForEndOfFrame();
            int rowPos = 0;
            // Reuses existing row objects first, and creates new ones only until maxRowsNumber is
            // reached.
            for (int i = firstID; i < currentInitList.Count; i++)
            {
                if (rowPos < rowsList.Count)
                {
                    ReinitRow(currentInitList[i], rowPos, levels[i], rowPos);
                    rowPos++;
                }
                else if (rowPos < maxRowsNumber)
                {
                    InitRow(currentInitList[i], rowPos, levels[i]);
                    rowPos++;
                }
                else
                {
                    break;
                }
            }
            lastID = firstID + rowPos - 1;

            // After a collapse near the end of the list, spare rows are filled by stepping firstID
            // back, so the window stays full. Only at the top of the list are rows destroyed.
            if (rowPos < maxRowsNumber)
            {
                for (int i = (rowsList.Count - 1) ; i >= rowPos; i--)
                {
                    if (firstID != 0)
                    {
                        firstID--;
                        ReinitRow(currentInitList[firstID], 0, levels[firstID], true);
                    }
                    else
                    {
                        // Rows moved to the top shifted the spare rows, which stay at the end.
                        Destroy(rowsList[rowsList.Count - 1]);
                        rowsList.RemoveAt(rowsList.Count - 1);
                    }
                }
            }
            RefreshContainerSize();
            if (rowsList.Count > 0)
            {
                // firstLine is taken from the data index of the first row on screen, so the top
                // padding matches the rows that are actually shown.
                firstLine = FindMyInitPos(GetInitObjectID(rowsList[0].GetComponent<HierarchyContainerRow>().Element.initObject));
            }
            else 
            {
                firstLine = 0;
            }
            UpdateHeight(firstLine);
            // Thumb size is the viewport height as a fraction of the full virtual content height.
            scrollbarVertical.GetComponent<Scrollbar>().size = GetComponent<RectTransform>().rect.height / content.GetComponent<RectTransform>().rect.height;
            refreshing = false;
        }

        /// <summary>
        /// Returns index of row in visible rows list.
        /// </summary>
        public int FindMyRowPos(GameObject go)
        {
            return rowsList.FindIndex(x => x == go);
        }

        /// <summary>
        /// Returns index on current files list.
        /// </summary>
        public int FindMyInitPos(int id)
        {
            return currentInitList.FindIndex(x => GetInitObjectID(x) == id);
        }

        /// <summary>
        /// Initialize one row in HierarchyContainer.
        /// </summary>
        /// <param name="obj">HierarchyObject or JSONObject with initial data</param>
        public void InitRow(object obj, int rowPos, int rowLvl)
        {
            // The sibling index must match the index in rowsList, because VerticalLayoutGroup
            // positions children by sibling order.
            GameObject go = Instantiate(rowPrefab);
            go.transform.SetParent(content);
            go.transform.SetSiblingIndex(rowPos);
            rowsList.Insert(rowPos, go);
            go.GetComponent<HierarchyContainerRow>().Init(this, obj, rowLvl);
            go.SetActive(true);
            go.transform.localScale = Vector3.one;
            go.GetComponent<RectTransform>().sizeDelta = rowPrefab.GetComponent<RectTransform>().sizeDelta;
        }

        /// <summary>
        /// Reinitialize one row in HierarchyContainer.
        /// </summary>
        /// <param name="obj">HierarchyObject with initial data</param>
        public void ReinitRow(object obj, int rowPos, int rowLvl, bool getLast = true)
        {
            GameObject go;
            if (getLast)
            {
                go = rowsList[rowsList.Count - 1];
                rowsList.RemoveAt(rowsList.Count - 1);
            }
            else
            {
                go = rowsList[0];
                rowsList.RemoveAt(0);
            }

            rowsList.Insert(rowPos, go);
            go.transform.SetSiblingIndex(rowPos);
            go.GetComponent<HierarchyContainerRow>().Init(this, obj, rowLvl);
        }
        /// <summary>
        /// Reuses the object at oldPos in place. RefreshCo calls this with rowPos equal to oldPos,
        /// so rows are rebound without being reordered.
        /// </summary>
        public void ReinitRow(object obj, int rowPos, int rowLvl, int oldPos)
        {
            GameObject go = rowsList[oldPos];
            rowsList.RemoveAt(oldPos);
            rowsList.Insert(rowPos, go);
            go.transform.SetSiblingIndex(rowPos);
            go.GetComponent<HierarchyContainerRow>().Init(this, obj, rowLvl);
        }

        /// <summary>
        /// Increase number of elements in visible list. Inserts rows after opened one.
        /// </summary>
        /// <param name="row">Row that was opened.</param>
        public void InsertRows(HierarchyContainerRow row)
        {
            // Children are inserted right after the opened node, one level deeper. The filter, if
            // set, applies only to this directly opened level.
            int index = FindMyInitPos(GetInitObjectID(row.Element.initObject));
            List<object> childrenList;
            if (jsonMode)
            {
                if (initsFilter != null)
                {
                    childrenList = initsFilter(GetInitObjectChildrenFromJson(row.Element.initObject));
                }
                else
                {
                    childrenList = GetInitObjectChildrenFromJson(row.Element.initObject);
                }
            }
            else
            {
                if (initsFilter != null)
                {
                    childrenList = initsFilter((row.Element.initObject as IInitData).GetChildrenInits(true));
                }
                else
                {
                    childrenList = (row.Element.initObject as IInitData).GetChildrenInits(true);
                }
            }
            int pos = index + 1;
            InsertRows(pos, childrenList, row.Level + 1);
            Refresh();
        }

        /// <summary>
        /// Adds new rows. Checks what row should be opened
        /// </summary>
        private void InsertRows (int index, List<object> initList, int rowLevel)
        {
            levels.InsertRange(index, GenerateIntList(rowLevel, initList.Count));
            currentInitList.InsertRange(index, initList);
            // Goes backwards so that inserting a previously opened child's subtree does not shift
            // the positions still to be processed, keeping index + i + 1 correct.
            for (int i = (initList.Count - 1); i >= 0; i--)
            {
                if (openedDictionary.Contains(GetInitObjectID(initList[i])))
                {
                    InsertRows(index + i + 1, GetInitObjectChildren(initList[i]), rowLevel + 1);
                }
            }
        }

        /// <summary>
        /// Removes rows.
        /// </summary>
        public void RemoveRows(HierarchyContainerRow row)
        {
            int index = FindMyInitPos(GetInitObjectID(row.Element.initObject));
            // Removes the direct children, then keeps removing every following entry whose level
            // is deeper than the row's, which covers nested open subtrees.
            int destroyCount = row.Children.Count;
            for (int i = (index + 1 + destroyCount); i < currentInitList.Count; i++)
            {
                if (row.Level < levels[i])
                {
                    destroyCount++;
                }
                else
                {
                    break;
                }
            }
            levels.RemoveRange(index + 1, destroyCount);
            currentInitList.RemoveRange(index + 1, destroyCount);
            Refresh();
        }

        /// <summary>
        /// Resized container for right scrolling
        /// </summary>
        public void RefreshContainerSize()
        {
            RectTransform rt = content.GetComponent<RectTransform>();
            RectTransform parentRt = content.parent.GetComponent<RectTransform>();
            // Content height covers every expanded node, even those without a row object, so the
            // scroll range matches the whole list.
            rt.sizeDelta = new Vector2(parentRt.sizeDelta.x, delta * currentInitList.Count + layout.spacing);
        }

        /// <summary>
        /// Changing hight of top padding for scrolling.
        /// </summary>
        public void CheckHeight (Vector2 value)
        {
            // Scroll events that arrive during a pending rebuild are ignored, so the window
            // indices do not change in the middle of a refresh.
            if (!refreshing)
            {
                int firstVisibleLine = CalculateFirstLine(value.y);
                Move(firstVisibleLine - firstLine);
            }
        }

        /// <summary>
        /// Returns index of first visible line that should be when we hold scroll on value.
        /// </summary>
        public int CalculateFirstLine(float v)
        {
            int index;
            // Scroll value 1 is the top and 0 the bottom. The result is moved back 3 rows for the
            // buffer and clamped. Example: 100 entries, 12 per screen, v = 0.5 gives 45, so line
            // 42.
            index = (int)(((1 - v) * (currentInitList.Count - rowsPerScreen)) + 1);
            int IDFromScrollBarPos = index - 3;
            if (IDFromScrollBarPos < 0)
            {
                IDFromScrollBarPos = 0;
            }
            else if (IDFromScrollBarPos + rowsPerScreen > currentInitList.Count)
            {
                // Can go negative when there are fewer entries than rowsPerScreen.
                IDFromScrollBarPos = currentInitList.Count - rowsPerScreen;
            }
            return IDFromScrollBarPos;
        }

        /// <summary>
        /// Changes top padding to specific value.
        /// </summary>
        public void UpdateHeight (float firstVisibleLine)
        {
            // The rows above the window are simulated by top padding, so the rows on screen sit at
            // their scroll position.
            layout.padding.top = (int)(firstVisibleLine * delta + startedPadding);
        }

        private int firstLine;
        private int firstID;
        private int lastID;
        /// <summary>
        /// Right scrolling reinitializes specific number of rows.
        /// (number could be negative) 
        /// </summary>
        private void Move(int moved)
        {
            // Shifts the window one row at a time, recycling the row at the opposite end, and
            // stops at either end of the data.
            int change = 0;
            if (moved != 0)
            {
                if (moved > 0)
                {
                    for (int i = 0; i < moved; i++)
                    {
                        if (lastID < currentInitList.Count - 1)
                        {
                            lastID++;
                            firstID++;
                            change++;
                            ReinitRow(currentInitList[lastID], rowsList.Count - 1, levels[lastID], false);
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
                            lastID--;
                            firstID--;
                            change--;
                            ReinitRow(currentInitList[firstID], 0, levels[firstID], true);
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
                UpdateHeight(firstLine);
            }
        }

        /// <summary>
        /// Generates list of integer with own size
        /// </summary>
        private List<int> GenerateIntList (int value, int length)
        {
            List<int> list = new List<int>();
            // Sets the capacity up front so AddRange does not have to grow the list.
            if (length > list.Capacity)
            {
                list.Capacity = length;
            }
            list.AddRange(Enumerable.Repeat<int>(value, length));
            return list;
        }

        /// <summary>
        /// Returns initial object id. uses for Json initial type and own init types.
        /// </summary>
        public int GetInitObjectID(object o)
        {
            if (jsonMode)
            {
                // In JSON mode every node must have a numeric "id" field; CompleteIds guarantees
                // this.
                return (int)(o as JSONObject)["id"].n;
            }
            return (o as IInitData).GetID();
        }

        /// <summary>
        /// Returns children init objects. uses for Json initial type and own init types.
        /// </summary>
        public List<object> GetInitObjectChildren(object o)
        {
            if (jsonMode)
            {
                return GetInitObjectChildrenFromJson(o);
            }
            return (o as IInitData).GetChildrenInits(true);
        }

        /// <summary>
        /// Finds all nodes without ids and completes them.
        /// <param name="startID">Id that propose for node without id.</param>
        /// </summary>
        int CompleteIds(JSONObject json, int startID = 0)
        {
            // Null children are skipped and do not get an id.
            if (json["children"] != null && json["children"].list != null)
            {
                List<JSONObject> childrenList = json["children"].list;
                for (int i = 0; i < childrenList.Count; i++)
                {
                    if (childrenList[i] != null)
                    {
                        childrenList[i].AddField("id", startID++);
                        startID = CompleteIds(childrenList[i], startID);
                    }
                }
            }
            return startID;
        }
        /// <summary>
        /// Returns children init objects (uses only for Json initial type)
        /// </summary>
        public List<object> GetInitObjectChildrenFromJson(object o)
        {
            // Missing or non-list "children" gives an empty list, and null entries are dropped.
            if ((o as JSONObject)["children"] != null && ((o as JSONObject)["children"]).list != null)
            {
                List<JSONObject> objects = (o as JSONObject)["children"].list;
                List<object> array = new List<object>(objects.Count);
                for (int i = 0; i < objects.Count; i++)
                {
                    if (objects[i] != null)
                    {
                        array.Add(objects[i]);
                    }
                }
                return array;
            }
            return new List<object>();
        }

        /// <summary>
        /// Returns name of object. uses for Json initial type and own init types.
        /// </summary>
        public string GetInitObjectName(object o)
        {
            if (jsonMode)
            {
                return (o as JSONObject)["name"].str;
            }
            return (o as IInitData).GetName();
        }
    }
}
