/*
 * Edits one pictogram: the view shows its image through the composer and counts of its synonyms,
 * conjugations and suggestions. It also offers a new image from camera or gallery, editing,
 * duplicating and list management. Enable(Pictogram) stores the pictogram in currentPictogram,
 * which every other method then reads, so it must run first. When the composer reports back,
 * PainterCallback closes the view and fires the one-shot disableEvent given through
 * EnableFromView. Synonym and suggestion changes are written straight into the pictogram, and
 * suggestions are saved through UserConfig.
 */
using System.Collections.Generic;
using System.Linq;
using PELVIREX;
using PELVIREX.UI;
using PELVIREX.UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;

public class View_EditElement : View
{
	public GameObject editorGO;
	public EditData editor;

	public Pictogram currentPictogram;

	public GameObject listVerticalPrefab;
	public Text synonimsText, conjugationsText, suggestionText;
	public GameObject painterCover;
	VoidMethod disableEvent;

	GridContainer parentContainer;

	static View_EditElement instance;
	/// <summary>
	/// Found lazily with Resources.FindObjectsOfTypeAll, which also returns inactive objects, so
	/// the view can be reached while hidden; with no such object loaded the [0] index throws.
	/// </summary>
	public static View_EditElement Instance
	{
		get
		{
			if (instance == null)
			{
				instance = Resources.FindObjectsOfTypeAll(typeof(View_EditElement))[0] as View_EditElement;
			}
			return instance;
		}
	}

	public void GetFromCamera()
	{
		ImageEditor.SetImageFromCamera(currentPictogram, GetCallback);
	}

	public void GetFromGallery()
	{
		ImageEditor.SetImageFromGallery(currentPictogram, GetCallback);
	}

	/// <summary>
	/// Receives the result of the camera or gallery pick. On success the view is closed and
	/// reopened on the same pictogram, so the composer is rebuilt with the new image; on failure
	/// nothing changes.
	/// </summary>
	void GetCallback(bool b)
	{
		if (b)
		{
			Disable();
			Enable(currentPictogram);
		}
	}

	/// <summary>
	/// Toggles the editor panel for custom pictograms only, keeping editorGO and the editor's own
	/// state in step; other pictograms get an info dialog instead.
	/// </summary>
	public void EnableEditor()
	{
		if (currentPictogram.IsCustom())
		{
			if (editorGO.activeSelf)
			{
				editor.Disable();
				editorGO.SetActive(false);
			}
			else
			{
				editorGO.SetActive(true);
				editor.Enable();
			}
		}
		else
		{
			Information.Create("Uwaga!", "Nie można edytować piktogramu.", null, Information.InfoType.Info);
		}
	}

	/// <summary>
	/// Entry point from other views: the callback and container are kept until the view closes, and
	/// the container gives the target id for duplicates.
	/// </summary>
	public void EnableFromView(Pictogram p, VoidMethod disableEvent = null, GridContainer parentContainer = null)
	{
		this.parentContainer = parentContainer;
		this.disableEvent = disableEvent;
		Enable(p);
	}

	public void Enable(Pictogram pictogram)
	{
		base.Enable();
		// The cover blocks the painter for pictograms that are not custom, matching EnableEditor,
		// which refuses them.
		if (!pictogram.IsCustom())
		{
			painterCover.SetActive(true);
		}
		else
		{
			painterCover.SetActive(false);
		}

		synonimsText.text = pictogram.GetSynonyms().Count + " Synonimów";
		conjugationsText.text = pictogram.GetConjugations().Count + " Odmian";
		suggestionText.text = pictogram.Suggestions.Count + " Sugestii";
		currentPictogram = pictogram;

		// The composer renders a square 1000 by 1000 image and calls PainterCallback when it
		// reports back.
		int imageSize = 1000;
		ImageEditor.SetImageFromComposer(pictogram, PainterCallback, imageSize, imageSize);
	}

	/// <summary>
	/// Opens the picker over all pictograms with the current suggestion ids preselected; the chosen
	/// id list comes back to NewSuggestionsCallback.
	/// </summary>
	public void AddSugestions()
	{
		List<PickerCategory> pc = new List<PickerCategory>();
		pc.Add(new PickerCategory(Data.pictograms.Values.ToList(), "Piktogramy", ColorsController.Instance.picotgramColor));
		View_PickElements.Instance.Enable(pc, new List<int>(currentPictogram.Suggestions.Keys), NewSuggestionsCallback, true, false, false, "Wybierz piktogram", true, true, false);
	}

