/*
 * Builds a tab of coloured pictogram grids, one per pictogram type that has entries in the current
 * view, each with a toggle button. Open sorts the view's references by type colour, creates a
 * container and a button per non-empty type, then LoadJson restores which containers are shown
 * from a per-colour-code settings file. Every visibility change goes through SetActive, which
 * queues the type name; the ContainersInit coroutine fills one shown, still-empty grid per frame.
 * Toggles are written back with SaveJson, and Close destroys every container and button so the
 * next Open starts from an empty state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELVIREX;
using PELVIREX.UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class that handles one of the two main Tabs.
/// </summary>
public class ContainerCascade : MonoBehaviour
{
	public GameObject prefabContainer, prefabButton;
	public ScrollRect parentScrollRect;
	public RectTransform content;
	public Animator animator;

	/// <summary>
	/// Containers and their toggle button images share the same key, the type name shown on the
	/// button, so both dictionaries must hold the same keys.
	/// </summary>
	Dictionary<string, PELVIREX.GridContainer> containers = new Dictionary<string, PELVIREX.GridContainer>();
	Dictionary<string, Image> buttons = new Dictionary<string, Image>();
	public int order = 1;
	public string myName = "ContainerCascade";

	int colorCode;
	/// <summary>
	/// Type names waiting for their grid to be filled; drained one per frame by ContainersInit.
	/// </summary>
	Queue containersQueue = new Queue();
	/// <summary>
	/// Awake turns this into a full path under persistentDataPath/Config, and the colour code is
	/// appended when reading or writing, e.g. ".../Config/cascade_container1" for code 1.
	/// </summary>
	string settingsPath = "cascade_container";
	/// <summary>
	/// Reference lists per type name; the grid's data callback reads from here, so entries must
	/// stay until the grid no longer needs them.
	/// </summary>
	Dictionary<string, List<object>> dicLists = new Dictionary<string, List<object>>();
	JSONObject jsonParams;
	/// <summary>
	/// initializing is true while ContainersInit runs, which keeps a second copy of the coroutine
	/// from starting.
	/// </summary>
	bool opened, remember, initializing;


	private void Awake()
	{
		string path = Path.Combine(Application.persistentDataPath, "Config");
		settingsPath = Path.Combine(path, settingsPath);
		if (!Directory.Exists(path))
		{
			Directory.CreateDirectory(path);
		}
	}

	public void OpenClose()
	{
		if (View_Main.Instance.inEditMode)
		{
			Information.Create("information".LangGet(), "naInEditMode".LangGet());
		}
		else if (opened == true)
		{
			Close();
		}
		else 
		{
			Open();
		}
	}

	void ElementClick(object o)
	{
		var element = o as GridElement;
		View_Main.Instance.sentenceBar.AddToBar(element.pictogram);
	}

	// Load params json from file
	void LoadJson()
	{
		// Each colour code has its own file, so visibility is remembered separately for each
		// colour scheme.
		string file = settingsPath + colorCode;
		if (File.Exists(file))
		{
			jsonParams = new JSONObject(PELVIREX.IO.ReadFromFile(file));

			foreach (var c in containers)
			{
				if (jsonParams.HasField(c.Key))
				{
					// A type with no saved entry, or no file at all, is shown by default.
					SetActive(c.Key, jsonParams[c.Key].b);
				}
				else
				{
					SetActive(c.Key, true);
				}
			}
		}
		else
		{
			jsonParams = new JSONObject();
			foreach (var c in containers)
			{
				SetActive(c.Key, true);
			}
		}
	}

	// Save params json to file
	void SaveJson()
	{
		foreach (var c in containers)
		{
			// Keys loaded earlier for types not present now are kept, so their saved state
			// survives this write.
			if (jsonParams.HasField(c.Key))
			{
				jsonParams[c.Key].b = c.Value.gameObject.activeSelf;
			}
			else
			{
				jsonParams.AddField(c.Key, c.Value.gameObject.activeSelf);
			}
		}
		PELVIREX.IO.SaveToFile(settingsPath + colorCode, jsonParams.ToString());
	}

	// Open process
	public void Open()
	{
		opened = true;
		animator.SetBool("active", true);

		// Registers this tab's scroll level under myName; Close removes the same key.
		GCScrollHelper.self.verticalsScrolls[myName] = new GCScrollHelper.Level(content.parent.GetComponent<ScrollRect>(), order);

		// Get a list of pictograms broken by type
		this.colorCode = ColorsController.Instance.ColorCode;
		// Colour code 0 selects the simple type names and colours, any other value the extended
		// ones; limit is the number of type slots.
		int limit = (colorCode != 0 ? ColorsController.Instance.extendedNames.Length : ColorsController.Instance.simpleNames.Length);

		var dictionaryPictos = Data.GetCurrentView().references;
		var listPictos = new List<List<object>>();
		for (int i = 0; i < limit; i++)
		{
			listPictos.Add(new List<object>());
		}

		foreach (var p in dictionaryPictos)
		{
			var reference = p.Value;
			var pictogram = reference.GetPictogram();
			// References whose pictogram id is 0 are left out of every container.
			if (pictogram.id != 0)
			{
				// The colour ID returned for the type is used directly as a slot index, so it must
				// be below limit.
				listPictos[ColorsController.Instance.GetMyTypeColorID(pictogram.type)].Add(reference);
			}
		}

		// Turn the list pictograms into containers
		dicLists.Clear();
		for (var i = 0; i < limit; i++)
		{
			// Types with no pictograms get neither a container nor a button.
			if (listPictos[i].Count <= 0)
			{
				continue;
			}

			var typeName = (colorCode != 0 ? ColorsController.Instance.extendedNames[i] : ColorsController.Instance.simpleNames[i]);
			dicLists.Add(typeName, listPictos[i]);

			// Instantiate container and set parent
			var o = Instantiate(prefabContainer, prefabContainer.transform.parent);
			o.SetActive(true);
			var grid = o.GetComponent<PELVIREX.GridContainer>();
			grid.content.parent.GetComponent<ScrollRectNested>().parentScrollRect = parentScrollRect;
			grid.content.parent.GetComponent<Image>().color = (colorCode != 0 ? ColorsController.Instance.extendedColors[i] : ColorsController.Instance.simpleColors[i]);
			// Dictionary.Add throws on a name already present, so Clear (run from Close) has to
			// happen before Open runs again.
			containers.Add(typeName, grid);

			// Set size
			var rt = o.GetComponent<RectTransform>();
			rt.sizeDelta = new Vector2(0, 150);

			// Instantiate and set button to activate container
			o = Instantiate(prefabButton, prefabButton.transform.parent);
			o.SetActive(true);
			// typeName is declared inside the loop body, so each button's listener captures its
			// own type name.
			o.GetComponent<Button>().onClick.AddListener(() => { SetActive(typeName); });
			buttons.Add(typeName, o.GetComponent<Image>());
			o.GetComponentInChildren<Text>().text = typeName.LangGet();
		}

		// Load settings and activate containers
		LoadJson();
	}

	// Set active or deactive containers - button and button with dialog
	public void SetActive(string name)
	{
		// Flips the container's current visibility, persists all containers' states, and rebuilds
		// the layout.
		SetActive(name, !containers[name].gameObject.activeSelf);
		SaveJson();
		LayoutRebuilder.ForceRebuildLayoutImmediate(content);
	}

	void SetActive(string name, bool active)
	{
		buttons[name].color = (!active ? ColorsController.Instance.unselectedButton : ColorsController.Instance.selectedButton);
		containers[name].gameObject.SetActive(active);
		LayoutRebuilder.ForceRebuildLayoutImmediate(content);
		// Every change enqueues the name, even when hiding; ContainersInit skips names whose
		// container is hidden at the time it is dequeued.
		containers[name].order = 1;
		containersQueue.Enqueue(name);

		if (initializing == false)
		{
			StartCoroutine(ContainersInit());
		}
	}

	// Initialize containers asynchronously after opening
	IEnumerator ContainersInit()
	{
		initializing = true;
		while (containersQueue.Count > 0)
		{
			// Waiting a frame before each item spreads grid initialization over frames, one
			// container per frame.
			yield return null;
			var name = containersQueue.Dequeue() as string;
			// An empty GridName marks a grid not yet initialized, so a container shown again is
			// not filled twice.
			if (containers.ContainsKey(name) && containers[name].gameObject.activeSelf && string.IsNullOrEmpty(containers[name].GridName))
			{
				containers[name].Init(
				"catType_" + name,
				a => {
					return dicLists[name];
				},
				0,
				1,
				6,
				new Vector2(15, 15),
				ElementClick,
				0,
				true,
				null,
				GridContainer.PaginationStyle.scroll);
			}
		}
		initializing = false;
	}

	/*
	 * Callbacks
	 */

	// Callback after clicking on a pcitogram - add to sentecne bar and show suggestions
	public void OnPictogramClick(object o)
	{
		Pictogram pictogram = (o as GridElement).pictogram;
		View_Main.Instance.sentenceBar.AddToBar(pictogram);
		SuggestionsController.Instance.Reload(pictogram.Suggestions);
	}

	//Close this container tab
	public void Close(bool remember = false)
	{
		if (opened == true)
		{
			// Stored so that Return reopens the tab only when it was closed with remember set to
			// true.
			this.remember = remember;
			opened = false;
			animator.SetBool("active", false);
			Clear();
			GCScrollHelper.self.verticalsScrolls.Remove(myName);
		}
	}

	//Reopen this container tab if it was closed before
	public void Return()
	{
		if (remember == true)
		{
			Open();
		}
	}

	// Clear all - containers as well as buttons
	public void Clear()
	{
		// The values are copied into a list before the grids are cleared and their objects
		// destroyed.
		var grids = containers.Values.ToList();
		for (var i = 0; i < grids.Count; i++)
		{
			grids[i].Clear();
			Destroy(grids[i].gameObject);
		}
		containers.Clear();

		var buttonImages = buttons.Values.ToList();
		for (var i = 0; i < buttonImages.Count; i++)
		{
			Destroy(buttonImages[i].gameObject);
		}
		buttons.Clear();
		dicLists.Clear();
	}
}
