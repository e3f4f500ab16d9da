/*
 * A Unity UI grid that shows a list of objects, either one page at a time with numbered page
 * buttons or as one scrolling list, and supports hierarchical navigation with a back stack. Init
 * or Change asks the generator delegate for the objects under an ID and stores them in initList.
 * RefreshParameters sizes the cells and rebuilds the page buttons, and SetPage then creates or
 * reuses one element GameObject per visible item. Rows, columns, pagination style and sorting key
 * are kept in the parameters dictionary, loaded per grid name from persistent storage and saved
 * back whenever the layout is forcibly reloaded. The nested PE class keeps a grid slot held by an
 * invisible copy while the real element is taken out of the layout.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Events;
using System.IO;
using UnityEngine.EventSystems;

namespace PELVIREX
{
    public class GridContainer : MonoBehaviour
    {
        //sorting function must be choosed before using init method
        public delegate List<object> ReturnInits_IntMethod(int i);
        public delegate bool ReturnBoolMethod();
        public delegate string ReturnString_IntMethod(int i);

        /// <summary>
        /// Passed with this grid's ScrollRect to GCScrollHelper.Level whenever a scroll style is
        /// prepared.
        /// </summary>
        public int order;
        /// <summary>
        /// Shown only when the root ID produces an empty list; it is re-evaluated each time
        /// initList is regenerated.
        /// </summary>
        public GameObject placeholder;
        /// <summary>
        /// Page number buttons created by SetButtons, one per page, in page order, so index i is
        /// page i + 1.
        /// </summary>
        public List<Button> buttons = new List<Button>();
        /// <summary>
        /// The subset of page buttons made active by showBtns; it is hidden and cleared on the next
        /// call.
        /// </summary>
        public List<GameObject> showedButtons = new List<GameObject>();
        /// <summary>
        /// Element objects currently laid out in paged mode, in initList order; entries may become
        /// null after Destroy.
        /// </summary>
        private List<GameObject> currentElements = new List<GameObject>();
        /// <summary>
        /// Elements from the previous page, keyed by IGridElement ID, waiting for InitElement to
        /// reuse them during a refresh.
        /// </summary>
        private Dictionary<int, GameObject> tempElements = new Dictionary<int, GameObject>();
        public GameObject elementPrefab;
        /// <summary>
        /// Remembers the inspector-assigned prefab the first time Init runs, so a later Init
        /// without a prefab argument can restore it.
        /// </summary>
        private GameObject defaultElementPrefab;
        public GameObject numberPrefab;
        public float panelSize = 40;
        public float scrollbarSize = 40;
        public GameObject backBtnAsElement;
        public GameObject backBtn;
        public float backBtnSize = 40;
        public GameObject scrollbarVertical;
        public GameObject scrollbarHorizontal;
        public List<object> initList;
        public Transform content;
        public GameObject buttonsPanel;
        public Transform numbersParent;
        public GameObject dotsA;
        public GameObject dotsB;
        public Button prev;
        public Button next;

        private int currentPage = 1;
        [HideInInspector]
        public GridLayoutGroup grid;
        /// <summary>
        /// Maps a sorting key stored in parameters to a generator; Init always overwrites the
        /// "none" entry with the generator it is given.
        /// </summary>
        public Dictionary<string, ReturnInits_IntMethod> SortingFunctions = new Dictionary<string, ReturnInits_IntMethod>();
        public int minCols = 2;
        public int maxCols = 12;
        /// <summary>
        /// Allowed width-to-height ratio of a cell: x is the narrowest, y the widest; their average
        /// decides the column count.
        /// </summary>
        private Vector2 cellProportionBetween = new Vector2(.9f, 2);
        /// <summary>
        /// Grid padding copied in Init, stored in the order top, right, bottom, left.
        /// </summary>
        private float[] padding = new float[4] { 0, 0, 0, 0 };
        /// <summary>
        /// Navigation stack: each entry records the ID that was left and the ID that was opened, so
        /// going back can return to the page or scroll position showing that child.
        /// </summary>
        List<BackParams> backwards = new List<BackParams>();
        public UnityEvent OnContainerChange = new UnityEvent();
        public UnityEvent OnBackEvent = new UnityEvent();


        /// <summary>
        /// Persisted settings with the keys rowsNumber, colsNumber, style (the enum as an integer)
        /// and sorting, all stored as strings.
        /// </summary>
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        public PE protectedElement;

        /// <summary>
        /// Arbitrary caller object stored by CreateTemporaryElements and handed back by
        /// ClearTemporaryElements.
        /// </summary>
        private object tempObject;

        public enum PaginationStyle { nearPagesOnly, dots, last_n_first, scroll, none, scrollWithBar }
        /// <summary>
        /// In scroll styles the lazy loader owns the live elements, so this returns its list
        /// instead of currentElements.
        /// </summary>
        public List<GameObject> Elements { get { if (lazyLoading != null) return lazyLoading.Elements; else return currentElements; } }
        public int CurrentPage { get { return currentPage; } }
        public int PagesQuantity { get { return pagesQuantity; } }

        /// <summary>
        /// Items per page, rows times cols; in paged mode one of those cells goes to
        /// backBtnAsElement while it is active.
        /// </summary>
        private int perPage;
        private LazyLoadingCtrl lazyLoading;
        public Vector2 CellProportionBetween { get => cellProportionBetween; set => cellProportionBetween = value; }
        public ScrollRect Scroll { get => scroll; }
        public int Rows { get => rows; }
        public int Cols { get => cols; }
        public string GridName { get { return gridName; } }

        private int pagesQuantity;
        private RectTransform scrollRectRT;
        private ScrollRect scroll;
        /// <summary>
        /// Width of the page button window, kept in Init from showNumsAtOnce.
        /// </summary>
        private int numsAtOnce;
        private PaginationStyle paginationStyle;

        public bool forceStyle;
        private EventSystem eventsystem;

        int rows;
        int cols;
        /// <summary>
        /// One step in the back stack: the ID that was shown before and the child ID that was
        /// opened from it.
        /// </summary>
        public class BackParams
        {
            public int parentID;
            public int childID;

            public BackParams(int parentID, int childID)
            {
                this.parentID = parentID;
                this.childID = childID;
            }
        }

        private Vector2 spacing;
        private ReturnInits_IntMethod ObjectsListGenerator;
        private ReturnString_IntMethod NameGetter;
        private bool disableBtnsIfNotUsing;
        [HideInInspector]
        public ObjectMethod onClick;
        /// <summary>
        /// Placeholder visibility is tied to this ID: the placeholder appears only when this ID
        /// produces no objects.
        /// </summary>
        private int rootID;
        /// <summary>
        /// ID whose objects are in initList; ClearBackwards resets it to 0.
        /// </summary>
        private int currentID;
        private bool backEnabled = false;
        private string gridName;
        private string settingsPath;

        public bool horizontal = false;
        public bool paginStyleNoEditable = false;

        /// <summary>
        /// Does a full setup only the first time or when forceInit is set; otherwise it only
        /// refreshes at the current page. The order matters: Clear runs before gridName is
        /// assigned, LoadParameters may override rows, cols and style before PrepareStyle applies
        /// the style, and the "none" sorting entry is registered before the stored sorting key is
        /// looked up.
        /// </summary>
        public void Init(string gridName,
            ReturnInits_IntMethod ObjectsListGenerator,
            int startID,
            int rowsNumber,
            int collsNumber,
            Vector2 spacing,
            ObjectMethod onClick,
            int rootID = 0,
            bool backEnabled = false,
            GameObject elementPrefab = null,
            PaginationStyle paginStyle = PaginationStyle.last_n_first,
            bool disableButtonsIfNotUsing = true,
            bool forceInit = false,
            int showNumsAtOnce = 8)
        {
            if (forceInit || string.IsNullOrEmpty(this.gridName))
            {
                // gridName is still the previous one here, so the old scroll registration under
                // that name is removed.
                Clear();

                grid = content.GetComponent<GridLayoutGroup>();

                scrollRectRT = content.parent.GetComponent<RectTransform>();
                scroll = scrollRectRT.GetComponent<ScrollRect>();
                // Horizontal grids fill column by column with a fixed row count and scroll
                // sideways; vertical grids fill row by row with a fixed column count and scroll up
                // and down.
                if (horizontal)
                {
                    grid.startAxis = GridLayoutGroup.Axis.Vertical;
                    grid.constraint = GridLayoutGroup.Constraint.FixedRowCount;
                    ScrollRect SR = scrollRectRT.GetComponent<ScrollRect>();
                    SR.horizontal = true;
                    SR.vertical = false;
                }
                else
                {
                    grid.startAxis = GridLayoutGroup.Axis.Horizontal;
                    grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                    ScrollRect SR = scrollRectRT.GetComponent<ScrollRect>();
                    SR.horizontal = false;
                    SR.vertical = true;
                }
                this.gridName = gridName;

                paginationStyle = paginStyle;
                // Padding is captured once here; later size calculations read these copies, not
                // the live GridLayoutGroup values.
                padding[0] = grid.padding.top;
                padding[1] = grid.padding.right;
                padding[2] = grid.padding.bottom;
                padding[3] = grid.padding.left;

                rows = rowsNumber;
                cols = collsNumber;

                bool stylesLoadedFromFile = LoadParameters();//containing style whith rows, cols.

                PrepareStyle(paginationStyle);

                SortingFunctions["none"] = ObjectsListGenerator;
                // LoadParameters leaves the key at "none" unless SortingFunctions already holds a
                // generator for the stored key.
                this.ObjectsListGenerator = SortingFunctions[parameters["sorting"]];

                this.spacing = spacing;
                this.currentID = startID;
                this.rootID = rootID;
                // An elementPrefab argument applies only to this Init; when it is null the grid
                // falls back to the prefab set in the inspector.
                if (defaultElementPrefab == null) defaultElementPrefab = this.elementPrefab;
                if (elementPrefab != null) this.elementPrefab = elementPrefab;
                else this.elementPrefab = defaultElementPrefab;
                if (this.elementPrefab == null) Debug.LogError("There is no prefab for container elements. Set it in 'Initialize' method as 'elementPrefab'.");
                this.disableBtnsIfNotUsing = disableButtonsIfNotUsing;
                this.onClick = onClick;

                this.numsAtOnce = showNumsAtOnce;
                initList = this.ObjectsListGenerator.Invoke(startID);
                if (placeholder!=null) placeholder.SetActive(initList.Count == 0 && currentID == rootID);
                this.backEnabled = backEnabled;
                currentPage = 1;
                // The forced reload recomputes the column count from the available width, so the
                // cols argument and a stored colsNumber are replaced here; the result is saved
                // back.
                RefreshParameters(useCurrentELements: false, forceReload: true, refreshModeOnReload: false);
            }
            else
            {
                Refresh();
            }
        }
        /// <summary>
        /// Returns the back element (if shown), then the live elements, then prev and next when
        /// they are interactable. Prev and next are skipped in scroll styles, where paging buttons
        /// are not used.
        /// </summary>
        public List<GameObject> GetVisibleButtons()
        {
            bool scrollStyle = CheckIfScrollStyle(); ;
            List<GameObject> visibleBtns = new List<GameObject>();
            if (backBtnAsElement.activeSelf) visibleBtns.Add(backBtnAsElement);
            visibleBtns.AddRange(Elements);
            if (!scrollStyle)
            {
                if (prev.interactable)
                {
                    visibleBtns.Add(prev.gameObject);
                }
                if (next.interactable)
                {
                    visibleBtns.Add(next.gameObject);
                }
            }
            return visibleBtns;
        }
        /// <summary>
        /// Also registered as "none", so a later Refresh that reloads parameters with sorting
        /// "none" picks up this generator.
        /// </summary>
        public void SetObjectsListGenerator(ReturnInits_IntMethod ObjectsListGenerator)
        {
            SortingFunctions["none"] = ObjectsListGenerator;
            this.ObjectsListGenerator = ObjectsListGenerator;
            Refresh();
        }
        /// <summary>
        /// In paged mode a PE takes the element's place in currentElements; in scroll styles the
        /// lazy loader's Select builds the PE.
        /// </summary>
        public PE ProtectElement(IGridElement element)
        {
            if (CheckIfScrollStyle(paginationStyle)) protectedElement = lazyLoading.Select(element);
            else protectedElement = new PE(element, currentElements, this);
            return protectedElement;
        }

        /// <summary>
        /// Destroys the kept element and its placeholder copy and forgets the PE, so InitElement
        /// stops substituting copies.
        /// </summary>
        public void ProtectClear()
        {
            if (protectedElement != null)
            {
                protectedElement.Clear();
                protectedElement = null;
            }
        }
        
        /// <summary>
        /// Turns v, in pixels per second, into a normalized scroll speed by dividing by the
        /// scrollable height. For example, content 1000 high in a 400 high viewport gives 600; v =
        /// 300 gives 0.5 per second, scaled by the frame time.
        /// </summary>
        public void ScrollVertical(float v)
        {
            float SHeight;
            Rect SR = scroll.content.rect;
            SHeight = SR.height - scroll.GetComponent<RectTransform>().rect.height;
            if (SHeight > 0)
            {
                SHeight = v / SHeight;
                this.enabled = true;
            }
            scroll.verticalNormalizedPosition = scroll.verticalNormalizedPosition + (SHeight * Time.deltaTime);
        }

        /// <summary>
        /// Switches between paged and scroll presentation and returns whether the new style
        /// scrolls. oldPS is read before paginationStyle is overwritten at the end, so the method
        /// can tell when the grid is changing over from paged mode.
        /// </summary>
        private bool PrepareStyle(PaginationStyle style)
        {
            bool output = CheckIfScrollStyle(style);
            bool oldPS = CheckIfScrollStyle(paginationStyle);
            if (scrollRectRT.GetComponent<ScrollRect>() != null) {
                scrollRectRT.GetComponent<ScrollRect>().enabled = output;
                // The RectMask2D is switched off in both modes.
                scrollRectRT.GetComponent<RectMask2D>().enabled = false;
                ScrollbarSet(style == PaginationStyle.scrollWithBar);
            }

            if (output)
            {
                if (!string.IsNullOrEmpty(gridName))
                {
                    // Registers the ScrollRect in the helper dictionary for its axis under this
                    // grid's name, replacing any earlier entry.
                    if (!horizontal) GCScrollHelper.self.verticalsScrolls[gridName] = new GCScrollHelper.Level(scroll, order);
                    else GCScrollHelper.self.horizontalScrolls[gridName] = new GCScrollHelper.Level(scroll, order);
                }
                // Page buttons and paged elements are destroyed only when coming from a paged
                // style, since the lazy loader builds its own elements.
                if (!oldPS) { ClearPagesBtns(); ClearCurrentElements(); }
                if (lazyLoading == null) lazyLoading = new LazyLoadingCtrl();
                else lazyLoading.Clear();
                lazyLoading.Init(this);
                // In scroll styles the back action is the separate backBtn beside the viewport,
                // not a cell inside the grid.
                backBtnAsElement.SetActive(false);
                BackBtnSet(IsBackBtnActive());
            }
            else
            {
                //clear
                if (!string.IsNullOrEmpty(gridName))
                {
                    // Removed from both dictionaries because the axis it was registered under may
                    // differ.
                    GCScrollHelper.self.horizontalScrolls.Remove(gridName);
                    GCScrollHelper.self.verticalsScrolls.Remove(gridName);
                }
                if (lazyLoading != null) { lazyLoading.Clear(); lazyLoading = null; };
                backBtnAsElement.SetActive(IsBackBtnActive());
                BackBtnSet(false);
            }
            paginationStyle = style;
            return output;
        }
        //Loads style, rowsNumber, colsNumber and sortingStyle from file
        private bool LoadParameters()
        {
            bool sortingFromFile = false;
            try
            {
                settingsPath = Path.Combine(Path.Combine(Application.persistentDataPath, "GridsConfig"), gridName);
                string file = IO.ReadFromFile(settingsPath);
                JSONObject json = null;
                if (!string.IsNullOrEmpty(file))
                    json = new JSONObject(file);
                if (json != null)
                {
                    parameters = json.ToDictionary();
                    if (parameters.ContainsKey("rowsNumber"))
                    {
                        int r;
                        // A value that does not parse leaves r at 0, so rows becomes 0.
                        int.TryParse(parameters["rowsNumber"], out r);
                        rows = r;
                    }
                    else parameters["rowsNumber"] = rows.ToString();
                    if (parameters.ContainsKey("colsNumber"))
                    {
                        int c;
                        int.TryParse(parameters["colsNumber"], out c);
                        cols = c;
                    }
                    else parameters["colsNumber"] = cols.ToString();

                    if (parameters.ContainsKey("style"))
                    {
                        int style;
                        // With forceStyle the style passed to Init wins over the stored one, and
                        // the stored value is left as it is.
                        if (!forceStyle)
                        if (int.TryParse(parameters["style"], out style))
                        {
                            paginationStyle = (PaginationStyle)style;
                        }
                    }
                    else
                        parameters["style"] = ((int)paginationStyle).ToString();

                    if (parameters.ContainsKey("sorting"))
                    {
                        sortingFromFile = true;
                    }
                    // An unknown sorting key is reset to "none", so the lookup in Init and Refresh
                    // finds an entry.
                    if (!parameters.ContainsKey("sorting") || !SortingFunctions.ContainsKey(parameters["sorting"])) parameters["sorting"] = "none";
                }
                else
                {
                    parameters["rowsNumber"] = rows.ToString();
                    parameters["colsNumber"] = cols.ToString();
                    parameters["style"] = ((int)paginationStyle).ToString();
                    parameters["sorting"] = "none";
                }
            }

            catch (System.Exception e)
            {
                Debug.Log(e.ToString());
                parameters["rowsNumber"] = rows.ToString();
                parameters["colsNumber"] = cols.ToString();
                parameters["style"] = ((int)paginationStyle).ToString();
                parameters["sorting"] = "none";
            }
            // Applied even on the fallback path, so the layout always matches rows or cols.
            SetGridConstraintCount();
            return sortingFromFile;
        }
        /// <summary>
        /// The constraint count means columns for vertical grids and rows for horizontal ones.
        /// </summary>
        private void SetGridConstraintCount()
        {
            if (!horizontal) grid.constraintCount = cols;
            else grid.constraintCount = rows;
        }
        /// <summary>
        /// Throws when the stack is empty, so callers should check GetBackwards or IsBackBtnActive
        /// first.
        /// </summary>
        public BackParams GetLastBackward()
        {
            if (backwards.Count != 0) return backwards[backwards.Count - 1];
            else throw new System.Exception("Backwards list is empty");
        }
        public List<BackParams> GetBackwards()
        {
            // Returns the live list, so changes made by the caller affect navigation.
            return backwards;
        }
        public void SetNameGetMethod(ReturnString_IntMethod NameGetMethod)
        {
            NameGetter = NameGetMethod;
        }
        /// <summary>
        /// Updates perPage together with rows and cols so page math stays consistent.
        /// </summary>
        private void SetRC(int r, int c) {
            rows = r;
            cols = c;
            perPage = cols * rows;
            SetGridConstraintCount();
        }
        /// <summary>
        /// Writes the layout into parameters and persists the whole dictionary through
        /// GridContainerSettings.Save.
        /// </summary>
        private void SaveRC(int r, int c) {
            parameters["rowsNumber"] = r.ToString();
            parameters["colsNumber"] = c.ToString();
            GridContainerSettings.Save(gridName, parameters);
        }

        /// <summary>
        /// Opens the objects under ID, normally pushing a (current, ID) pair onto the back stack;
        /// ChangeBack passes false so returning does not push a new entry. It always lands on page
        /// 1.
        /// </summary>
        public void Change(int ID, bool collectBackward = true)
        {
            AudioController.Instance.ClickSound();
            if (collectBackward) backwards.Add(new BackParams(currentID, ID));
            currentID = ID;
            initList = ObjectsListGenerator.Invoke(ID);
            if (placeholder != null) placeholder.SetActive(initList.Count == 0 && currentID == rootID);
            RefreshParameters();
            SetPage(1, false, false);
        }
        public void RefreshObjectsList()
        {
            initList = ObjectsListGenerator.Invoke(currentID);
            if (placeholder != null) placeholder.SetActive(initList.Count == 0 && currentID == rootID);
        }
        /// <summary>
        /// Pops one step. In scroll styles it reloads the parent through Change and scrolls to the
        /// row holding the child. In paged mode it reloads the parent and jumps to the page
        /// containing the child. With an empty stack it only reloads the current ID.
        /// </summary>
        public void ChangeBack()
        {
            if (backwards.Count > 0)
            {
                BackParams b = backwards[backwards.Count - 1];
                backwards.RemoveAt(backwards.Count - 1);
                if (CheckIfScrollStyle(paginationStyle))
                {
                    Change(b.parentID, false);
                    // Vertical normalized position 1 is the top, so the row fraction is inverted;
                    // horizontally 0 is the left edge and is used directly.
                    if (!horizontal) scrollRectRT.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1 - FindPartWithElement(b.childID));
                    else scrollRectRT.GetComponent<ScrollRect>().normalizedPosition = new Vector2(FindPartWithElement(b.childID), 1);

                }
                else
                {
                    currentID = b.parentID;
                    initList = ObjectsListGenerator.Invoke(currentID);
                    if (placeholder != null) placeholder.SetActive(initList.Count == 0 && currentID == rootID);
                    RefreshParameters();
                    int page = FindPageWithElement(b.childID);

                    SetPage(page, false, false);
                }
                OnBackEvent.Invoke();
            }
            else Change(currentID, false);
        }
        /// <summary>
        /// Returns the 1-based page of the item with this ID, allowing for the cell taken by the
        /// back element. For example, perPage 12 with the back element shown leaves 11 items per
        /// page; index 22 gives x = 23 and ceil(23 / 11) = page 3. If the ID is absent, x stays 0
        /// and page 1 is returned.
        /// </summary>
        private int FindPageWithElement(int ID)
        {
            int x = 0;
            int i;
            for (i = 0; i < initList.Count; i++)
                if (((IInitData)initList[i]).GetID() == ID) { x = i + 1; break; }
            int backBtnPlusOne = (backBtnAsElement.activeSelf) ? 1 : 0;
            int page = Mathf.Max(1, Mathf.CeilToInt((float)x / (perPage - backBtnPlusOne)));
            return page;
        }
        /// <summary>
        /// Returns the item's line as a fraction of the last line index, for use as a normalized
        /// scroll position. For example, cols 4 with 10 items gives lastLine ceil(2.5) - 1 = 2;
        /// index 5 gives x = 6, line ceil(1.5) - 1 = 1, so the part is 0.5. A single line or an
        /// absent ID gives 0.
        /// </summary>
        private float FindPartWithElement(int ID)
        {
            int x = 0;
            int i;
            for (i = 0; i < initList.Count; i++)
                if (((IInitData)initList[i]).GetID() == ID) { x = i + 1; break; }
            float c = horizontal ? rows : cols;
            float lastLine = (Mathf.Ceil(initList.Count / c)) - 1;
            float part = lastLine > 0 ? (Mathf.Ceil(x / c) - 1) / lastLine : 0;
            return part;
        }
        /// <summary>
        /// Adopts the given list itself as the back stack (it is not copied) and turns back
        /// navigation on, showing the back control for the current style.
        /// </summary>
        public void SetBackwards(List<BackParams> backwards)
        {
            this.backwards = backwards;
            this.backEnabled = true;
            
            if (CheckIfScrollStyle(paginationStyle))
            {
                BackBtnSet(true);
            }
            else backBtnAsElement.SetActive(true);
        }

        /// <summary>
        /// Logs and, when unused buttons should be hidden, hides the buttons panel if the list is
        /// empty.
        /// </summary>
        private bool CheckInitListLengthZero(List<object> initList)
        {
            if (initList.Count == 0)
            {
                Debug.Log("Init list length is 0.");
                if (disableBtnsIfNotUsing) ButtonsPanelSet(false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// With forceReload, the column count is recalculated from rows and the available width,
        /// the page buttons are rebuilt, the layout is saved, and the current page is redrawn; it
        /// returns true. Without it, only the buttons and cell size are updated from the existing
        /// rows and cols; it returns false and redraws nothing, so callers such as LastPage call
        /// SetPage themselves.
        /// </summary>
        public bool RefreshParameters(bool useCurrentELements=true, bool forceReload = false, bool refreshModeOnReload=true)
        {
            if (forceReload)
            {
                float w, h;
                // Only the column count is kept here; the cell size comes from GetWH after
                // SetButtons, because SetButtons can move the scroll rect's edges by showing or
                // hiding the back button and the buttons panel.
                cols = GetColsForRows(rows, out w, out h);
                perPage = cols * rows;
                SetButtons();
                GetWH(out w, out h);
                SetRC(rows, cols);
                SaveRC(rows, cols);

                grid.cellSize = new Vector2(w, h);

                grid.spacing = spacing;

                SetPage(currentPage, refreshModeOnReload, useCurrentELements);
                return true;
            }
            else
            {
                SetButtons();
                perPage = cols * rows;
                float w, h;
                GetWH(out w, out h);
                grid.cellSize = new Vector2(w, h);
                grid.spacing = spacing;
                if (lazyLoading != null) lazyLoading.RefreshContainerSize();
                return false;
            }
        }
        public int GetColsForRows(int rows)
        {
            float w, h;
            return GetColsForRows(rows, out w, out h);
        }
        /// <summary>
        /// Measures this object's own rect, splits the height evenly across rows, and picks columns
        /// so cells approach the average allowed proportion, clamped to minCols..maxCols. For
        /// example, width 800 and height 400, padding 10 on each side, spacing 5, rows 3: sumW =
        /// 785, row height = 128.3, the average ratio is 1.45, giving ceil(785 / 186.1) = 5
        /// columns; the cell is 152 by 123.3.
        /// </summary>
        public int GetColsForRows(int rows, out float w, out float h)
        {
            float sumW = GetComponent<RectTransform>().rect.width - (padding[3] + padding[1] - spacing.x);
            float sumH = GetComponent<RectTransform>().rect.height - (padding[0] + padding[2] - spacing.y);
            h = sumH / rows;

            int c = GetColsForRowsAvg(rows, sumW, h);

            c = Mathf.Clamp(c, minCols, maxCols);

            w = sumW / c;
            w = w - spacing.x;
            h = h - spacing.y;
            return c;
        }
        /// <summary>
        /// Cell size for the current rows and cols, measured on the scroll rect instead of this
        /// object's rect, so it reflects space taken by the back button or scrollbar.
        /// </summary>
        public void GetWH(out float w, out float h)
        {
            float sumW = scrollRectRT.rect.width - (padding[3] + padding[1] - spacing.x);
            float sumH = scrollRectRT.rect.height - (padding[0] + padding[2] - spacing.y);
            w = sumW / cols;
            h = sumH / rows;
            w = w - spacing.x;
            h = h - spacing.y;
        }

        public Vector2int GetColsForRowsMinMax(int rows)
        {
            float sumW = GetComponent<RectTransform>().rect.width - (padding[3] + padding[1]);//"sumW" each parts without spacing.
            float sumH = GetComponent<RectTransform>().rect.height - (padding[0] + padding[2]);
            float h = sumH / rows;
            return GetColsForRowsMinMax(rows, sumW, h);
        }
        /// <summary>
        /// The column range that keeps cell width between cellProportionBetween.x and .y times the
        /// row height: the fewest columns use the widest cells, the most columns use the narrowest.
        /// </summary>
        private Vector2int GetColsForRowsMinMax(int rows, float sumW, float h)
        {
            int min = Mathf.CeilToInt(sumW / (cellProportionBetween.y * h));
            int max = Mathf.FloorToInt(sumW / (cellProportionBetween.x * h));
            return new Vector2int(min, max);
        }

        private int GetColsForRowsAvg(int rows)
        {
            float sumW = scrollRectRT.rect.width - (padding[3] + padding[1]);//"sumW" each parts without spacing.
            float sumH = scrollRectRT.rect.height - (padding[0] + padding[2]);
            float h = sumH / rows;
            return GetColsForRowsAvg(rows, sumW, h);
        }
        /// <summary>
        /// Uses the mean of the two proportions; for example, with .9 and 2 each cell aims at 1.45
        /// times the row height.
        /// </summary>
        private int GetColsForRowsAvg(int rows, float sumW, float h)
        {
            float av = (cellProportionBetween.x + cellProportionBetween.y) / 2;
            return Mathf.CeilToInt(sumW / (av * h));
        }
        /// <summary>
        /// Jumps to the final page, or to the bottom of the list in scroll styles, after
        /// regenerating initList. currentPage is set first so RefreshParameters sees the target
        /// page, and because the non-forced refresh returns false, SetPage then redraws it while
        /// reusing matching existing elements.
        /// </summary>
        public void LastPage()
        {
            bool scrollStyle = CheckIfScrollStyle();
            ProtectClear();
            RefreshObjectsList();
            int toPage = 1;
            if (!scrollStyle)
            {
                if (IsBackBtnActive())
                    toPage = Mathf.CeilToInt((float)initList.Count / (perPage - 1));
                else toPage = Mathf.CeilToInt((float)initList.Count / perPage);
            }
            currentPage = toPage;
            if (!RefreshParameters()) SetPage(toPage, true, true);
            if (scrollStyle) scroll.verticalNormalizedPosition = 0;
        }
        public void Refresh()
        {
            Refresh(CurrentPage);
        }
        /// <summary>
        /// With reloadParameters, rows, cols, style and sorting are reapplied from parameters
        /// before the list is regenerated, for example after settings were edited. int.Parse throws
        /// if a stored value is not a number. The forced reload redraws currentPage.
        /// </summary>
        public void Refresh(int pageNr, bool reloadParameters = false, bool useCurrentElements = false, bool forceReload = true)
        {
            if (reloadParameters)
            {
                if (parameters.Count > 0)
                {
                    SetRC(int.Parse(parameters["rowsNumber"]), int.Parse(parameters["colsNumber"]));
                    if (!forceStyle)
                        PrepareStyle((PaginationStyle)int.Parse(parameters["style"]));
                    ObjectsListGenerator = SortingFunctions[parameters["sorting"]];
                }
            }
            ProtectClear();
            RefreshObjectsList();
            RefreshParameters(useCurrentElements, forceReload);
        }
        /// <summary>
        /// The back control appears only when back navigation is enabled and there is somewhere to
        /// go back to.
        /// </summary>
        public bool IsBackBtnActive()
        {
            return backEnabled && (backwards.Count > 0);
        }
        /// <summary>
        /// Shows the right back control, recomputes pagesQuantity and rebuilds the numbered
        /// buttons. For example, 23 items with perPage 12 give 2 pages, but with the back element
        /// taking a cell, ceil(23 / 11) = 3 pages. It returns whether the buttons panel ends up
        /// visible; scroll styles always hide it.
        /// </summary>
        private bool SetButtons()
        {
            bool backBtnShow = IsBackBtnActive();
            if (CheckIfScrollStyle(paginationStyle))
            {
                BackBtnSet(backBtnShow);
            }
            else backBtnAsElement.SetActive(backBtnShow);

            if (backBtnShow) pagesQuantity = Mathf.CeilToInt((float)initList.Count / (perPage - 1));
            else pagesQuantity = Mathf.CeilToInt((float)initList.Count / perPage);
            if (CheckIfScrollStyle(paginationStyle)) { ButtonsPanelSet(false); return false; }
            if (pagesQuantity <= 1)
            {
                if (disableBtnsIfNotUsing)
                {
                    ButtonsPanelSet(false);
                    return false;
                }
                else return buttonsPanel.activeSelf;
            }
            else
            {
                ButtonsPanelSet(true);
                if (paginationStyle != PaginationStyle.none)
                {
                    ClearPagesBtns();
                    // Digit count of the item count, used so every page label is padded to the
                    // same width.
                    int maxLength = GetLength(initList.Count);
                    string format;
                    for (int i = 1; i <= pagesQuantity; i++)
                    {
                        GameObject gp;
                        gp = Instantiate(numberPrefab);
                        format = ChooseFormat(i, maxLength);
                        gp.GetComponent<Text>().text = string.Format(format, i);
                        gp.GetComponent<NumButton>().Init(this, i);
                        gp.transform.SetParent(numbersParent, false);
                        // Sibling index i puts page i after the first child of numbersParent, in
                        // page order.
                        gp.transform.SetSiblingIndex(i);

                        buttons.Add(gp.GetComponent<Button>());
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// Fixes the panel height to panelSize and lifts the content area above it when visible;
        /// the canvas is forced to update so later rect reads see the new layout.
        /// </summary>
        private void ButtonsPanelSet(bool active)
        {
            buttonsPanel.SetActive(active);
            RectTransform rt = buttonsPanel.GetComponent<RectTransform>();
            Vector2 v2 = rt.sizeDelta;
            v2.y = panelSize;
            rt.sizeDelta = v2;
            SetContentPanelSize();
            Canvas.ForceUpdateCanvases();
        }
        /// <summary>
        /// When active, the scroll rect's left edge is moved right by backBtnSize to make room for
        /// the back button.
        /// </summary>
        private void BackBtnSet(bool active)
        {
            backBtn.SetActive(active);
            RectTransform rt = backBtn.GetComponent<RectTransform>();
            Vector2 v2 = rt.sizeDelta;
            v2.x = backBtnSize;
            rt.sizeDelta = v2;
            RectTransform r2 = content.parent.GetComponent<RectTransform>();
            r2.offsetMin = new Vector2(active ? backBtnSize : 0, r2.offsetMin.y);
            Canvas.ForceUpdateCanvases();
        }
        /// <summary>
        /// A horizontal scrollbar takes bottom space via SetContentPanelSize; a vertical one
        /// narrows the scroll rect from the right by scrollbarSize.
        /// </summary>
        private void ScrollbarSet(bool active)
        {
            if (horizontal)
            {
                scrollbarHorizontal.SetActive(active);
                RectTransform rt = scrollbarHorizontal.GetComponent<RectTransform>();
                Vector2 v2 = rt.sizeDelta;
                v2.y = scrollbarSize;
                rt.sizeDelta = v2;
                SetContentPanelSize();
                Canvas.ForceUpdateCanvases();
            }
            else
            {
                scrollbarVertical.SetActive(active);
                RectTransform rt = scrollbarVertical.GetComponent<RectTransform>();
                Vector2 v2 = rt.sizeDelta;
                v2.x = scrollbarSize;
                rt.sizeDelta = v2;
                RectTransform r2 = content.parent.GetComponent<RectTransform>();
                r2.offsetMax = new Vector2(active ? -scrollbarSize : 0, r2.offsetMax.y);
                Canvas.ForceUpdateCanvases();
            }
        }
        /// <summary>
        /// Bottom offset for the area holding backBtn: the horizontal scrollbar's height if it is
        /// shown, otherwise the panel height if the buttons panel is shown, otherwise 0.
        /// </summary>
        private void SetContentPanelSize()
        {
            RectTransform r2 = backBtn.transform.parent.GetComponent<RectTransform>();
            float bottomOffset=0;
            if (scrollbarHorizontal.activeSelf)
                bottomOffset = scrollbarSize;

            else if (buttonsPanel.activeSelf)
                bottomOffset = panelSize;
            r2.offsetMin = new Vector2(r2.offsetMin.x, bottomOffset);
        }
        /// <summary>
        /// Destroys buttons and elements, empties the back stack (which resets currentID to 0), and
        /// unregisters the scroll from GCScrollHelper.
        /// </summary>
        public void Clear()
        {
            if(lazyLoading!=null)lazyLoading.Clear();
            ClearPagesBtns();
            ClearCurrentElements();
            ClearBackwards();
            if (!string.IsNullOrEmpty(gridName))
            {
                GCScrollHelper.self.verticalsScrolls.Remove(gridName);
                GCScrollHelper.self.horizontalScrolls.Remove(gridName);
            }
        }
        private bool CheckRoot(int ID)
        {
            if (ID == rootID)
                return true;
            return false;
        }
        private void ClearPagesBtns()
        {
            foreach(var b in buttons)
            {
                if (b != null) Destroy(b.gameObject);
            }
            buttons.Clear();
            showedButtons.Clear();
        }
        private void ClearCurrentElements()
        {
            if (lazyLoading != null) lazyLoading.ClearCurrentElements();
            // Each element gets IGridElement.Clear before Destroy; entries already destroyed
            // compare equal to null in Unity and are skipped.
            for (int i = currentElements.Count - 1; i >= 0; i--)
            {
                if (currentElements[i] != null)
                {
                    currentElements[i].GetComponent<IGridElement>().Clear();
                    Destroy(currentElements[i]);
                }

            }
            currentElements.Clear();
        }
        private void ClearBackwards()
        {
            backwards.Clear();
            currentID = 0;
        }
        /// <summary>
        /// Counts digits of the integer part: 250 goes 25, 2.5, 0.25, so 3. Values below 1,
        /// including 0, give 0.
        /// </summary>
        private int GetLength(float n)
        {
            int length = 0;
            while (n >= 1)
            {
                n /= 10;
                length++;
            }
            return length;
        }
        public int GetCurrentID()
        {
            return currentID;
        }
        /// <summary>
        /// Adds one leading space for each digit missing compared with maxLength. For example, with
        /// maxLength 3, page 7 becomes "   7 " and page 120 becomes " 120 ".
        /// </summary>
        private string ChooseFormat(float currentNumber, int maxLength)
        {
            int currLength = GetLength(currentNumber);
            int addLength = maxLength - currLength;
            string format = " {0} ";
            for (int i = 1; i <= addLength; i++)
                format = " " + format;
            return format;
        }
        /// <summary>
        /// Moves one page only while not already at the last or first page, reusing the current
        /// elements.
        /// </summary>
        public void Next()
        {
            if (currentPage < pagesQuantity)
            {
                SetPage(currentPage + 1, false, true);
            }
        }
        public void Prev()
        {
            if (currentPage > 1)
            {
                SetPage(currentPage - 1, false, true);
            }
        }
        /// <summary>
        /// Titles the export with NameGetter for the current ID, or "..." when no getter is set.
        /// </summary>
        public void ExportPDF()
        {
            if (GridToPDF.isExist)
                GridToPDF.Open(initList, NameGetter == null? "..." : NameGetter(currentID));
            else Debug.LogWarning("You need to put View_PDFExport on scene to be able to export pdf from grid.");
        }
        /// <summary>
        /// Draws a page. In paged mode, elements outside the page are cleared (or, in refresh mode,
        /// parked for reuse), the item range is computed, elements are created, and a window of
        /// page buttons is shown according to the style. In scroll styles the lazy loader redraws.
        /// Both paths finish by storing the page and raising OnContainerChange.
        /// </summary>
        public void SetPage(int pageNumber, bool refreshMode = false, bool useCurrentElements = true)
        {
            if (!CheckIfScrollStyle(paginationStyle))
            {
                int startID, endID;
                if (refreshMode && useCurrentElements == true)
                    CreateTemporaryElements(currentElements);
                else ClearCurrentElements();
                if (pagesQuantity > 1)
                {
                    PrevNextInteractable(pageNumber);
                    if (paginationStyle != PaginationStyle.none)
                    {
                        // Re-enables the previous page's button and disables the new one, so the
                        // current page is not clickable.
                        if (currentPage <= buttons.Count) buttons[currentPage - 1].interactable = true;
                        if (pageNumber <= buttons.Count) buttons[pageNumber - 1].interactable = false;
                    }
                }
                else
                if (!disableBtnsIfNotUsing)
                {
                    PrevNextInteractable(pageNumber);
                }

                //aktyvus INIT elementus
                int backBtnPlusOne = (backBtnAsElement.activeSelf) ? 1 : 0;
                // The range skips the cell used by the back element. For example, perPage 12, back
                // shown, page 3: startID = 22, endID = 32, then clamped to the last item.
                startID = (perPage - backBtnPlusOne) * (pageNumber - 1);
                endID = startID + (perPage - backBtnPlusOne) - 1;
                if (endID >= initList.Count) endID = initList.Count - 1;//kad neviska out of range;
                // A page beyond the data (for example after items were removed) falls back one
                // page at a time until it has items; page 1 always draws, even when empty.
                if (startID > endID && pageNumber > 1)
                {
                    SetPage(pageNumber - 1);
                    return;
                }
                InitElements(startID, endID);
                if (pagesQuantity > 1)
                {
                    if (paginationStyle != PaginationStyle.none)
                    {
                        int half = numsAtOnce / 2;//kiek mygtuku yra \/2 int

                        // Centres a numsAtOnce-wide window on the page and shifts it back inside
                        // the button range. For example, 8 at once, 20 pages: page 10 gives 5..13;
                        // page 2 gives 0..7; page 19 gives 14..22, clamped to 19 and moved back to
                        // 12.
                        startID = pageNumber - half - 1;//-1 kad butu nuo 0 iki buttons.count-1
                        if (startID < 0)
                        {
                            startID = 0;
                            endID = startID + numsAtOnce - 1;
                        }
                        else
                        {
                            endID = pageNumber + half - 1;
                        }
                        if (endID >= buttons.Count)
                        {
                            endID = buttons.Count - 1;
                            startID = endID - numsAtOnce + 1;
                            if (startID < 0) startID = 0;
                        }
                        switch (paginationStyle)
                        {
                            case PaginationStyle.nearPagesOnly:// sita reikia tik kad iskirtu dots style ir last-n-first style.
                                showBtns(startID, endID);
                                break;
                            case PaginationStyle.last_n_first:
                                // Trims one slot from each side that does not reach an end, then
                                // keeps the first and last page buttons visible beside the window.
                                if (startID > 0)
                                {
                                    startID++;
                                    if (startID > endID) startID = endID;
                                }
                                if (endID < buttons.Count - 1)
                                {
                                    endID--;
                                    if (endID < startID)
                                        endID = startID;
                                }
                                showBtns(startID, endID);
                                if (!buttons[0].gameObject.activeSelf)
                                    buttons[0].gameObject.SetActive(startID != 0);
                                if (!buttons[buttons.Count - 1].gameObject.activeSelf)
                                    buttons[buttons.Count - 1].gameObject.SetActive(endID != buttons.Count - 1);

                                startID++;
                                break;
                            case PaginationStyle.dots:
                                showBtns(startID, endID);
                                dotsA.SetActive(startID > 0);
                                dotsB.SetActive(endID < buttons.Count - 1);
                                break;
                        }
                    }
                }
                // Elements that were parked and not reused by InitElement are destroyed now.
                if (refreshMode)
                    if (useCurrentElements == true) //refresh'as suveikia tik del temporaryELements, jei false, temoraryElementai ir nesusikuria, reiskia nereikia jk veiks.
                        ClearTemporaryElements();

                currentPage = pageNumber;
                OnContainerChange.Invoke();
            }
            else
            {
                if (lazyLoading != null)
                {
                    // A lazy loader that is not yet initialised gets a full fresh build instead of
                    // a refresh.
                    if (!lazyLoading.Initialized)
                    {
                        lazyLoading.Init(this);
                        lazyLoading.Set(false, true);
                    }
                    else
                        lazyLoading.Set(refreshMode, useCurrentElements);
                }
                else
                {
                    lazyLoading = new LazyLoadingCtrl();
                    lazyLoading.Init(this);
                    lazyLoading.Set(false, true);
                }

                if (refreshMode)
                    if (useCurrentElements == true)
                        ClearTemporaryElements();

                currentPage = pageNumber;
                OnContainerChange.Invoke();
            }
            }
        public GameObject InstantiateElement()
        {
            return Instantiate(elementPrefab);
        }

        /// <summary>
        /// Moves the objects out of the list into tempElements keyed by element ID, and empties the
        /// list so the caller no longer holds them. Dictionary.Add throws if two elements share an
        /// ID. Any previously parked elements are destroyed first.
        /// </summary>
        public void CreateTemporaryElements(List<GameObject> list, object saveIt = null)
        {
            tempObject = saveIt;
            if (tempElements.Count > 0)
            {
                ClearTemporaryElements();
            }
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i] != null)
                    {
                        tempElements.Add(list[i].GetComponent<IGridElement>().GetID(), list[i]);
                    }
                }
                list.Clear();
            }
        }
        /// <summary>
        /// Clears and destroys every parked element, then returns the object stored by
        /// CreateTemporaryElements.
        /// </summary>
        public object ClearTemporaryElements()
        {
            Queue elementsToDestroy = new Queue();
            foreach (var el in tempElements)
            {
                elementsToDestroy.Enqueue(el.Value);
                el.Value.GetComponent<IGridElement>().Clear();
            }
            while (elementsToDestroy.Count > 0) Destroy(elementsToDestroy.Dequeue() as GameObject);
            tempElements.Clear();
            return tempObject;
        }
        public object GetTemporaryObject()
        {
            return tempObject;
        }
        /// <summary>
        /// Clamps the range to initList and appends the created elements to currentElements in
        /// order.
        /// </summary>
        public void InitElements(int startID, int endID)
        {
            if (startID < 0) startID = 0;
            if (endID > initList.Count - 1) endID = initList.Count - 1;
            for (int o = startID; o <= endID; o++)
            {
                currentElements.Add(InitElement(o));
            }
        }

        /// <summary>
        /// Picks the object for item i: a fresh invisible copy if i is the protected item, a parked
        /// element with the same ID if one exists, otherwise a new prefab instance initialised with
        /// the item and the click handler. Reused elements are moved to the end so that sibling
        /// order follows initList order.
        /// </summary>
        public GameObject InitElement(int i)
        {
            GameObject goj = null;
            if (protectedElement != null)//protectedElement is activated by 'ProtectElement' method.
                if (protectedElement.InitListID == i)
                {
                    goj = protectedElement.GetMannequin();
                    goj.SetActive(true);
                    goj.transform.SetParent(content, false);
                }
            if (tempElements.Count > 0)
            {
                int _id = ((IInitData)(initList[i])).GetID();
                if (tempElements.ContainsKey(_id))
                {
                    goj = tempElements[_id];
                    tempElements.Remove(_id);
                    goj.transform.SetAsLastSibling();
                }
            }
            if (goj == null)
            {
                goj = Instantiate(elementPrefab);
                IGridElement g = goj.GetComponent<IGridElement>();
                goj.SetActive(true);
                g.Init(initList[i], this, onClick);
                goj.transform.SetParent(content, false);
            }
            return goj;
        }
        /// <summary>
        /// Enables next below the last page and prev above page 1, and keeps next as the last
        /// sibling.
        /// </summary>
        private void PrevNextInteractable(int pageNumber)
        {
            next.interactable = pageNumber < pagesQuantity;
            next.transform.SetAsLastSibling();
            prev.interactable = pageNumber > 1;
        }
        private void showBtns(int start, int end)
        {
            foreach (var g in showedButtons)
                g.SetActive(false);
            showedButtons.Clear();
            for (int i = start; i <= end; i++)
            {
                buttons[i].gameObject.SetActive(true);
                showedButtons.Add(buttons[i].gameObject);
            }
        }

        public void SettingsOpen()
        {
            GridContainerSettings.Open(this, gridName, parameters);
        }

        /// <summary>
        /// Forwards scroll positions to the lazy loader; it has no effect in paged mode, where no
        /// loader exists.
        /// </summary>
        public void LazyLoadingCheck(Vector2 value)
        {
            if (lazyLoading != null) lazyLoading.CheckHeight(value);
        }

        public bool CheckIfScrollStyle(PaginationStyle style)
        {
            return style == PaginationStyle.scroll || style == PaginationStyle.scrollWithBar;
        }
        public bool CheckIfScrollStyle()
        {
            return paginationStyle == PaginationStyle.scroll || paginationStyle == PaginationStyle.scrollWithBar;
        }

        /// <summary>
        /// Contains this element, contains element's list, which it was located
        /// </summary>
        public class PE
        {
            /// <summary>
            /// The real element that was taken out of the grid.
            /// </summary>
            private IGridElement element;
            /// <summary>
            /// Index of the element's item in initList at creation, or -1 if it was not found.
            /// </summary>
            private int initListID;
            int ID;
            GridContainer container;
            /// <summary>
            /// Invisible template copy of the element prefab; GetMannequin returns clones of it.
            /// </summary>
            GameObject mannequin;
            /// <summary>
            /// Makes the template invisible and non-interactive, then puts a clone of it where the
            /// element sat, both in the sibling order and in the given list. The element object
            /// itself is left where it is.
            /// </summary>
            public PE(IGridElement element, List<GameObject> list, GridContainer container)
            {
                ID = element.GetID();
                initListID = container.initList.FindIndex((x) => { return ((IInitData)x).GetID() == ID; });
                this.element = element;
                this.container = container;
                mannequin = container.InstantiateElement();
                mannequin.name = "Mannequin";
                CanvasGroup cg = mannequin.GetComponent<CanvasGroup>();
                if (cg == null) cg = mannequin.AddComponent<CanvasGroup>();
                cg.alpha = 0;
                cg.interactable = false;
                foreach (var im in mannequin.GetComponentsInChildren<Image>())
                    im.raycastTarget = false;

                MonoBehaviour elementMB = element as MonoBehaviour;
                int mySiblingIndex = elementMB.transform.GetSiblingIndex();
                int indexInList = list.FindIndex((GameObject x) => { return x == elementMB.gameObject; });
                //remplace element
                GameObject goj = GetMannequin();
                goj.SetActive(true);
                goj.transform.SetParent(container.content);
                goj.transform.SetSiblingIndex(mySiblingIndex);
                list.RemoveAt(indexInList);
                list.Insert(indexInList, goj);
            }

            public int InitListID => initListID;

            /// <summary>
            /// Puts the real element back into the slot found by FindMyGameObject, replacing
            /// whatever is there and taking the sibling index of the nearest non-null neighbour
            /// (earlier one first, otherwise later one). It returns false if the slot is not on the
            /// current list.
            /// </summary>
            public bool PutBack(List<GameObject> list)
            {
                int currentPosInList = FindMyGameObject(list);
                if (currentPosInList >= 0)
                {
                    MonoBehaviour element = this.element as MonoBehaviour;
                    list[currentPosInList] = element.gameObject;
                    element.transform.SetParent(container.content);
                    if (currentPosInList > 0)
                    {
                        for (int i = currentPosInList - 1; i >= 0; i--)
                        {
                            if (list[i] != null)
                            {
                                int siblingIndex = list[i].transform.GetSiblingIndex();
                                element.transform.SetSiblingIndex(siblingIndex);
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (list.Count > 0)
                        {
                            for (int i = currentPosInList + 1; i < list.Count; i++)
                            {
                                if (list[i] != null)
                                {
                                    int siblingIndex = list[i].transform.GetSiblingIndex();
                                    element.transform.SetSiblingIndex(siblingIndex);
                                    break;
                                }
                            }
                        }
                        else element.transform.SetAsLastSibling(); 
                    }
                    return true;
                }
                return false;
            }


            /// <summary>
            /// Uses the first non-null entry as an anchor: its offset in initList gives the
            /// protected item's position in this list. For example, if the list begins with
            /// initList index 22 and initListID is 25, the position is 3. Anything outside the list
            /// gives -1; a one-item initList always gives 0.
            /// </summary>
            public int FindMyGameObject(List<GameObject> list)
            {
                if (container.initList.Count == 1) return 0;
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i] != null)
                    {
                        IGridElement g = list[i].GetComponent<IGridElement>();
                        int someID = g.GetID();
                        int otherIDinInitList = container.initList.FindIndex((x) => { return ((IInitData)x).GetID() == someID; });
                        int position = initListID - otherIDinInitList + i;
                        if (position >= 0 && position < list.Count)
                        {
                            return position;
                        }
                        else
                            break;
                    }
                }
                return -1;
            }
            public GameObject GetMannequin()
            {
                return Instantiate(mannequin);
            }
            /// <summary>
            /// Clears and destroys both the template and the real element.
            /// </summary>
            public void Clear()
            {
                if (mannequin != null)
                {
                    IGridElement g = mannequin.GetComponent<IGridElement>();
                    g.Clear();
                    Destroy(mannequin);
                }
                if (element != null)
                {
                    element.Clear();
                    Destroy((element as MonoBehaviour).gameObject);
                }
            }
        }
    }
}
