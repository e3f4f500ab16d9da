/*
 * Turns a list of objects into a multi-page PDF of rows × cols grids. Open checks the list, and
 * the sliders set the grid shape and page count on a sample page. Generate clones that sample page
 * once per page into its own RenderCanvas and fills its cells with elements. A
 * GridPagePrintElementsCollector counts each page's element load events and, once all have loaded,
 * renders the page to a texture and calls PageReady. When every page has reported, the textures
 * are written in page order as JPG images into the PDF, and all temporary objects are destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;

namespace PELVIREX
{
    public class GridToPDF : MonoBehaviourPELVIREX
    {
        public RectTransform samplePage;
        public AspectRatioFitter aspect;
        public float aspectHorizontal = 1.414286f;
        public float aspectVertical = 0.7070705f;

        public List<GameObject> rowsGo = new List<GameObject>();

        public List<object> initList;
        public GameObject[] cells;

        public GameObject elementPrefab;

        public GameObject rendererPrefab;

        public Image horBtnImg, verBtnImg;
        public Color selected, unselected;

        public Slider colsSlider, rowsSlider;
        public Text pagesTxt, elementsTxt, colsTxt, rowsTxt, tilteTxt,nrTxt;
        public Transform gear;
        public Button openBtn,generateBtn;
        public InputField filePathInputField;

        /// <summary>
        /// Kept between openings, so each Open brings back the last grid shape that was used.
        /// </summary>
        public int cols = 5;
        public int rows = 5;
        public int pixels = 720;

        /// <summary>
        /// The area inside the render where the page sits; Generate sets it and each collector
        /// passes it to Render.
        /// </summary>
        [HideInInspector]
        public Rect rect;

        private List<IGridElement> elements = new List<IGridElement>();
        private List<GameObject> renderers = new List<GameObject>();
        private List<GridPagePrintElementsCollector> collectors = new List<GridPagePrintElementsCollector>();

        private int perpage;
        private int pagesNumber;
        /// <summary>
        /// Counts pages whose textures are done; PageReady compares it with pagesNumber to know
        /// when to build the PDF.
        /// </summary>
        private int collectorsReady;
        static GridToPDF self;
        string attacName = "cyrorixPDF.pdf";
        string catName = "CYRORIX_PDF";
        static bool _isexist;
        public static bool isExist { get {return _isexist; } }
        public override void OnAppStart()
        {
            // On failure the error is logged and attacName stays a bare file name, but the
            // instance is still registered and isExist still becomes true.
            try { catName = Path.Combine(AndroidJavaUti.ExternalStorage, catName);
                if (!Directory.Exists(catName)) Directory.CreateDirectory(catName);
                attacName = Path.Combine(catName,attacName);
            } catch (Exception E) { Debug.Log(E.ToString()); }
            _isexist = true;
            self = this;
        }
        public static void Open(List<object> objectsList, string title)
        {
            self.OpenSelf(objectsList, title);
        }
        private void OpenSelf(List<object> objectsList, string title)
        {
            // An empty list shows a notice and leaves the dialog closed, so pagesNumber is never
            // zero when Generate runs.
            if (objectsList.Count==0)
            {
                PELVIREX.UI.Dialogs.Information.Create(MyExtensions.LangGet("attention"), MyExtensions.LangGet("noElements"));
                return;
            }

            openBtn.interactable = false;
            filePathInputField.gameObject.SetActive(false);


            gameObject.SetActive(true);
            // The list is copied, so later changes to the caller's list do not change the pages.
            initList = new List<object>(objectsList);
            tilteTxt.text = title;
            elementsTxt.text = initList.Count.ToString();

            SetCols(cols);
            SetRows(rows);
            SetHorizontal();

            CalculatePages();
        }
        public void SetRowsFromSlider()
        {
            SetRows((int)rowsSlider.value);
            CalculatePages();
        }
        private void SetRows(int number)
        {
            rows = number;

            // number must not be more than rowsGo.Count, or the list indexer throws
            // ArgumentOutOfRangeException.
            for (int i = 0; i < number; i++)
            {
                rowsGo[i].SetActive(true);
            }
            for (int i = number; i < rowsGo.Count; i++)
            {
                rowsGo[i].SetActive(false);
            }
            rowsTxt.text = rows.ToString();
        }
        public void SetColsFromSlider()
        {
            SetCols((int)colsSlider.value);
            CalculatePages();
        }
        private void SetCols (int number)
        {
            cols = number;
            // cells is a flat array in row order. With 35 cells and 5 rows there are 7 per row, so
            // setting 4 columns turns on cells 0–3 and turns off cells 4–6 in every row; row 2
            // starts at index 14.
            int cellsInRow = cells.Length / rowsGo.Count;
            for (int i = 0; i < rowsGo.Count; i++)
            {
                int first = i * cellsInRow;

                for (int j = 0; j < number; j++)
                {
                    cells[first + j].SetActive(true);
                }
                for (int j = number; j < cellsInRow; j++)
                {
                    cells[first + j].SetActive(false);
                }
            }
            colsTxt.text = cols.ToString();
        }

        public void SetVertical()
        {
            horBtnImg.color = unselected;
            verBtnImg.color = selected;
            aspect.aspectRatio = aspectVertical;
        }
        public void SetHorizontal()
        {
            horBtnImg.color = selected;
            verBtnImg.color = unselected;
            aspect.aspectRatio = aspectHorizontal;
        }

        private void CalculatePages()
        {
            perpage = rows * cols;
            // The last page takes what is left over. For example, 23 objects on a 4 × 5 grid give
            // 20 per page, so 2 pages, with 3 items on the second.
            pagesNumber = Mathf.CeilToInt((float)initList.Count / perpage);
            pagesTxt.text = pagesNumber.ToString();

        }
        public void Generate()
        {
            // Enabling the component starts Update, which spins the gear until PageReady turns it
            // off.
            enabled = true;
            gear.gameObject.SetActive(true);
            openBtn.interactable = false;
            // One run at a time: the runs would share the collectors, renderers and page count.
            generateBtn.interactable = false;
            filePathInputField.gameObject.SetActive(false);
            //print sample
            Color backColor = cells[0].GetComponent<Image>().color;
            // The cells are made white before any page is cloned, so the rendered pages have white
            // cells; the original color is put back once every clone exists.
            for (int i = 0; i < cells.Length; i++)
            {
                cells[i].GetComponent<Image>().color = Color.white;
            }

            // The render area matches the screen's aspect at a height of pixels; a 1920 × 1080
            // screen with pixels 720 gives a width of 1280.
            float width = (float)Screen.width / Screen.height * pixels;
            Vector2 size = UICalc.MatchAspectUpTo(samplePage.rect.width, samplePage.rect.height, width, pixels);
            // Centers the page size inside the width × pixels area.
            rect = new Rect((width - size.x) / 2, (pixels - size.y) / 2, size.x, size.y);

            //select image size
            float min = Mathf.Min(size.y/rows,size.x/cols);
            Debug.Log("min: " + min);
            int[] res = new int[] { 50, 150, 400,700,1000};

            int select = 0;
            // Picks the res entry nearest the smallest cell side. A side of 180 gives differences
            // 130, 30, 220, … so index 1 is chosen. Ties keep the lower index because the
            // comparison is strict.
            int diff = (int)Mathf.Abs(res[0] - min);
            for(int i=1;i<res.Length;i++)
            {
                int currentDiff = (int)Mathf.Abs(res[i] - min);
                if (currentDiff < diff)
                {
                    select = i;
                    diff = currentDiff;
                }
            }
            // The chosen index is cast directly to the enum, so the enum's order must match res.
            ImageUtility.ImageSize imRes = (ImageUtility.ImageSize)select;
            Debug.Log(imRes);
            //print

            for (int i = 0; i < pagesNumber; i++)
            {
                // from and to bound this page's slice of initList; to is capped at the list length
                // for the last page.
                int from = i * perpage;
                int to = from + perpage;
                if (to > initList.Count)
                    to = initList.Count;

                GameObject go = Instantiate(rendererPrefab);
                renderers.Add(go);
                // Each renderer is placed at its own x offset, so no two page canvases share a
                // position.
                go.transform.position = new Vector3((1 + i) * 100, 0, 0);
                RenderCanvas rc = go.GetComponent<RenderCanvas>();

                // Expects to − from load events, one from each element created on this page.
                GridPagePrintElementsCollector collector = new GridPagePrintElementsCollector(rc, to - from, this, i);
                collectors.Add(collector);

                nrTxt.text = (i + 1).ToString() + "/" + pagesNumber.ToString();


                GameObject pageGO = Instantiate(samplePage.gameObject);
                pageGO.transform.SetParent(rc.canvasTransform);
                pageGO.transform.localPosition = Vector3.zero;
                pageGO.transform.localScale = Vector3.one;
                RectTransform pageRT = pageGO.GetComponent<RectTransform>();
                pageRT.sizeDelta = size;

                GameObject verParentGameObject = pageGO.GetComponentsInChildren<VerticalLayoutGroup>()[0].gameObject;
                // GetComponentsInChildren skips inactive objects by default, so the cells hidden
                // by SetRows and SetCols on the sample page are not among these targets.
                Image[] imgs = verParentGameObject.GetComponentsInChildren<Image>();
                int imgNr = 0;
                for (int j = from; j < to; j++)
                {
                    //spawn element
                    GameObject goElem = Instantiate(elementPrefab);
                    IGridElement elem = goElem.GetComponent<IGridElement>();
                    goElem.GetComponent<GridElement>().imageSize = imRes;
                    // Each element's loaded event advances the collector. A page renders only
                    // after every one of its elements has fired this.
                    goElem.GetComponent<GridElement>().loaded.AddListener(collector.Increment);
                    goElem.SetActive(true);
                    elem.Init(initList[j]);
                    goElem.transform.SetParent(imgs[imgNr].transform, false);
                    RectTransform goRT = goElem.GetComponent<RectTransform>();
                    // With zero offsets, the element fills its cell image.
                    goRT.anchorMax = Vector2.one;

                    goRT.offsetMin = Vector2.zero;
                    goRT.offsetMax = Vector2.zero;
                    elements.Add(elem);
                    imgNr++;
                }
            }
            //revert cells colors
            for (int i = 0; i < cells.Length; i++)
            {
                cells[i].GetComponent<Image>().color = backColor;
            }

        }
        private void Update()
        {
            // Turns the gear about 10 degrees per second while the component is enabled.
            gear.localEulerAngles = new Vector3(gear.localEulerAngles.x, gear.localEulerAngles.y, gear.localEulerAngles.z + Time.deltaTime * 10);
        }
        public void PageReady()
        {
            collectorsReady++;
            // Runs once, when the last page reports, whatever order the pages finished in.
            if (collectorsReady == pagesNumber)
            {
                enabled = false;
                gear.gameObject.SetActive(false);
                CreatePDF();
                // Clear runs after the PDF is written, because it destroys the textures that
                // CreatePDF encodes.
                Clear();
                generateBtn.interactable = true;
            }
        }
        public void Close()
        {
            gameObject.SetActive(false);
        }
        private void CreatePDF()
        {
            try
            {
                sharpPDF.pdfDocument pdf = new sharpPDF.pdfDocument("Things I Mean " + DateTime.Now.ToString(), "Me");
                // Collectors finish in any order, so they are sorted by pageID to put the pages in
                // sequence.
                collectors.Sort((x, y) => x.pageID - y.pageID);
                for (int i = 0; i < collectors.Count; i++)
                {
                    sharpPDF.pdfPage pdfPage = pdf.addPage(collectors[i].texture.height, collectors[i].texture.width);

                    // Each page holds one full-size JPG, encoded at quality 100, of that page's
                    // render.
                    pdfPage.newAddImage(collectors[i].texture.EncodeToJPG(100), collectors[i].texture.width, collectors[i].texture.height, 0, 0);
                }
                pdf.createPDF(attacName);
                openBtn.interactable = true;
                filePathInputField.gameObject.SetActive(true);
                filePathInputField.text = string.Format(Lang.Get("fileSaved"), attacName);
            }
            catch (Exception E)
            {
                Debug.LogWarning(E.ToString());
                PELVIREX.UI.Dialogs.Information.Create(Lang.Get("alert_warning"), Lang.Get("fileCreate_failed"));
            }
        }
        public void OpenPDF()
        {
            // If the file is missing, the open button is disabled until the next successful
            // CreatePDF enables it again.
            if (File.Exists(attacName))
            {
                AndroidJavaUti.URL.Open(attacName);
            }
            else
            {
                PELVIREX.UI.Dialogs.Information.Create(MyExtensions.LangGet("error"), MyExtensions.LangGet("fileLoad_failed"), null, PELVIREX.UI.Dialogs.Information.InfoType.Error);
                openBtn.interactable = false;
            }

        }
        private void Clear()
        {
            // Element cleanup comes first, then the renderers are destroyed. The textures are
            // destroyed explicitly because Unity does not free Texture2D objects on its own.
            for (int i = 0; i < elements.Count; i++)
            {
                elements[i].Clear();
            }
            for (int i = 0; i < renderers.Count; i++)
            {
                Destroy(renderers[i]);
            }
            for (int i = 0; i < collectors.Count; i++)
            {
                Destroy(collectors[i].texture);
            }
            collectors.Clear();
            renderers.Clear();
            elements.Clear();
            // Resetting the counter lets the next Generate count its pages from zero.
            collectorsReady = 0;
        }
        
    }
    /// <summary>
    /// Collects one page's element load events and, once the expected count is reached, renders the
    /// page and reports its texture back to the GridToPDF that owns it.
    /// </summary>
    public class GridPagePrintElementsCollector
    {
        public Texture2D texture;
        private RenderCanvas renderCanvas;

        private int counter;
        private int elementsNumber;
        private GridToPDF gridtopdf;

        public int pageID;

        public GridPagePrintElementsCollector(RenderCanvas renderCanvas, int elementsNumber, GridToPDF gridtopdf, int pageID)
        {
            counter = 0;
            this.elementsNumber = elementsNumber;
            this.renderCanvas = renderCanvas;
            this.gridtopdf = gridtopdf;

            this.pageID = pageID;
        }
        public void Increment()
        {
            counter++;
            // The equality test fires exactly once per page. Later events push the counter past
            // elementsNumber and do not render again.
            if (counter == elementsNumber)
            {
                // Renders at a height of gridtopdf.pixels, cropped to the rect that Generate
                // computed; the result comes back through SetTexture.
                renderCanvas.Render(RenderCanvas.Dimension.Height, gridtopdf.pixels, SetTexture, gridtopdf.rect, false);
            }
        }
        private void SetTexture(Texture2D texture)
        {
            // The texture is stored before PageReady is called, because the last call leads
            // straight to CreatePDF, which reads every collector's texture.
            this.texture = texture;
            gridtopdf.PageReady();
        }
    }
}
