/*
 * Drives one visible row of a HierarchyContainer. Init rebinds a pooled row to a node, indents it
 * by level and builds its content from the node's custom prefab, the container's element prefab or
 * a text panel. It then picks an opened, closed or leaf sprite. Action toggles the node: the
 * container inserts or removes the rows below it, and the node's id is added to or removed from
 * the container's opened set. Init reads that set back when the row is reused.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX
{
    public class HierarchyContainerRow : MonoBehaviour
    {
        public Text title;
        public Image image;
        public Button button;
        public RectTransform panel;
        public RectTransform rowContent;
        /// <summary>
        /// Replaced on every Init; its initObject is what the container uses to find this row's
        /// position in its list.
        /// </summary>
        HierarchyContainerElement element;
        public HierarchyContainerElement Element { get { return element; } }
        HierarchyContainer container;
        /// <summary>
        /// Mirrors whether this node's id is in container.openedDictionary; Init, Open and Close
        /// each set it.
        /// </summary>
        public bool opened = false;

        private int lvl;
        public int Level { get { return lvl; } }
        /// <summary>
        /// Recomputed from the container on every access, so it follows the current data; for JSON
        /// nodes a new list is built on each call.
        /// </summary>
        public System.Collections.Generic.List<object> Children
        {
            get
            {
                return container.GetInitObjectChildren(Element.initObject);
            }
        }

        /// <summary>
        /// Initialize row in HierarchyContainerRow.
        /// </summary>
        /// <param name="initObject">Data for initialization.</param>
        /// <param name="rowLvl">Shift for row left side depands on row level in hierarchy.</param>
        public void Init(HierarchyContainer container, object initObject, int rowLvl)
        {
            lvl = rowLvl;
            this.container = container;
            // Destroys content left over from the node this row showed before, because the
            // container reuses rows for different nodes while scrolling.
            Clear();

            RectTransform rt = gameObject.GetComponent<RectTransform>();
            rt.sizeDelta = container.rowPrefab.GetComponent<RectTransform>().sizeDelta;

            // Indents the content by level: with levelSpacing 10, a level 2 row starts 20 units
            // from the left edge.
            rowContent.offsetMin = new Vector2(container.levelSpacing * rowLvl, 0);

            // custom stays null for any init object that is not a CustomHI, which selects one of
            // the other two branches.
            CustomHI custom = null;
            try
            {
                custom = (initObject as CustomHI);
            }
            catch (System.Exception)
            {
            }


            // Custom prefab path: the prefab's IInit receives custom.data rather than the
            // CustomHI, while the element keeps the CustomHI so ids and names still resolve.
            if (custom != null && custom.customPrefab != null)
            {
                GameObject go = Instantiate(custom.customPrefab);
                element = go.AddComponent<HierarchyContainerElement>();
                element.Init(initObject, container);
                IInit init = go.GetComponent<IInit>();
                if (init != null)
                {
                    init.Init(custom.data);
                }
                go.transform.SetParent(rowContent);
                RectTransform rowRT = go.GetComponent<RectTransform>();
                rowRT.localScale = Vector2.one;
                rowRT.anchorMin = new Vector2(0, 0);
                rowRT.anchorMax = new Vector2(1, 1);
                // Stretches the content over the row, leaving 50 units free on the left.
                rowRT.offsetMin = new Vector2(50, 0);
                rowRT.offsetMax = new Vector2(0, 0);
                Debug.Log(rowRT.localScale);
            }
            else if (container.elementPrefab != null)
            {
                // Container element prefab path: here IInit receives the whole init object.
                GameObject go = Instantiate(container.elementPrefab);
                element = go.AddComponent<HierarchyContainerElement>();
                element.Init(initObject, container);
                IInit init = go.GetComponent<IInit>();
                if (init != null)
                {
                    init.Init(initObject);
                }
                go.transform.SetParent(rowContent);
                RectTransform rowRT = go.GetComponent<RectTransform>();
                rowRT.localScale = Vector2.one;
                rowRT.anchorMin = new Vector2(0, 0);
                rowRT.anchorMax = new Vector2(1, 1);
                rowRT.offsetMin = new Vector2(50, 0);
                rowRT.offsetMax = new Vector2(0, 0);
            }
            else
            {
                // Fallback text panel: fills rowContent completely and supplies the title Text
                // that is set below.
                panel = Instantiate(container.textpanelPrefab).GetComponent<RectTransform>();
                panel.SetParent(rowContent);
                panel.localScale = Vector2.one;
                panel.anchorMin = new Vector2(0, 0);
                panel.anchorMax = new Vector2(1, 1);
                panel.offsetMin = new Vector2(0, 0);
                panel.offsetMax = new Vector2(0, 0);
                this.title = panel.GetComponentInChildren<Text>();
                element = panel.GetComponent<HierarchyContainerElement>();
                // The transparent Image and the click Button are added only when the panel prefab
                // has no element of its own.
                if (element == null)
                {
                    element = panel.gameObject.AddComponent<HierarchyContainerElement>();
                    panel.gameObject.AddComponent<Image>().color = Color.clear;
                    Button button = panel.gameObject.AddComponent<Button>();
                    if (container.OnClick != null)
                    {
                        // The lambda reads the element field when clicked, so it reports whatever
                        // element the row holds at that moment.
                        button.onClick.AddListener(() => { container.OnClick(element); });
                    }
                }
                element.Init(initObject, container);
            }

            // Only the text panel branch sets title here; Clear resets it to null when it destroys
            // a panel.
            if (this.title != null)
            {
                this.title.text = container.GetInitObjectName(initObject);
            }
            // Opened state comes from the container's id set, so a row recycled onto a node that
            // was opened earlier shows it as opened without extra work.
            opened = container.openedDictionary.Contains(container.GetInitObjectID(element.initObject));
            if (opened == true)
            {
                image.sprite = container.opened;
                button.interactable = true;
            }
            else if ((Children.Count > 0))
            {
                image.sprite = container.closed;
                button.interactable = true;
            }
            else
            {
                image.sprite = container.leaf;
                button.interactable = false;
            }
        }

        /// <summary>
        /// Switches between Close and Open based on the opened flag.
        /// </summary>
        public void Action()
        {
            if (opened)
            {
                Close();
            }
            else
            {
                Open();
            }
        }
        /// <summary>
        /// Opens leaf and completes list.
        /// </summary>
        private void Open()
        {
            // InsertRows finds this node, splices its children in right after it and schedules a
            // refresh for the end of the frame, by which time the id below is already in the set.
            container.InsertRows(this);
            container.openedDictionary.Add(container.GetInitObjectID(element.initObject));
            opened = true;
            image.sprite = container.opened;
        }

        /// <summary>
        /// Closes leaf and completes list.
        /// </summary>
        private void Close()
        {
            // RemoveRows drops the children and any deeper rows after them. Opened descendants
            // keep their ids, so reopening this node expands them again.
            container.RemoveRows(this);
            container.openedDictionary.Remove(container.GetInitObjectID(element.initObject));
            opened = false;
            image.sprite = container.closed;
        }

        /// <summary>
        /// Destroys row content.
        /// </summary>
        public void Clear()
        {
            // Content with an IClear component gets to release its state before it is destroyed.
            if (element != null)
            {
                IClear clear = element.GetComponent<IClear>();
                if (clear != null)
                {
                    clear.Clear();
                }
                Destroy(element.gameObject);
            } 
            if (panel != null)
            {
                Destroy(panel.gameObject);
                title = null;
            }
        }

        /// <summary>
        /// Destroys row object.
        /// </summary>
        public void Destroy()
        {
            // Content is removed first, then the row object itself.
            Clear();
            Destroy(gameObject);
        }
    }
}