	/// <summary>
	/// Rebuilds suggestions from the picker's id list: kept ids keep their stored weight, new ids
	/// start at 1, the pictogram's own id is skipped and ids not in the list are dropped. Example:
	/// Suggestions {5:3, 8:1}, own id 12, picked [5, 9, 12] gives {5:3, 9:1}. A null result clears
	/// all suggestions, and a repeated id in the list makes Dictionary.Add throw.
	/// </summary>
	void NewSuggestionsCallback(object o)
	{
		List<int> newSuggestions = o as List<int>;
		Dictionary<int, int> newDictionary = new Dictionary<int, int>();
		if (o != null)
		{
			for (int i = 0; i < newSuggestions.Count; i++)
			{
				if (newSuggestions[i] != currentPictogram.id)
				{
					if (currentPictogram.Suggestions.ContainsKey(newSuggestions[i]))
					{
						newDictionary.Add(newSuggestions[i], currentPictogram.Suggestions[newSuggestions[i]]);
					}
					else
					{
						newDictionary.Add(newSuggestions[i], 1);
					}
				}
			}
		}
		// Saving runs after the new dictionary is assigned, so the new suggestions are stored.
		currentPictogram.Suggestions = new Dictionary<int, int>(newDictionary);
		UserConfig.SaveSuggestions();
		suggestionText.text = currentPictogram.Suggestions.Count + " Sugestie";
		// The parameterless View.Enable is called, not Enable(Pictogram), so the image is not
		// rebuilt.
		Enable();
	}

	/// <summary>
	/// Copies into the parent container's current id, or 0 when the view was opened without a
	/// container, then waits for the load bar before renaming the copy with a "Nowy " prefix,
	/// saving Data and opening the copy in this view.
	/// </summary>
	public void EditDuplicate()
	{
		int newPictogramInt;
		int cID = 0;
		if (parentContainer != null)
		{
			cID = parentContainer.GetCurrentID();
		}
		// Only a pictogram with children asks whether to copy with contents; the first answer
		// (no) passes false, the second (yes) passes true.
		if (currentPictogram.Children.Count > 0)
		{
			PopUpYesNo.Create("Skopiować z zawartością?",
				delegate
				{
					newPictogramInt = this.currentPictogram.DuplicatePictogram(cID, false);
					// The delegate returns true while LoadBar is active and returns false once the
					// copy has been renamed, saved and shown.
					CommonManager.Coroutine(
						delegate
						{
							if (LoadBar.IsActive())
							{
								return true;
							}
							else
							{
								Data.pictograms[newPictogramInt].name = "Nowy " + Data.pictograms[newPictogramInt].GetName();
								Data.Save();
								this.Enable(Data.pictograms[newPictogramInt]);
								return false;
							}
						});
				},
				delegate
				{
					newPictogramInt = this.currentPictogram.DuplicatePictogram(cID, true);
					CommonManager.Coroutine(
						delegate
						{
							if (LoadBar.IsActive())
							{
								return true;
							}
							else
							{
								Data.pictograms[newPictogramInt].name = "Nowy " + Data.pictograms[newPictogramInt].GetName();
								Data.Save();
								this.Enable(Data.pictograms[newPictogramInt]);
								return false;
							}
						});
				});
		}
		else
		{
			// Without children there is nothing to ask, so the copy is made with true.
			newPictogramInt = currentPictogram.DuplicatePictogram(cID, true);
			CommonManager.Coroutine(
						delegate
						{
							if (LoadBar.IsActive())
							{
								return true;
							}
							else
							{
								Data.pictograms[newPictogramInt].name = "Nowy " + Data.pictograms[newPictogramInt].GetName();
								Data.Save();
								this.Enable(Data.pictograms[newPictogramInt]);
								return false;
							}
						});
		}
	}

	/// <summary>
	/// Handed to the composer in Enable; it closes everything, then fires the stored disable
	/// callback once.
	/// </summary>
	private void PainterCallback(bool effect)
	{
		Disable();
		EnableDisableCallback();
	}

	#region SYNONIMS
	/// <summary>
	/// Lists parent names read-only; each parent id must be a key of Data.pictograms.
	/// </summary>
	public void ShowParents()
	{
		List<object> list = new List<object>();

		foreach (var p in currentPictogram.Parents)
		{
			GameObject lvseGO = Instantiate(listVerticalPrefab);
			lvseGO.GetComponent<ListVerticalTextElement>().Initialize(Data.pictograms[p].GetName());
			list.Add(lvseGO);
		}
		ListController.Create("Rodzice", list, null, true, false, null, false, 6f);
	}

