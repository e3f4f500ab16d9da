/*
 * Lets the user browse and edit pictograms in a grid with two modes. Category mode walks the
 * pictogram tree through the container's current ID. Flat mode lists every pictogram that has a
 * parent, and any non-empty search text also switches to the flat list. The grid gets its items
 * from MyReturnList or the A-Z/Z-A sorters, which read Data.pictograms and the search text again
 * on every refresh. In edit mode, checked grid elements collect in selectedUnits, which sets which
 * edit-menu buttons are shown and is used by move, delete, edit and rename. Each of those actions
 * clears the selection afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELVIREX;
using PELVIREX.UI;
using PELVIREX.UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;
public class View_Book : ViewContainer
{
	private List<Pictogram> currentProbe = new List<Pictogram>();

	public InputField searchInput;

	public GameObject editButton;

	public GameObject deleteButton;

	public GameObject moveButton;

	/// <summary>
	/// Holds the checked elements in the order they were checked. Contains checks before each Add
	/// keep duplicates out. Enable, ShowAll, ShowCategories and most actions empty it.
	/// </summary>
	public List<IPictogramElement> selectedUnits = new List<IPictogramElement>();

	private int lastContainerID;

	public Button categoryButton;

	public Button allButton;

	/// <summary>
	/// When true and the search box is empty, the grid shows the children of the current container
	/// ID; otherwise it shows the flat list.
	/// </summary>
	public bool catalogsMode;

	public GameObject dropArea;

	public GameObject addNew;

	public GameObject containerPlaceholder;

	public Text placeholderText;

	public PictogramEditMenu editMenu;

	private static View_Book instance;

	/// <summary>
	/// Resources.FindObjectsOfTypeAll also finds inactive objects, so this works while the view is
	/// hidden. Indexing [0] throws if no View_Book exists.
	/// </summary>
	public static View_Book Instance
	{
		get
		{
			if (instance == null)
			{
				instance = Resources.FindObjectsOfTypeAll(typeof(View_Book))[0] as View_Book;
			}
			return instance;
		}
	}

	public override void Enable()
	{
		// Because ShowCategories runs here, Enable always ends in category mode with edit mode off
		// and nothing selected.
		base.Enable();
		editMenu.Disable();
		selectedUnits.Clear();
		inEditMode = false;
		addNew.SetActive(false);
		catalogsMode = false;
		ShowCategories();
		RefreshEditButton();
	}

	public void Back()
	{
		Disable();
		View_Menu.Instance.Enable();
	}

	public override void EditMode()
	{
		// Leaving edit mode drops the selection. Refresh runs before the menu update so the grid
		// redraws its marks to match selectedUnits.
		inEditMode = !inEditMode;
		editMenu.Set(inEditMode);
		addNew.SetActive(inEditMode);
		if (!inEditMode)
		{
			selectedUnits.Clear();
		}
		container.Refresh();
		ActualizeEditMenuObjects();
		base.EditMode();
	}

	public override void Disable()
	{
		base.Disable();
	}

	public void ShowAll()
	{
		categoryButton.image.color = ColorsController.Instance.unselectedButton;
		allButton.image.color = ColorsController.Instance.selectedButton;
		selectedUnits.Clear();
		catalogsMode = false;
		searchInput.text = string.Empty;
		currentProbe.Clear();
		// The grid itself is filled by MyReturnList, not from currentProbe.
		foreach (Pictogram value in Data.pictograms.Values)
		{
			if (value.Children.Count == 0 && value.Parents.Count > 0)
			{
				currentProbe.Add(value);
			}
		}
		Initialize();
	}

	public void ActualizeEditMenuObjects()
	{
		// Delete and move show for one or more selected items, edit only for exactly one. For
		// example, 2 selected shows delete and move and hides edit.
		editMenu.SetText(selectedUnits.Count.ToString());
		if (selectedUnits.Count > 0)
		{
			deleteButton.SetActive(value: true);
			moveButton.SetActive(value: true);
			editButton.SetActive(value: true);
			if (selectedUnits.Count > 1)
			{
				editButton.SetActive(value: false);
			}
		}
		else
		{
			deleteButton.SetActive(value: false);
			moveButton.SetActive(value: false);
			editButton.SetActive(value: false);
		}
	}

	public void SelectAll()
	{
		// A search shows the flat list in category mode too, so it selects from that list.
		if (catalogsMode && string.IsNullOrEmpty(searchInput.text))
		{
			// Acts as a toggle that compares only counts. If a category has 5 children and 5 units
			// are selected, the selection is cleared; otherwise the missing children are added.
			if (selectedUnits.Count == Data.pictograms[container.GetCurrentID()].Children.Count)
			{
				selectedUnits.Clear();
			}
			else
			{
				List<IPictogramElement> list = new List<IPictogramElement>();
				foreach (int child in Data.pictograms[container.GetCurrentID()].Children)
				{
					list.Add(Data.pictograms[child]);
				}
				foreach (IPictogramElement item in list)
				{
					if (!selectedUnits.Contains(item))
					{
						selectedUnits.Add(item);
					}
				}
			}
		}
		else if (selectedUnits.Count == MyReturnList(container.GetCurrentID()).Count)
		{
			selectedUnits.Clear();
		}
		else
		{
			// Only what the flat list shows is selected: pictograms in a category, matching the search.
			foreach (Pictogram value in MyReturnList(container.GetCurrentID()))
			{
				if (!selectedUnits.Contains(value))
				{
					selectedUnits.Add(value);
				}
			}
		}
		container.Refresh();
		ActualizeEditMenuObjects();
	}

	public void ShowCategories()
	{
		categoryButton.image.color = ColorsController.Instance.selectedButton;
		allButton.image.color = ColorsController.Instance.unselectedButton;
		selectedUnits.Clear();
		catalogsMode = true;
		searchInput.text = string.Empty;
		currentProbe.Clear();
		Initialize();
	}

	public void EnableWithCategories()
	{
		Enable();
		ShowCategories();
	}

	public void Initialize()
	{
		// Setting by key replaces the previous entry, so repeated Initialize calls keep one sorter
		// per key.
		container.SortingFunctions["A-Z"] = MyReturnListAsc;
		container.SortingFunctions["Z-A"] = MyReturnListDsc;
		GridContainer.PaginationStyle pagination = GridContainer.PaginationStyle.scrollWithBar;
		// Variant 2 of this setting switches pagination off and sets both flags on the container.
		// Any other variant clears the flags and uses a scroll bar.
		if (Settings.GetVariantsObjCurrentID("virtualMouse") == 2)
		{
			container.paginStyleNoEditable = true;
			container.forceStyle = true;
			pagination = GridContainer.PaginationStyle.none;
		}
		else
		{
			container.paginStyleNoEditable = false;
			container.forceStyle = false;
		}
		// MyReturnList is the unsorted item source and OnElementClick handles taps on grid
		// elements.
		container.Init("bookGrid", MyReturnList, 0, 3, 6, new Vector2(15f, 15f), OnElementClick, 0, true, null, pagination, true, true, 8);
		// Removing all back listeners before adding one keeps a single back handler however often
		// Initialize runs.
		container.OnBackEvent.RemoveAllListeners();
		container.OnContainerChange.AddListener(delegate
		{
			containerPlaceholder.SetActive(value: false);
			// The placeholder appears only in category mode when the current category has no
			// children, and its text shows the category name in upper case.
			if (catalogsMode && Data.pictograms.ContainsKey(container.GetCurrentID()))
			{
				containerPlaceholder.SetActive(Data.pictograms[container.GetCurrentID()].Children.Count == 0);
				placeholderText.text = string.Format("Brak dalszych piktogramów w symbolu \n <b>{0}</b>", Data.pictograms[container.GetCurrentID()].GetName().ToUpper());
			}
		});
		container.OnBackEvent.AddListener(delegate
		{
			// Going back while editing drops the selection made in the category being left.
			if (inEditMode)
			{
				selectedUnits.Clear();
				ActualizeEditMenuObjects();
			}
		});
	}

	private List<object> MyReturnList(int id)
	{
		// A non-empty search overrides category mode. Root pictograms (no parents) are never
		// listed. Matching is a case-insensitive substring test, so "ko" matches "Kot".
		if (!catalogsMode || !string.IsNullOrEmpty(searchInput.text))
		{
			List<object> list = new List<object>();
			{
				foreach (Pictogram value in Data.pictograms.Values)
				{
					if (value.Parents.Count <= 0)
					{
						continue;
					}
					if (!string.IsNullOrEmpty(searchInput.text))
					{
						if (value.GetName().ToLower().Contains(searchInput.text.ToLower()))
						{
							list.Add(value);
						}
					}
					else if (string.IsNullOrEmpty(searchInput.text))
					{
						list.Add(value);
					}
				}
				return list;
			}
		}
		// Child IDs that are not in Data.pictograms are skipped, so a stale ID does not throw
		// here.
		List<object> children = new List<object>();
		foreach (int child in Data.pictograms[id].Children)
		{
			if (Data.pictograms.ContainsKey(child))
			{
				children.Add(Data.pictograms[child]);
			}
		}
		return children;
	}

	private List<object> MyReturnListAsc(int id)
	{
		if (!catalogsMode || !string.IsNullOrEmpty(searchInput.text))
		{
			List<object> list = new List<object>();
			{
				// OrderBy compares names with the default string comparer, and pictograms with
				// equal names keep their dictionary order.
				foreach (Pictogram item in Enumerable.OrderBy(Data.pictograms.Values, (Pictogram x) => x.GetName()))
				{
					if (item.Parents.Count <= 0)
					{
						continue;
					}
					if (!string.IsNullOrEmpty(searchInput.text))
					{
						if (item.GetName().ToLower().Contains(searchInput.text.ToLower()))
						{
							list.Add(item);
						}
					}
					else if (string.IsNullOrEmpty(searchInput.text))
					{
						list.Add(item);
					}
				}
				return list;
			}
		}
		List<object> children = new List<object>();
		// The category branch sorts the objects returned by GetChildren instead of looking up
		// Children IDs.
		foreach (Pictogram child in Enumerable.OrderBy(Data.pictograms[id].GetChildren(), (Pictogram x) => x.GetName()))
		{
			children.Add(child);
		}
		return children;
	}

	private List<object> MyReturnListDsc(int id)
	{
		if (!catalogsMode || !string.IsNullOrEmpty(searchInput.text))
		{
			List<object> list = new List<object>();
			{
				foreach (Pictogram item in Enumerable.OrderByDescending(Data.pictograms.Values, (Pictogram x) => x.GetName()))
				{
					if (item.Parents.Count <= 0)
					{
						continue;
					}
					if (!string.IsNullOrEmpty(searchInput.text))
					{
						if (item.GetName().ToLower().Contains(searchInput.text.ToLower()))
						{
							list.Add(item);
						}
					}
					else if (string.IsNullOrEmpty(searchInput.text))
					{
						list.Add(item);
					}
				}
				return list;
			}
		}
		List<object> children = new List<object>();
		foreach (Pictogram child in Enumerable.OrderByDescending(Data.pictograms[id].GetChildren(), (Pictogram x) => x.GetName()))
		{
			children.Add(child);
		}
		return children;
	}

	public void AdditionalFunctionsForSelected()
	{
		// The quick-tools list opens only for a single selection and has one rename row.
		if (selectedUnits.Count == 1)
		{
			List<object> list = new List<object>();
			GameObject renameRow = UnityEngine.Object.Instantiate(UniversalElements.Instance.listVerticalPrefab);
			renameRow.GetComponent<ListVerticalTextElement>().Initialize(TextTranslationModule.GetWord("Zmień nazwę"), null, delegate(object o)
			{
				// Only custom pictograms can be renamed. Disable then Enable rebuilds the view,
				// which also returns to category mode and clears the selection.
				if (Data.pictograms[selectedUnits[0].GetID()].IsCustom())
				{
					PopUpText.Create("Zmień nazwę", Data.pictograms[selectedUnits[0].GetID()].GetName(), null, delegate(string s)
					{
						Data.pictograms[selectedUnits[0].GetID()].SetName(s);
						Disable();
						Enable();
					}, Data.pictograms[selectedUnits[0].GetID()].GetName());
				}
				// The list closes whether or not the rename popup was opened.
				o.Convert<ListVerticalTextElement>().listController.Clear();
			}, 1);
			list.Add(renameRow);
			ListController.Create("Szybki przybornik", list, null, false, false, null, false, 6f);
		}
	}

	public void OnCheckMarkClick(GridElement ge)
	{
		// Check-mark clicks do nothing outside edit mode; inside it they toggle membership and the
		// element's mark together.
		if (inEditMode)
		{
			if (selectedUnits.Contains(ge.pictogramElement))
			{
				selectedUnits.Remove(ge.pictogramElement);
				ge.UnMark();
			}
			else
			{
				selectedUnits.Add(ge.pictogramElement);
				ge.Mark();
			}
			ActualizeEditMenuObjects();
		}
	}

	private void OnElementClick(object o)
	{
		GridElement gridElement = o as GridElement;
		if (catalogsMode)
		{
			// The search is cleared before Change, so MyReturnList takes the children branch for
			// the new container ID.
			searchInput.text = string.Empty;
			container.Change(gridElement.pictogramElement.GetPictogramID());
			if (inEditMode)
			{
				selectedUnits.Clear();
				ActualizeEditMenuObjects();
			}
		}
		else
		{
			// In flat mode a tap reads the pictogram's name aloud instead of navigating.
			SpeakerController.Read(Data.pictograms[gridElement.pictogramElement.GetPictogramID()].GetName());
		}
	}

	public void MoveSelected()
	{
		// Moving needs category mode because the old parent is taken from the container's current
		// ID.
		if (!catalogsMode)
		{
			Information.Create("Uwaga", "Aby przenosić piktogramy przejdź do zakłądki Kategorie", null, Information.InfoType.Warning);
		}
		else if (selectedUnits.Count == 0)
		{
			Information.Create("Uwaga", "Musisz zaznaczyć przynajmniej jeden piktogram", null, Information.InfoType.Warning);
		}
		else
		{
			View_PlacePicker.Instance.Enable("Przenieś piktogram do:", delegate(object o)
			{
				// A null result from the picker leaves the selection and data unchanged.
				if (o != null)
				{
					int id = (int)o;
					bool skipped = false;
					foreach (IPictogramElement selectedUnit in selectedUnits)
					{
						// A custom pictogram moves by losing the current container as a parent and
						// gaining the target. Base pictograms and moves of a pictogram into itself
						// are skipped, and one warning covers them all.
						if (Data.pictograms[selectedUnit.GetPictogramID()].IsCustom() && selectedUnit.GetPictogramID() != id)
						{
							Data.pictograms[selectedUnit.GetPictogramID()].RemoveParent(container.GetCurrentID());
							Data.pictograms[selectedUnit.GetPictogramID()].AddParent(id);
						}
						else
						{
							skipped = true;
						}
					}
					if (skipped)
					{
						Information.Create("Uwaga!", "Pominięto przeniesienie niektórych elementów.", null, Information.InfoType.Warning);
					}
					selectedUnits.Clear();
					container.Refresh();
					ActualizeEditMenuObjects();
				}
			});
		}
	}

	public void DeleteSelected()
	{
		if (selectedUnits.Count == 0)
		{
			Information.Create("Uwaga", "Musisz zaznaczyć przynajmniej jeden piktogram", null, Information.InfoType.Warning);
			return;
		}
		PopUpYesNo.Create(string.Format(TextTranslationModule.GetWord("Usunąć {0} element/-y?"), selectedUnits.Count), null, delegate
		{
			bool skipped = false;
			// Only custom pictograms are removed; base ones are skipped and reported after the
			// grid refreshes.
			foreach (IPictogramElement selectedUnit in selectedUnits)
			{
				if (Data.pictograms[selectedUnit.GetPictogramID()].IsCustom())
				{
					Data.pictograms[selectedUnit.GetPictogramID()].RemovePictogram();
				}
				else
				{
					skipped = true;
				}
			}
			selectedUnits.Clear();
			container.Refresh();
			ActualizeEditMenuObjects();
			if (skipped)
			{
				Information.Create("Uwaga!", "Zaznaczono piktogramy podstawowe. Pominięto ich usunięcie", null, Information.InfoType.Warning);
			}
		});
	}

	public void EditSelected()
	{
		// Any count other than one, including zero, shows a warning and stops.
		if (selectedUnits.Count != 1)
		{
			Information.Create("Uwaga", "Dla edycji musisz zaznaczyć tylko jeden piktogram", null, Information.InfoType.Warning);
			return;
		}
		View_EditElement.Instance.EnableFromView(Data.pictograms[selectedUnits[0].GetPictogramID()], delegate
		{
			// Enable sets inEditMode to false, so the following EditMode call switches it back on
			// and returns the user to editing.
			Instance.Enable();
			Instance.EditMode();
		}, Instance.container);
		// The view is disabled after the editor opens, and the selection is cleared so it does not
		// survive the return.
		Instance.Disable();
		selectedUnits.Clear();
		ActualizeEditMenuObjects();
	}

	public void GoToNewPictogram()
	{
		// After the new pictogram is created, the view reopens and jumps to the grid's last page.
		// The current container ID is passed to the new-pictogram view.
		View_NewPictogramType.Instance.EnableFromContainer(delegate
		{
			if (catalogsMode)
			{
				EnableWithCategories();
			}
			else
			{
				Enable();
			}
			container.LastPage();
		}, container.GetCurrentID());
		Disable();
	}
}
