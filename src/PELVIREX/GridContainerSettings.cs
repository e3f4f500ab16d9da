/*
 * Edits a grid's settings in a single shared dialog and persists them as JSON under the app's data
 * folder. Open loads the passed parameter dictionary into the sliders, style highlights and
 * sorting panel. The slider handlers keep the column range valid for the current rows and, while
 * linked, keep the columns-to-rows proportion. Accept writes the edited values back into that same
 * dictionary, saves it to disk, refreshes the container if it is active, and hides the dialog.
 * OnAppStart must run before Open, because Open works through the static instance it sets.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX
{
    public class GridContainerSettings : MonoBehaviourPELVIREX
    {
        public Text gridNameTxt;
        public Slider colsSlider, rowsSlider;
        public Text colsValueTxt, rowsValueTxt;
        public Image pagesStyleImg, scrollbarStyleImg, scrollStyleImg;
        public Image connectedImg;
        public Sprite connectedSprite, disconnectedSprite;
        /// <summary>
        /// When true, moving either slider also moves the other so that cols / rows stays equal to
        /// proportion.
        /// </summary>
        public bool connected;
        /// <summary>
        /// Columns divided by rows, captured on Open and whenever linking is switched on; for
        /// example 6 columns and 4 rows give 1.5.
        /// </summary>
        float proportion;
        int style;
        public Color selected, unselected;

        public GameObject pageStylePanel, sortingPanel;
        public Text currentSortingTxt;
        /// <summary>
        /// The chosen sorting key; it reaches parameters["sorting"] only when Accept runs.
        /// </summary>
        string currentSortingKey;

        /// <summary>
        /// The caller's own dictionary, not a copy, so Accept's writes are visible to whoever
        /// passed it in.
        /// </summary>
        Dictionary<string, string> parameters;
        string gridName;
        string savePath;
        GridContainer container;


        /// <summary>
        /// The single dialog instance that the static Open and Close go through; it stays null
        /// until OnAppStart has run.
        /// </summary>
        static GridContainerSettings self;
        public override void OnAppStart()
        {
            self = this;
        }
        public static void Open(GridContainer container, string gridName, Dictionary<string,string> parameters)
        {
            self.container = container;
            self.gameObject.SetActive(true);
            self.parameters = parameters;
            self.gridName = gridName;
            // The file path is persistentDataPath/GridsConfig/gridName; the static Save builds the
            // same path.
            self.savePath = Path.Combine(Path.Combine(Application.persistentDataPath, "GridsConfig"), gridName);

            // int.Parse throws if the colsNumber, rowsNumber or style entries are missing or not
            // integers, so callers must supply all of them.
            self.colsSlider.value = int.Parse(parameters["colsNumber"]);
            self.rowsSlider.value = int.Parse(parameters["rowsNumber"]);
            self.rowsValueTxt.text = parameters["rowsNumber"];
            // This clamps colsSlider into its allowed range, so the saved colsNumber set just
            // above is kept when it fits; for example 8 in a range of 2..6 yields 6.
            self.PrepareColsForRows();
            self.ChooseStyle(int.Parse(parameters["style"]));
            // Proportion is taken after the column clamping, so linked scaling starts from the
            // displayed values rather than the stored ones.
            self.proportion = self.colsSlider.value / self.rowsSlider.value;


            // Containers flagged paginStyleNoEditable hide the style chooser, so the style loaded
            // here is saved back unchanged.
            self.pageStylePanel.SetActive(!container.paginStyleNoEditable);
            self.InitSortingPanel();
            self.SetName();
        }
        private void InitSortingPanel()
        {
            // A sort choice is offered only when the container has at least two sorting functions.
            // Otherwise the key becomes "none", and Accept saves that.
            if (container.SortingFunctions.Count > 1)
            {
                sortingPanel.SetActive(true);
                currentSortingTxt.text = parameters["sorting"].LangGet();
                currentSortingKey = parameters["sorting"];
            }
            else
            {
                sortingPanel.SetActive(false);
                currentSortingKey = "none";
            }
        }
        private void SetName()
        {
            gridNameTxt.text = ":  " + gridName.LangGet();
        }
        public void ChangeSortingOrder()
        {
            // Each entry is a list row that carries its sorting key as data and calls
            // ChangeSortingOrderDone when picked. The row for the current key is tinted.
            List<object> data = new List<object>();
            foreach(var sorting in container.SortingFunctions)
            {
                GameObject go = Instantiate(StaticElements.Instance.listVerticalPrefab);
                go.GetComponent<ListVerticalTextElement>().Initialize(sorting.Key.LangGet(), null, ChangeSortingOrderDone, sorting.Key);
                if (sorting.Key == currentSortingKey)
                    go.GetComponent<Image>().color= ColorsController.Instance.picotgramColor;

                data.Add(go);
            }

            PELVIREX.UI.ListController.Create(MyExtensions.LangGet("sorting"), data);
        }
        private void ChangeSortingOrderDone(object element)
        {
            // Reads back the key that ChangeSortingOrder stored in the row's data, then clears the
            // list to close it.
            currentSortingKey = (string)((ListVerticalTextElement)element).data;
            currentSortingTxt.text = currentSortingKey.LangGet();
            ListVerticalTextElement lve= (ListVerticalTextElement)element;
            lve.listController.Clear();
        }
        public void ConnectOrNot()
        {
            connected = !connected;
            if (connected)
            {
                connectedImg.sprite = connectedSprite;
                // Takes the ratio at the moment of linking, so later linked moves keep the shape
                // shown now rather than the one from Open.
                proportion = colsSlider.value / rowsSlider.value;
            }
            else
            {
                connectedImg.sprite = disconnectedSprite;
            }
        }
        public void ChooseStyle(int style)
        {
            // Style 3 highlights the scroll image, 4 the pages image, and 5 the scrollbar image.
            // Any other value leaves the highlights as they were but is still stored and saved.
            switch (style)
            {
                case 3:
                    pagesStyleImg.color = unselected;
                    scrollbarStyleImg.color = unselected;
                    scrollStyleImg.color = selected;
                    break;
                case 4:
                    pagesStyleImg.color = selected;
                    scrollbarStyleImg.color = unselected;
                    scrollStyleImg.color = unselected;
                    break;
                case 5:
                    pagesStyleImg.color = unselected;
                    scrollbarStyleImg.color = selected;
                    scrollStyleImg.color = unselected;
                    break;
            }
            this.style = style;
        }
        private void PrepareColsForRows()
        {
            // The container supplies the allowed column range for this row count. The range is
            // then clamped to 2..maxCols; for example, a range of (1, 10) with maxCols 6 becomes
            // 2..6.
            Vector2int range = container.GetColsForRowsMinMax((int)rowsSlider.value);
            colsSlider.minValue = Mathf.Clamp(range.x, 2, container.maxCols);
            colsSlider.maxValue = Mathf.Clamp(range.y, 2, container.maxCols);
            colsSlider.value = Mathf.Clamp(colsSlider.value, colsSlider.minValue, colsSlider.maxValue);

            // If only one column count is allowed, the slider is locked and its handle and fill
            // are hidden.
            colsSlider.interactable = (colsSlider.minValue != colsSlider.maxValue);
            colsSlider.handleRect.gameObject.SetActive(colsSlider.minValue != colsSlider.maxValue);
            colsSlider.fillRect.gameObject.SetActive(colsSlider.minValue != colsSlider.maxValue);

            colsValueTxt.text = colsSlider.value.ToString();
        }
        public void OnColsChange()
        {
            if (connected)
                rowsSlider.value = colsSlider.value / proportion;
            colsValueTxt.text = (colsSlider.value).ToString();
        }

        public void OnRowsChange()
        {
            if (connected)
                colsSlider.value = rowsSlider.value * proportion;
            rowsValueTxt.text = rowsSlider.value.ToString();
            // Runs after the linked update, so any columns set from the proportion are then
            // clamped to the new row range.
            PrepareColsForRows();
        }

        public void Accept()
        {
            // The values are stored as strings because that is how Open parses them on the next
            // opening.
            parameters["colsNumber"] = colsSlider.value.ToString();
            parameters["rowsNumber"] = rowsSlider.value.ToString();
            parameters["style"] = style.ToString();
            parameters["sorting"] = currentSortingKey;

            // Saving happens before the refresh and the close, so the file holds the new values
            // even if the container is inactive and is not refreshed.
            Save();
            if (container.gameObject.activeInHierarchy)
                container.Refresh(1, true, true,true);
            Close();

        }

        private void Close()
        {
            self.gameObject.SetActive(false);
        }

        private void Save()
        {
            // An empty dictionary writes nothing, so any existing file on disk is kept.
            if(parameters.Count>0)
            {
                string dir = Path.GetDirectoryName(savePath);
                // CreateDirectory also creates any missing parent folders, which covers a first
                // run where GridsConfig does not exist yet.
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                IO.SaveToFile(savePath, new JSONObject(parameters).ToString());
            }
        }

        /// <summary>
        /// Static variant for saving a grid's parameters without opening the dialog; builds the
        /// same path as Open.
        /// </summary>
        public static void Save(string gridName, Dictionary<string,string> parameters)
        {
            if (parameters.Count > 0)
            {
                string path = Path.Combine(Path.Combine(Application.persistentDataPath, "GridsConfig"), gridName);
                string dir = Path.GetDirectoryName(path);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                IO.SaveToFile(path, new JSONObject(parameters).ToString());
            }
        }
    }
}