	public void ShowChildrens()
	{
		List<object> list = new List<object>();

		foreach (var p in currentPictogram.Children)
		{
			GameObject lvseGO = Instantiate(listVerticalPrefab);
			// Child rows are read-only, as parent rows are: a child is not a synonym to delete.
			lvseGO.GetComponent<ListVerticalTextElement>().Initialize(Data.pictograms[p].GetName());
			list.Add(lvseGO);
		}
		ListController.Create("Dzieci", list, null, true, false, null, false, 6f);
	}

	public void AddSynonym()
	{
		List<object> list = new List<object>();
		foreach (var s in currentPictogram.GetSynonyms())
		{
			GameObject lvseGO = Instantiate(listVerticalPrefab);
			lvseGO.GetComponent<ListVerticalTextElement>().Initialize(s, DeleteSynimCallback, null);
			list.Add(lvseGO);
		}
		// AddSynonimCallback receives the list controller itself, which it uses to append the new
		// row.
		ListController.Create("Synonimy", list, AddSynonimCallback, true, false, null, false, 6f);
	}

	/// <summary>
	/// The row passes itself, and its title text is the synonym to remove. PopUpYesNo takes the no
	/// action first, so removal runs only on yes, updating the pictogram, the list and the counter.
	/// </summary>
	void DeleteSynimCallback(object o)
	{
		ListVerticalTextElement lvte = o as ListVerticalTextElement;
		PopUpYesNo.Create(string.Format("Usunąć synonim: {0}?", lvte.title.text),
			null,
			() =>
			{
				currentPictogram.RemoveSynonym(lvte.title.text);
				lvte.listController.myList.Remove(lvte.gameObject);
				lvte.Clear();
				synonimsText.text = currentPictogram.GetSynonyms().Count + " Synonimy";
			});
	}

	/// <summary>
	/// On confirm, the typed text goes into the pictogram and into the open list as a deletable
	/// row, then the count is refreshed.
	/// </summary>
	void AddSynonimCallback(object o)
	{
		PopUpText.Create("Dodaj synonim.", "Podaj synonim",
			null,
			text =>
			{
				currentPictogram.AddSynonym(text);
				ListController lc = o as ListController;
				GameObject lvseGO = Instantiate(listVerticalPrefab);
				lvseGO.GetComponent<ListVerticalTextElement>().Initialize(text, DeleteSynimCallback, null);
				lc.AddElement(lvseGO);
				synonimsText.text = currentPictogram.GetSynonyms().Count + " Synonimy";
			});
	}
	#endregion

	#region CONJUGATIONS

	public void AddConjugation()
	{

	}

	void AddConjugationCallback(object o)
	{

	}

	/// <summary>
	/// Same flow as DeleteSynimCallback, applied to conjugations and their counter.
	/// </summary>
	void DeletConjugationCallback(object o)
	{
		ListVerticalTextElement lvte = o as ListVerticalTextElement;
		PopUpYesNo.Create(string.Format("Usunąć odmianę: {0}?", lvte.title.text),
			null,
			() =>
			{
				currentPictogram.RemoveConjugations(lvte.title.text);
				lvte.listController.myList.Remove(lvte.gameObject);
				lvte.Clear();
				conjugationsText.text = currentPictogram.GetConjugations().Count + " Odmiany";
			});
	}

	#endregion

	/// <summary>
	/// Invokes the callback given to EnableFromView and clears it, so it fires at most once per
	/// opening.
	/// </summary>
	public void EnableDisableCallback()
	{
		if (disableEvent != null)
		{
			disableEvent.Invoke();
		}
		disableEvent = null;
	}

	/// <summary>
	/// Hides the view and editor but leaves the composer and painter open, unlike Disable, which
	/// also clears and closes them.
	/// </summary>
	public void DisableViewOnly()
	{
		base.Disable();
		editorGO.SetActive(false);
		editor.Disable();
	}

	public override void Disable()
	{
		base.Disable();
		PictogramComposer.Clear();
		PictogramComposer.CloseComposerOnly();
		editorGO.SetActive(false);
		editor.Disable();
		Painter.Clear();
		Painter.Close();
	}
}
