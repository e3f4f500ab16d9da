/*
 * Shows a scrollable list dialog of prefab rows with optional add, search and close behaviour.
 * Both Create overloads instantiate the list prefab and call Enable. Enable sizes rows from the
 * container height, shows or hides the add and search buttons, adds each row through AddElement
 * and, when a View_LeftMenu exists, registers Disable as its return handler. Rows are kept in
 * myList, which OnSearchEdit filters by title and Clear uses to clear each row before destroying
 * the list. Disable runs the additional callback before Clear.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX.UI
{
    public class ListController : MonoBehaviour, IClear
    {
        public List<GameObject> myList = new List<GameObject>();
        public Text title;
        public GameObject addButton, searchButton, scrollBar;
        public RectTransform container;
        public InputField searchIF;
        private float elementsHeight;
        public ObjectMethod addDelegate;
        public VoidMethod additional;
        private bool nestedScroll;

        public static GameObject Create(string title, List<SimpleListElement> elements)
        {
            title = TextTranslationModule.GetWord(title);
            // An empty element list creates nothing and returns null, so callers must check the
            // result.
            if (elements.Count > 0)
            {
                GameObject listGO = Instantiate(UniversalElements.Instance.list);
                UniversalElements.ResetElementInCanvas(listGO.GetComponent<RectTransform>());
                List<object> list = new List<object>();
                foreach (SimpleListElement element in elements)
                {
                    GameObject go = Instantiate(View_EditElement.Instance.listVerticalPrefab);
                    // Each row wraps its element's callback, so a row whose callback is null does
                    // nothing when used.
                    go.GetComponent<ListVerticalTextElement>().Initialize(element.title, o =>
                    {
                        if (element.callback != null)
                        {
                            element.callback();
                        }
                    },true);
                    list.Add(go);
                }
                // This overload fixes the options: no add button, no search, six rows visible and
                // no nested scrolling.
                listGO.GetComponent<ListController>().Enable(title, list, null, false, false, null, false, 6);
                return listGO;
            }
            return null;
        }

        public static GameObject Create(string title, List<object> list, ObjectMethod addDelegate = null,
                                        bool searchEnabled = true, bool fillAll = false,
                                        VoidMethod additional = null, bool nestedScroll = false, float elementsVisibleAtOnce = 6)
        {
            title = TextTranslationModule.GetWord(title);
            GameObject listGO = Instantiate(UniversalElements.Instance.list);
            UniversalElements.ResetElementInCanvas(listGO.GetComponent<RectTransform>());
            listGO.GetComponent<ListController>().Enable(title, list, addDelegate, searchEnabled, fillAll, additional, nestedScroll, elementsVisibleAtOnce);
            return listGO;
        }

        public void AddButton()
        {
            addDelegate(this);
        }

        public void AddElement(object o)
        {
            // Elements must be GameObjects with a LayoutElement. Any other object leaves go null
            // and fails on the next line.
            GameObject go = o as GameObject;
            go.transform.SetParent(container);
            go.transform.localScale = Vector3.one;
            go.GetComponent<LayoutElement>().preferredHeight = elementsHeight;
            myList.Add(go);

            // Rows that implement IListControllerChanger get a reference to this list.
            IListControllerChanger lc = go.GetComponent<IListControllerChanger>();
            if (lc != null)
            {
                lc.SetList(this);
            }
            if (nestedScroll)
            {
                IScrollNested iScroll = go.GetComponent<IScrollNested>();
                if (iScroll != null)
                {
                    // Nested rows receive the ScrollRect on the container's parent.
                    iScroll.SetNestedContainer(container.parent.GetComponent<ScrollRect>());
                }
                else
                {
                    "Null".Log();
                }
            }
        }

        public void Enable(string title, List<object> list, ObjectMethod addDelegate, bool searchEnabled, bool fillAll, VoidMethod additional, bool nestedScroll, float elementsVisibleAtOnce)
        {
            this.additional = additional;
            this.nestedScroll = nestedScroll;
            if (!searchEnabled)
            {
                searchButton.SetActive(false);
            }
            if (fillAll)
            {
                // With fillAll, each row gets an equal share of the container height minus 2
                // units, so a 600 unit container and 4 rows give rows of 148. Scrolling is
                // switched off because all rows fit.
                elementsHeight = container.rect.height / list.Count - 2;
                container.parent.GetComponent<ScrollRect>().enabled = false;
            }
            else
            {
                // Otherwise rows are sized so that elementsVisibleAtOnce of them fit, so 600 / 6
                // gives 100 per row.
                elementsHeight = container.rect.height / elementsVisibleAtOnce;
            }
            if (addDelegate != null)
            {
                this.addDelegate = addDelegate;
                addButton.SetActive(true);
                // The add button takes the same height as a row.
                addButton.GetComponent<LayoutElement>().preferredHeight = elementsHeight;
            }
            this.title.text = title;
            foreach (var o in list)
            {
                AddElement(o);
            }
            if (Resources.FindObjectsOfTypeAll(typeof(View_LeftMenu)).Length > 0)
            {
                View_LeftMenu.Instance.SetReturnMethod(Disable);
            }
        }

        public void Clear()
        {
            foreach (GameObject go in myList)
            {
                // Destroyed rows compare as null in Unity and are skipped, and every live row must
                // carry an IClear component.
                if (go)
                {
                    go.GetComponent<IClear>().Clear();
                }
            }
            Destroy(gameObject);

            if (Resources.FindObjectsOfTypeAll(typeof(View_LeftMenu)).Length > 0)
            {
                View_LeftMenu.Instance.SetReturnMethod(null);
            }
        }

        public void Disable()
        {
            if (additional != null)
            {
                additional();
            }
            Clear();
        }

        public void SearchButton()
        {
            searchIF.gameObject.SetActive(!searchIF.gameObject.activeSelf);
            if (!searchIF.gameObject.activeSelf)
            {
                // Hiding the search field resets the filter so all rows reappear.
                searchIF.text = string.Empty;
                OnSearchEdit();
            }
            else
            {
                searchIF.Select();
            }
        }

        public void OnSearchEdit()
        {
            foreach (GameObject go in myList)
            {
                ISearchable search = go.GetComponent<ISearchable>();
                if (search != null)
                {
                    // Matching is a case-insensitive substring test, so "pel" shows a row titled
                    // "Pelvis". An empty search shows every row, and rows without ISearchable are
                    // always shown.
                    if (search.GetTitle().ToLower().Contains(searchIF.text.ToLower()) || string.IsNullOrEmpty(searchIF.text))
                    {
                        go.SetActive(true);
                    }
                    else
                    {
                        go.SetActive(false);
                    }
                }
                else
                {
                    go.SetActive(true);
                }
            }
        }
    }
}

public class SimpleListElement
{
    public string title;
    public PELVIREX.VoidMethod callback;
}
