/*
 * Keeps a scrolling GridContainer lazy: only a window of linesPerScreen + 2 lines of element
 * objects exists. As the scroll position changes, whole lines are recycled from one end of the
 * window to the other, and the layout padding grows to stand in for the lines scrolled past. Init
 * captures orientation and sizes, Set builds the window from initList, CheckHeight turns scroll
 * positions into line moves, and Clear undoes it all. With coroutinesMode on, moves are queued in
 * an LLCoObject, which works them off within a small time budget per frame and pads partial lines
 * with empty placeholders.
 */
using System;
using System.Collections.Generic;
using PELVIREX;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace PELVIREX
{
    //Used in GridContainer.cs
    public class LazyLoadingCtrl
    {
        //'Reinit mode' Constant
        public static bool reinitsMode = false;

        /// <summary>
        /// Init creates coObj only when this is true, and later methods use coObj whenever it is
        /// true.
        /// </summary>
        public static bool coroutinesMode = true;

        //Variables with get method
        private int lines;
        public int Lines {
            get { return lines; }
        }
        /// <summary>
        /// Lines visible along the scroll axis: Cols when scrolling horizontally, Rows otherwise.
        /// </summary>
        private int linesPerScreen;
        public int LinesPerScreen {
            get { return linesPerScreen; }
        }
        private int initListCount;
        public int InitListCount {
            get { return initListCount; }
        }
        private int firstLine;
        public int FirstLine {
            get { return firstLine; }
        }
        private int firstID;
        public int FirstID {
            get { return firstID; }
        }
        private int lastID;
        public int LastID {
            get { return lastID; }
        }
        /// <summary>
        /// The grid's own leading padding; UpdateHeight adds to it, and it is restored when the
        /// window returns to the start.
        /// </summary>
        private int startedPadding;
        public int StartedPadding {
            get { return startedPadding; }
        }
        private GridContainer gridContainer;
        public GridContainer GridContainerObject {
            get { return gridContainer; }
        }
        private bool enabled;
        public bool Enabled {
            get { return enabled; }
        }
        /// <summary>
        /// Pixels from one line to the next along the scroll axis (cell size plus spacing). Set
        /// fills it only when the list has items.
        /// </summary>
        private float delta;

        /// <summary>
        /// The live window in list order, with its first entry at firstID; slots past the list end
        /// hold null or hidden objects so the count stays fixed. The same list instance is shared
        /// with LLCoObject, so it is only emptied in place.
        /// </summary>
        private List<GameObject> currentElements = new List<GameObject>();
        public List<GameObject> Elements {
            get { return currentElements; }
        }

        //Coroutines
        private LLCoObject coObj;

        /// <summary>
        /// Set, Clear, RefreshContainerSize and ClearCurrentElements do nothing until Init has run.
        /// </summary>
        private bool initialized = false;
        public bool Initialized {
            get { return initialized; }
        }

        private bool horizontal;
        public bool Horizontal{
            get{return horizontal;}
        }

        //Funkcje:
        public void Init(GridContainer gridContainer)
        {
            // A second Init before Clear is ignored, so a new container or orientation takes
            // effect only after Clear.
            if(!initialized)
            {
                horizontal = gridContainer.horizontal;
                this.gridContainer = gridContainer;
                if(horizontal)
                {
                    // Horizontal scrolling advances column by column, so it counts Cols and moves
                    // the left padding; vertical scrolling uses Rows and the top padding.
                    linesPerScreen = gridContainer.Cols;
                    startedPadding = gridContainer.grid.padding.left;
                }
                else
                {
                    linesPerScreen = gridContainer.Rows;
                    startedPadding = gridContainer.grid.padding.top;
                }
                if(coroutinesMode)
                {coObj = new LLCoObject(this, currentElements);}
                else
                {coObj = null;}

                initialized = true;
            }
        }

        //Metoda do wywoływania w OnEnable
        public void Set(bool refreshMode = false, bool useCurrentElements = true)
        {
            if(initialized)
            {
                //Save 'current elements' in case of refreshMode (change grid with the same type)
                if(refreshMode)
                {
                    // reinitsMode cannot keep elements across a refresh, so after the warning it
                    // falls back to a full rebuild.
                    if(reinitsMode)
                    {
                        //Cannot use refreshMode in 'ReInit'
                        refreshMode = false;
                        Debug.LogWarning("Cannot Set as refresh with 'reinits mode' !");
                        ClearCurrentElements();
                    }
                    else
                    {
                        // The current normalized position along the scroll axis is handed over
                        // here and read back later in Set as savedPosition.
                        if(useCurrentElements)
                        {gridContainer.CreateTemporaryElements(currentElements, horizontal? gridContainer.content.parent.GetComponent<ScrollRect>().GetNormalizedPosX(): gridContainer.content.parent.GetComponent<ScrollRect>().GetNormalizedPosY());}
                        else
                        {
                            gridContainer.CreateTemporaryElements(null, horizontal? gridContainer.content.parent.GetComponent<ScrollRect>().GetNormalizedPosX(): gridContainer.content.parent.GetComponent<ScrollRect>().GetNormalizedPosY());
                            ClearCurrentElements();
                        }
                        // linesPerScreen takes the line count along the scroll, as Init sets it,
                        // since rows or columns may have changed since then.
                        linesPerScreen = (horizontal? gridContainer.Cols: gridContainer.Rows);
                    }
                }
                else
                {
                    //Clear current elements from the previous time
                    ClearCurrentElements();
                }

                //Coroutine object reCreation. Saved as currentElements.
                if(coroutinesMode && !reinitsMode && (horizontal? (gridContainer.Rows != linesPerScreen): (gridContainer.Cols != linesPerScreen)))
                {
                    // Clearing drops the old queue and destroys its placeholders. The new object
                    // gets placeholders for the current cells per line and is bound to the same
                    // currentElements list.
                    coObj.Clear();
                    coObj = new LLCoObject(this, currentElements);
                }

                initListCount = gridContainer.initList.Count;
                // Example: 25 items with 4 cells per line give ceil(6.25) = 7 lines.
                lines = Mathf.CeilToInt((float)initListCount / (horizontal? gridContainer.Rows: gridContainer.Cols));

                if(initListCount > 0)
                {
                    delta = (horizontal? gridContainer.grid.cellSize.x + gridContainer.grid.spacing.x: gridContainer.grid.cellSize.y + gridContainer.grid.spacing.y);

                    RectTransform cr = gridContainer.content.GetComponent<RectTransform>();
                    // Content length is one delta per line plus one extra spacing; with delta 110,
                    // 7 lines and spacing 10 that is 780. The cross axis keeps the content's
                    // current size.
                    cr.sizeDelta = horizontal ? new Vector2(delta * lines + gridContainer.grid.spacing.x, cr.rect.height) : new Vector2(cr.rect.width, delta * lines + gridContainer.grid.spacing.y); 

                    // Both values are last indices, not counts. With 3 lines per screen and 4
                    // cells per line the window ends at index 19, so lazy loading is enabled only
                    // for 21 or more items.
                    int onScreenElementsCnt = initListCount - 1;
                    int maxObjectsOnScreenCount = CountToLast();

                    enabled = maxObjectsOnScreenCount < onScreenElementsCnt;

                    //Start Lazy Loading by creating only desired count of objects
                    if(refreshMode && enabled)
                    {
                        // On refresh the window starts at the line matching the saved position.
                        // Entries past the list end are filled with null so the window keeps its
                        // full size.
                        firstLine = CalculateFirstLine((float)gridContainer.GetTemporaryObject());
                        firstID = firstLine * (horizontal? gridContainer.Rows: gridContainer.Cols);
                        lastID = firstID + maxObjectsOnScreenCount;
                        if(firstID < 0)
                        {firstID = 0;}

                        if(coroutinesMode)
                        {
                            coObj.firstID = firstID;
                            coObj.firstLine = firstLine;
                        }

                        UpdateHeight(firstLine);

                        for(int i = firstID; i <= lastID; i++)
                        {
                            if(i >= initListCount)
                            {currentElements.Add(null);}
                            else
                            {
                                GameObject e = gridContainer.InitElement(i);
                                currentElements.Add(e);
                            }
                        }
                    }
                    else
                    {
                        //Set the Beginning
                        if(horizontal)
                        {gridContainer.grid.padding.left = startedPadding;}
                        else
                        {gridContainer.grid.padding.top = startedPadding;}
                        cr.anchoredPosition = Vector2.zero;
                        firstID = 0;
                        firstLine = 0;

                        if(coroutinesMode)
                        {
                            coObj.firstLine = 0;
                            coObj.firstID = 0;
                        }

                        //Elements
                        if(enabled)
                        {
                            lastID = maxObjectsOnScreenCount;
                            for(int i = 0; i <= maxObjectsOnScreenCount; i++)
                            {
                                GameObject curEl = gridContainer.InitElement(i);
                                currentElements.Add(curEl);
                            }
                        }
                        else
                        {
                            lastID = onScreenElementsCnt;
                            for(int i = 0; i <= onScreenElementsCnt; i++)
                            {
                                GameObject curEl = gridContainer.InitElement(i);
                                currentElements.Add(curEl);
                            }
                        }
                    }
                }
                else
                {
                    ResetContainerSize();
                    enabled = false;
                }

                if(refreshMode)
                {
                    // The position saved at the start of Set is put back on the ScrollRect along
                    // the scroll axis, and the other axis is set to 0.
                    float savedPosition = (float)gridContainer.ClearTemporaryElements();
                    gridContainer.content.parent.GetComponent<ScrollRect>().normalizedPosition = horizontal ? new Vector2(savedPosition,0) : new Vector2(0, savedPosition);
                }
            }
            else
            {Debug.LogWarning("Lazy Loading that you want to use is not initialized!");}
        }

        /// <summary>
        /// Last index of a full window: linesPerScreen plus two spare lines, times cells per line,
        /// minus one. With 3 lines and 4 cells: (3 + 2) * 4 - 1 = 19.
        /// </summary>
        public int CountToLast()
        {
            return (linesPerScreen + 2) * (horizontal? gridContainer.Rows: gridContainer.Cols) - 1;
        }

        public GridContainer.PE Select(IGridElement element)
        {
            return new GridContainer.PE(element, currentElements, gridContainer);
        }

        /// <summary>
        /// Drops moves still queued in coroutine mode; elements already moved stay where they are.
        /// </summary>
        public void CoObjCancel()
        {
            if(coroutinesMode)
            {coObj.Cancel();}
        }

        /// <summary>
        /// Compares the first line for this scroll value with the current one, and Move shifts the
        /// window by up to that many lines, stopping at either end of the list. Only the lines
        /// actually moved are added to firstLine. In coroutine mode LLCoObject sets the padding
        /// after the queued elements move.
        /// </summary>
        public void CheckHeight(Vector2 value)
        {
            if(enabled)
            {
                int newFirstLine = CalculateFirstLine(horizontal? value.x: value.y);
                int move = (newFirstLine - firstLine);
                int move_cnt = Move(move);
                if(move_cnt != 0)
                {
                    firstLine += move_cnt;
                    if(!coroutinesMode)
                    {UpdateHeight(firstLine);}
                }
            }
        }

        /// <summary>
        /// Maps a normalized scroll value to the window's first line, one line before the first
        /// visible one, clamped to 0..lines - linesPerScreen. Vertical values are 1 at the top,
        /// hence 1 - v. Example, vertical, v = 0.5, 20 lines, 5 per screen: 0.5 * 15 = 7.5
        /// truncates to 7, so r = 8 and the result is 6.
        /// </summary>
        public int CalculateFirstLine(float v)
        {
            int r = (int)(((horizontal? v: 1f - v) * (lines - linesPerScreen))) + 1;
            int firstVisibleLine = r - 2;
            if(firstVisibleLine < 0)
            {firstVisibleLine = 0;}
            else if(firstVisibleLine + linesPerScreen > lines) //line end
            {firstVisibleLine = lines - LinesPerScreen;}
            return firstVisibleLine;
        }

        public void UpdateHeight(float firstVisibleLine)
        {
            if(horizontal)
            {gridContainer.grid.padding.left = (int)(firstVisibleLine * delta + startedPadding);}
            else
            {gridContainer.grid.padding.top = (int)(firstVisibleLine * delta + startedPadding);}
        }

        //Return moved lines count
        int Move(int move)
        {
            // Shifts the window one line per step, |move| steps in all. A step is skipped when
            // there is nothing beyond lastID (forward) or firstID is 0 (backward). Forward steps
            // take the next cells-per-line IDs, even past the list end; backward steps take the
            // previous ones, stopping at 0. In coroutine mode the IDs are only queued, but firstID
            // and lastID advance at once. Returns lines moved: positive forward, negative back.
            int cnt = 0;
            if(move != 0)
            {
                bool isForward = (move > 0);
                move = Mathf.Abs(move);
                for(int a = 1; a <= move; a++)
                {
                    //One line movement
                    int cellsPerLine = horizontal? gridContainer.Rows: gridContainer.Cols;
                    if(isForward && lastID < initListCount - 1)
                    {
                        int newID = lastID;
                        if(coroutinesMode)
                        {
                            for(int b = 1; b <= cellsPerLine; b++)
                            {
                                newID++;
                                coObj.AddToList(new LLDirection(newID, true));
                            }
                            coObj.MovingCoroutine();
                        }
                        else
                        {
                            for(int b = 1; b <= cellsPerLine; b++)
                            {
                                newID++;
                                MoveForward(newID);
                            }
                        }

                        newID = newID - lastID;
                        firstID += newID;
                        lastID += newID;
                        cnt++;
                    }
                    else if(!isForward && firstID > 0)
                    {
                        int newID = firstID;
                        if(coroutinesMode)
                        {
                            for(int b = 1; b <= cellsPerLine; b++)
                            {
                                newID--;
                                coObj.AddToList(new LLDirection(newID, false));
                                // Stops at ID 0 so a partial first line never asks for a negative
                                // index.
                                if(newID == 0)
                                {break;}
                            }
                            coObj.MovingCoroutine();
                        }
                        else
                        {
                            for(int b = 1; b <= cellsPerLine; b++)
                            {
                                newID--;
                                MoveBackward(newID);
                                if(newID == 0)
                                {break;}
                            }
                        }
                        newID = newID - firstID;
                        firstID += newID;
                        lastID += newID;
                        cnt--;
                    }
                }
            }
            return cnt;
        }

        /// <summary>
        /// Hides by adding a CanvasGroup with alpha 0 and no interaction; Show removes that group.
        /// </summary>
        void Hide(GameObject go)
        {
            if(go != null)
            {
                CanvasGroup cg = go.AddComponent<CanvasGroup>();
                cg.alpha = 0f;
                cg.interactable = false;
            }
        }

        void Show(GameObject go)
        {
            if(go != null)
            {
                CanvasGroup cg = go.GetComponent<CanvasGroup>();
                if(cg != null)
                {
                    cg.interactable = true;
                    // Destroy takes effect at the end of the frame, so interactable is set first
                    // to restore input at once.
                    GameObject.Destroy(cg);
                }
            }
        }

        //Life cicle of the object
        public void MoveForward(int newID)
        {
            // Recycles the front of the window to the back for item newID. Past the list end the
            // slot keeps the window size: reinitsMode hides the cleared object; otherwise it is
            // destroyed and a null takes its place. Inside the list, reinitsMode re-initialises
            // the object with initList[newID]; otherwise it is replaced by a fresh InitElement.
            // SetAsLastSibling keeps the layout's sibling order in step with the list.
            if(newID > initListCount - 1)
            {
                if(reinitsMode)
                {
                    GameObject curEl = currentElements[0];
                    currentElements.RemoveAt(0);

                    //Clear
                    IGridElement ige = curEl.GetComponent<IGridElement>();
                    ige.Clear();

                    Hide(curEl);
                    curEl.transform.SetAsLastSibling();

                    currentElements.Add(curEl);
                }
                else
                {
                    GameObject curEl = currentElements[0];
                    currentElements.RemoveAt(0);

                    //Clear
                    IGridElement ige = curEl.GetComponent<IGridElement>();
                    ige.Clear();
                    
                    GameObject.Destroy(curEl);
                    curEl = null;
                    currentElements.Add(curEl);
                }
            }
            else
            {
                if(reinitsMode)
                {
                    GameObject curEl = currentElements[0];
                    currentElements.RemoveAt(0);

                    //Clear
                    IGridElement ige = curEl.GetComponent<IGridElement>();
                    ige.Clear();

                    ige.Init(gridContainer.initList[newID], gridContainer, gridContainer.onClick);
                    curEl.transform.SetAsLastSibling();

                    currentElements.Add(curEl);
                }
                else
                {
                    GameObject curEl = currentElements[0];
                    currentElements.RemoveAt(0);

                    if(curEl != null)
                    {
                        //Clear
                        IGridElement ige = curEl.GetComponent<IGridElement>();
                        ige.Clear();
                        GameObject.Destroy(curEl);
                    }

                    curEl = gridContainer.InitElement(newID);
                    curEl.transform.SetAsLastSibling();

                    currentElements.Add(curEl);
                }
            }
        }
        /// <summary>
        /// Moves the last element to the front for item newID. In reinitsMode it is shown again,
        /// cleared and re-initialised. Otherwise it is destroyed, unless it is a null past-end
        /// slot, and a new element takes its place. Move only passes IDs from firstID - 1 down to
        /// 0.
        /// </summary>
        public void MoveBackward(int newID)
        {
            if(reinitsMode)
            {
                GameObject curEl = currentElements[currentElements.Count - 1];
                Show(curEl);
                currentElements.RemoveAt(currentElements.Count - 1);
          
                //Clear
                IGridElement ige = curEl.GetComponent<IGridElement>();
                ige.Clear();

                ige.Init(gridContainer.initList[newID], gridContainer, gridContainer.onClick);
                curEl.transform.SetAsFirstSibling();

                currentElements.Insert(0, curEl);
            }
            else
            {
                GameObject curEl = currentElements[currentElements.Count - 1];
                currentElements.RemoveAt(currentElements.Count - 1);

                if(curEl != null)
                {
                    //Clear
                    IGridElement ige = curEl.GetComponent<IGridElement>();
                    ige.Clear();
                    GameObject.Destroy(curEl);
                }

                curEl = gridContainer.InitElement(newID);
                curEl.transform.SetAsFirstSibling();

                currentElements.Insert(0, curEl);
            }
        }

        /// <summary>
        /// Tears the window down, and Init must run again afterwards. In coroutine mode firstLine
        /// is first taken from coObj, which holds the line actually applied, before coObj and its
        /// placeholders are cleared.
        /// </summary>
        public void Clear()
        {
            if(initialized)
            {
                if(coroutinesMode)
                {
                    firstLine = coObj.firstLine;
                    coObj.Clear();
                }
                ClearCurrentElements();
        
                //Back Begin
                if(horizontal)
                {gridContainer.grid.padding.left = startedPadding;}
                else
                {gridContainer.grid.padding.top = startedPadding;}

                enabled = false;
                initialized = false;

                ResetContainerSize();
            }
        }

        /// <summary>
        /// Frees the elements and the coroutine object's placeholders but keeps initialized and the
        /// sizes.
        /// </summary>
        public void ClearMemory()
        {
            if(coroutinesMode)
            {coObj.Clear();}
            ClearCurrentElements();
        }

        /// <summary>
        /// Makes the content the viewport's size and scrolls it back to its origin.
        /// </summary>
        public void ResetContainerSize()
        {
            //Container Size
            RectTransform cr = gridContainer.content.GetComponent<RectTransform>();
            RectTransform tcr = gridContainer.content.parent.GetComponent<RectTransform>();
            cr.sizeDelta = new Vector2(tcr.rect.width, tcr.rect.height);
            cr.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// Recomputes the content length from the last delta and lines, with the cross axis from
        /// the viewport; the window itself is not rebuilt.
        /// </summary>
        public void RefreshContainerSize()
        {
            if(initialized)
            {
                RectTransform cr = gridContainer.content.GetComponent<RectTransform>();
                RectTransform tcr = gridContainer.content.parent.GetComponent<RectTransform>();
                if(horizontal)
                {cr.sizeDelta = new Vector2(delta * lines + gridContainer.grid.spacing.x, tcr.rect.height);}
                else
                {cr.sizeDelta = new Vector2(tcr.rect.width, delta * lines + gridContainer.grid.spacing.y);}
            }
        } 

        /// <summary>
        /// Clears and destroys each live element from the back, empties the shared list in place,
        /// and cancels queued moves so none runs against the emptied window.
        /// </summary>
        public void ClearCurrentElements()
        {
            if(initialized)
            {
                for(int a = currentElements.Count - 1; a >= 0; a--)
                {
                    if(currentElements[a] != null)
                    {
                        IGridElement ige = currentElements[a].GetComponent<IGridElement>();
                        ige.Clear();
                        GameObject.Destroy(currentElements[a]);
                    }
                }
                currentElements.Clear();
                CoObjCancel();
            }
        }
    }

    //Class with direction to move lines and target ID
    public class LLDirection
    {
        /// <summary>
        /// ID of the item to bring in, and whether it enters at the back (true) or the front
        /// (false).
        /// </summary>
        public int id;
        public bool isForward;

        public LLDirection(int id, bool isForward)
        {
            this.id = id;
            this.isForward = isForward;
        }
    }

    //Used in LazyLoadingCtrl.cs
    //This class creates, loads and besides execute methods in a partial way.
    public class LLCoObject
    {
        /// <summary>
        /// Per-frame time budget in seconds (5 ms) for working off queued moves in MC.
        /// </summary>
        public static float frameTimeEdge = 0.005f;

        /// <summary>
        /// Holds MC's last result; MovingCoroutine starts a runner only when it is false.
        /// </summary>
        private bool moving = false;

        private List<LLDirection> listOfMoves = new List<LLDirection>();
        private LazyLoadingCtrl llc;
        private List<GameObject> currentElements;
        private Transform tmpParent;
        /// <summary>
        /// Empty placeholder cells, one fewer than the cells per line. EmptyCells puts them ahead
        /// of the elements to pad a partial first line; unused ones wait under tmpParent.
        /// </summary>
        private List<Transform> tmps = new List<Transform>();
        /// <summary>
        /// Window position as moves are actually applied; while moves are queued it can trail
        /// LazyLoadingCtrl's own values.
        /// </summary>
        public int firstLine, firstID;

        /// <summary>
        /// The placeholder count comes from the container's cells per line at construction time.
        /// </summary>
        public LLCoObject(LazyLoadingCtrl llc, List<GameObject> currentElements)
        {
            this.llc = llc;
            this.currentElements = currentElements;

            GameObject go = new GameObject("LLtemps");
            tmpParent = go.transform;

            int cnt = llc.Horizontal? llc.GridContainerObject.Rows: llc.GridContainerObject.Cols;
            for(int a = 0; a < cnt - 1; a++)
            {
                GameObject placeholderGo = new GameObject();
                placeholderGo.AddComponent<RectTransform>();
                var placeholder = placeholderGo.transform;

                tmps.Add(placeholder);
                placeholder.SetParent(tmpParent);
            }
        }

        public int CountList
        {
            get{return listOfMoves.Count;}
        }

        /// <summary>
        /// Drops the queue and destroys the placeholders and their holder. MC stops once tmpParent
        /// is gone.
        /// </summary>
        public void Clear()
        {
            Cancel();
            for(int a = tmps.Count - 1; a >= 0; a--)
            {GameObject.Destroy(tmps[a].gameObject);}
            tmps.Clear();

            if(tmpParent != null)
            {GameObject.Destroy(tmpParent.gameObject);}
        }

        public void Cancel()
        {
            listOfMoves.Clear();
        }

        /// <summary>
        /// Moves firstID % cells-per-line placeholders into the content as first siblings and
        /// returns the rest to tmpParent. With 4 columns and firstID 6, two placeholders lead, so
        /// item 6 sits in the third cell.
        /// </summary>
        public void EmptyCells()
        {
            int lineID = (firstID % (llc.Horizontal? llc.GridContainerObject.Rows: llc.GridContainerObject.Cols));
            int a = 0; //First
            for(; a < lineID; a++)
            {
                tmps[a].SetParent(llc.GridContainerObject.content);
                tmps[a].SetAsFirstSibling();
            }
            for(; a < tmps.Count; a++)
            {
                tmps[a].SetParent(tmpParent);
            }
        }

        private void UpdateHeight()
        {
            firstLine = (int)((float)firstID / (llc.Horizontal? llc.GridContainerObject.Rows: llc.GridContainerObject.Cols));
            llc.UpdateHeight(firstLine);
        }

        public void MovingCoroutine()
        {
            if(!moving)
            {CommonManager.Coroutine(MC, null);}
        }

        /// <summary>
        /// Queues one move. A move opposite to the last queued one cancels it instead of being
        /// added, so scrolling back and forth leaves no work behind. Past a window's worth
        /// (CountToLast() + 1), the oldest extra entries are dropped and only their ±1 on firstID
        /// is kept; with a window of 20 and 22 queued, the 2 oldest go.
        /// </summary>
        public void AddToList(LLDirection ld)
        {
            if(listOfMoves.Count > 0)
            {
                if(ld.isForward != listOfMoves[listOfMoves.Count - 1].isForward)
                {
                    listOfMoves.RemoveAt(listOfMoves.Count - 1);
                    return;
                }

                int maxMovesCount = llc.CountToLast() + 1;
                if(listOfMoves.Count > maxMovesCount)
                {
                    for(int a = 0; a < listOfMoves.Count - maxMovesCount; a++)
                    {
                        firstID += (listOfMoves[a].isForward? 1: -1);
                    }
                    listOfMoves.RemoveRange(0, listOfMoves.Count - maxMovesCount);
                }
            }

            listOfMoves.Add(ld);
        }

        /// <summary>
        /// Works off queued moves oldest first until the queue is empty, the controller is disabled
        /// or frameTimeEdge has passed. EmptyCells runs after each move, and the padding is set
        /// once at the end. Returns true if it did work this call; moving takes the same value.
        /// </summary>
        private bool MC()
        {
            if(listOfMoves.Count > 0 && llc.Enabled && tmpParent != null)
            {
                float timeStart = Time.realtimeSinceStartup;
                do{
                    LLDirection ld = listOfMoves[0];
                    listOfMoves.RemoveAt(0);

                    if(ld.isForward)
                        {firstID++; llc.MoveForward(ld.id);EmptyCells();}
                    else
                        {firstID--; llc.MoveBackward(ld.id);EmptyCells();}

                    //END 'WHILE'
                }while(listOfMoves.Count > 0 && llc.Enabled && (Time.realtimeSinceStartup - timeStart < frameTimeEdge));

                UpdateHeight();
                moving = true;
            }
            else//END 'IF'
            {moving = false;}

            return moving;
        }
    }
}
