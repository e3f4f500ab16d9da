/*
 * Drives a communication-board screen: the user picks among named boards of pictogram commands,
 * taps a pictogram to hear its phrase, and in edit mode selects, edits, deletes, reorders and
 * records audio for commands. The boards are held in views, loaded from UserConfig by
 * LoadResources and written back through UserConfig.SaveCommunicationTables after every change.
 * Disable clears views, so each code path that needs the boards afterwards calls Enable or
 * LoadResources first. ShowView rebuilds the grid for one board and drops selections that belong
 * to other boards. CommandView and CommandPictogram convert a board and its commands to and from
 * JSON, and CommandView also totals the bytes a board occupies.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using PELVIREX;
using System.IO;
using PELVIREX.UI;
using PELVIREX.UI.Dialogs;

public class View_Communicate : ViewContainer
{
	public Text viewTitleText;
	public Text viewTitleTextSpecial;
	public GameObject deleteDropArea;
	public GameObject addNewSentenceButton;
	public GameObject editButton;
	public GameObject deleteButton;
	public GameObject moveButton;
	public PictogramEditMenu editMenu;
	private AudioClip currentAudio;

	public List<CommandView> views = new List<CommandView>();

	/// <summary>
	/// Index into views of the board on screen; it starts at -1 until ShowView sets it, and
	/// SwitchView stores it in PlayerPrefs so that Enable can reopen the same board.
	/// </summary>
	private int currentView = -1;

	public float pictogramTimer = 3f;
	public List<CommandPictogram> selected = new List<CommandPictogram>();

	public AudioSource aSource;

	/// <summary>
	/// Holds the board that was on screen when AddNew opened the picker, because Enable, called
	/// again in NewElementcallback, resets currentView from PlayerPrefs.
	/// </summary>
	private int tempView;

	private int startStructureGeneratorINT;

	private static View_Communicate instance;

	private Coroutine readingCoroutine;

	public TextAsset langaugeTablesSample;
	public TextAsset franceJson;

	public List<SampleMaterialsPair> sampleMaterials = new List<SampleMaterialsPair>();

	public static View_Communicate Instance
	{
		get
		{
			if (instance == null)
			{
				// FindObjectsOfTypeAll also returns inactive objects, so the view is found even
				// while it is hidden.
				instance = Resources.FindObjectsOfTypeAll(typeof(View_Communicate))[0] as View_Communicate;
			}
			return instance;
		}
	}

	public void EnableWithView(int view)
	{
		Enable();
		ShowView(view);
	}

	public override void Enable()
	{
		base.Enable();
		editMenu.Disable();
		selected.Clear();
		inEditMode = false;
		LoadResources();

		// Sample tables are installed once per language: the PlayerPrefs key carries the
		// lowercased language and is written before the samples are added, so later calls skip
		// this block.
		string curentLangLower = Lang.GetCurrentLanguage().ToLower();
		if (!PlayerPrefs.HasKey("sampleCommunicationTables"+curentLangLower))
		{
			PlayerPrefs.SetString("sampleCommunicationTables"+curentLangLower, string.Empty);
			sampleMaterials.ForEach(sample=>{
				// A sample is chosen when its TextAsset name equals the current language, ignoring
				// case; AddLanguageTables appends its boards to views and saves them.
				if(sample.json.name.ToLower() == Lang.GetCurrentLanguage().ToLower())
				{
					AddLanguageTables(sample.json);
					Extensions.Log("adding sample for" + curentLangLower);
				}
			});
		}

		// An empty set of boards gets a default board, and any remembered board index is removed
		// because it cannot refer to an existing board.
		if(views.Count == 0)
		{
			CommandView cv = new CommandView();
			cv.name = "Standard";
			views.Add(cv);

			UserConfig.SaveCommunicationTables(views);
			if (PlayerPrefs.HasKey("CommunicatorView"))
			{
				PlayerPrefs.DeleteKey("CommunicatorView");
			}
		}

		if (PlayerPrefs.HasKey("CommunicatorView"))
		{
			int lastView = PlayerPrefs.GetInt("CommunicatorView");
			// A stored index past the end (for example 3 when only 2 boards remain after a
			// deletion) falls back to the first board.
			if(lastView < views.Count)
			{
				ShowView(lastView);
			}
			else
			{
				ShowView(0);
			}
		}
		else
		{
			ShowView(0);
		}

		RefreshEditButton();
	}

	public void ShowView(int id)
	{
		// An id past the end shows board 0 instead, or returns to the home screen when there are
		// no boards at all.
		if(views.Count <= id)
		{
			if(views.Count > 0){
				ShowView(0);
			}
			else{
				View_LeftMenu.Instance.GoHome();
			}
			return;
		}
		StopCoroutine("ReadStoryCoroutine");
		currentView = id;
		// The selection belongs to the board shown: commands of another board are dropped from it.
		selected.RemoveAll(cp => !views[id].commands.Contains(cp));
		viewTitleText.text = views[currentView].name;
		viewTitleTextSpecial.text = views[currentView].name;
		container.Clear();

		GridContainer.PaginationStyle style = GridContainer.PaginationStyle.scrollWithBar;
		// With the virtualMouse setting at variant 2 the grid is pinned to no pagination and the
		// user cannot change that style.
		if (Settings.GetVariantsObjCurrentID("virtualMouse") == 2)
		{
			container.paginStyleNoEditable = true;
			container.forceStyle = true;
			style = GridContainer.PaginationStyle.none;
		}
		else
		{
			container.paginStyleNoEditable = false;
			container.forceStyle = false;
		}
		container.Init("communicatorView", (i) =>
		{
			// The grid's data source skips commands whose pictogramID is absent from
			// Data.pictograms, so the grid can hold fewer elements than the board's commands list.
			List<object> inits = new List<object>();
			foreach (CommandPictogram cp in views[id].commands)
			{
				if (Data.pictograms.ContainsKey(cp.pictogramID))
				{
					inits.Add(cp);
				}
				else Extensions.Log("No pictogram");
			}
			return inits;
		},0, 3, 5, new Vector2(15, 15), OnElementClick,0,false,null,style,true,true,8);

		ActualizeEditMenuObjects();
	}

	public void OnCheckmarkClick(GridElement ce)
	{
		var cp = (CommandPictogram)ce.myObject;
		// Clicks on the checkmark change the selection only in edit mode; outside it they do
		// nothing.
		if (inEditMode)
		{
			if (selected.Contains(cp))
			{
				ce.UnMark();
				selected.Remove(cp);
			}
			else
			{
				selected.Add(cp);
				ce.Mark();
			}
			ActualizeEditMenuObjects();
		}
	}

	/// <summary>
	/// A tap outside selection animates the element, records a usage statistic for its pictogram
	/// and speaks the command through ReadElement.
	/// </summary>
	void OnElementClick(object o)
	{
		GridElement gridElement = o as GridElement;
		CommandPictogram cp = (CommandPictogram)gridElement.myObject;

		gridElement.PulseAnimation();
		UserConfig.AddStatistic(cp.GetPictogramID(), UserConfig.StatisticType.fromPictograms);

		ReadElement(cp);
	}

	public override void EditMode()
	{
		inEditMode = !inEditMode;
		editMenu.SetText(selected.Count.ToString());
		editMenu.Set(inEditMode);
		addNewSentenceButton.gameObject.SetActive(inEditMode);
		// Leaving edit mode discards the selection, so the next time edit mode opens it starts
		// with nothing selected.
		if (!inEditMode)
		{
			selected.Clear();
		}
		container.Refresh();
		ActualizeEditMenuObjects();
		base.EditMode();
	}

	public void SwitchView(bool right)
	{
		if (views.Count > 0)
		{
			// Moving wraps at both ends: with 3 boards, going right from index 2 shows index 0,
			// and going left from index 0 shows index 2.
			if (right)
			{
				if (currentView < views.Count - 1)
				{
					currentView++;
					ShowView(currentView);
				}
				else
				{
					currentView = 0;
					ShowView(currentView);
				}
				if(views.Count > 1)
				{
					if(viewTitleText.GetComponent<SimpleAnimation>() != null && views.Count > 1)
						viewTitleText.GetComponent<SimpleAnimation>().Initialize(SimpleAnimation.AnimationType.LeftToRight);
				}
				else
				{
					Toast.Create("Dodaj kolejną tablicę, aby przełączać widoki");
				}
			}
			else
			{
				if (currentView > 0)
				{
					currentView--;
					ShowView(currentView);
				}
				else
				{
					currentView = views.Count - 1;
					ShowView(currentView);
				}
				if(views.Count > 1)
				{
					if(viewTitleText.GetComponent<SimpleAnimation>() != null)
						viewTitleText.GetComponent<SimpleAnimation>().Initialize(SimpleAnimation.AnimationType.RightToLeft);
				}
				else
				{
					Toast.Create("Dodaj kolejną tablicę, aby przełączać widoki");
				}
			}
		}
		// Saved on every switch, including the wrap cases, so Enable reopens this board.
		PlayerPrefs.SetInt("CommunicatorView", currentView);
	}

	public void CreateStartStructure()
	{
	}

	public void ReadStory()
	{
	}

	private IEnumerator ReadStoryCoroutine()
	{
		foreach (CommandPictogram cp in GetCurrentView().commands)
		{
			int id = GetCurrentView().commands.IndexOf(cp);

			if (container.Elements.Count > id)
			{
				container.Elements[id].GetComponent<PCommand>().PulseAnimation();
			}
			SpeakerController.Read(cp.command, true);
			while (SpeakerController.IsReading())
			{
				yield return null;
			}
			yield return new WaitForSeconds(0.5f);
		}
		readingCoroutine = null;
	}

	public void AddNewViewAndSave(JSONObject j)
	{
		LoadResources();
		views.Add(new CommandView(j));
		UserConfig.SaveCommunicationTables(views);
		views.Clear();
	}

	public void AddView(CommandView cv)
	{
		LoadResources();
		views.Add(cv);
		UserConfig.SaveCommunicationTables(views);
	}

	private void MakeViewWithNoSaving(string s)
	{
		CommandView cv = new CommandView();
		cv.name = s;
		views.Add(cv);
	}
	private void AddCommandToLastView(int id, string command)
	{
		if (Data.pictograms.ContainsKey(id))
		{
			views[views.Count - 1].commands.Add(new CommandPictogram(id, command));
		}
	}
	public void Refresh()
	{
		ShowView(currentView);
	}

	/// <summary>
	/// Opens the board manager list; each row gets delete, open, move up, move down and rename
	/// handlers, and the row's data is its index in views.
	/// </summary>
	public void SwitchView()
	{
		List<object> inits = new List<object>();
		foreach (CommandView cv in views)
		{
			GameObject go = Instantiate(View_EditElement.Instance.listVerticalPrefab);
			ObjectMethod moveUp = (o) =>
			{
				ListVerticalTextElement listElement = (ListVerticalTextElement)o;
				// The index comes from the row's data, which was captured when the list was built;
				// the list is closed and rebuilt after each move so those indices stay current.
				int index = (int)listElement.data;

				if (index > 0)
				{
					// Exchanges the board with the one above it, saves, and redraws the board that
					// is on screen.
					views.Replace(views[index], views[index - 1]);
					UserConfig.SaveCommunicationTables(views);
					ShowView(currentView);
				}
				listElement.listController.Disable();
				SwitchView();
			};

			if (views.IndexOf(cv) == 0)
			{
				// The first row gets no move-up handler and, below, the last row gets no move-down
				// handler.
				moveUp = null;
			}
			ObjectMethod moveDown = (o) =>
			{
				ListVerticalTextElement listElement = (ListVerticalTextElement)o;
				int index = (int)listElement.data;

				if (index < views.Count - 1)
				{
					views.Replace(views[index], views[index + 1]);
					UserConfig.SaveCommunicationTables(views);
					ShowView(currentView);
				}
				listElement.listController.Disable();
				SwitchView();
			};
			if (views.IndexOf(cv) == views.Count - 1)
			{
				moveDown = null;
			}


			go.GetComponent<ListVerticalTextElement>().Initialize(cv.name,
			DeleteCallback,ClickViewCallback,
			views.IndexOf(cv),
			moveUp,moveDown,(o)=>{
				ListVerticalTextElement listElement= (ListVerticalTextElement)o;
				int index = (int)listElement.data;
				PopUpText.Create("Zmień nazwę","Podaj tekst",()=>{
					listElement.listController.Disable();
				},(text)=>{
					// A rename writes the new name, saves, and switches to the renamed board.
					views[index].name = text;
					UserConfig.SaveCommunicationTables(views);
					ShowView(index);
					listElement.listController.Disable();
				},views[index].name, 0, 100);
			});

			// The row of the board on screen is tinted with the selected-button colour.
			if (currentView == views.IndexOf(cv))
			{
				go.GetComponent<Image>().color = ColorsController.Instance.selectedButton;
			}

			inits.Add(go);
		}

		ListController.Create("Tablice komunikacyjne", inits, AddDelegate,true);
	}

	void DeleteCallback(object o)
	{
		// The last remaining board cannot be deleted.
		if(views.Count == 1)
		{
			Information.Create("Uwaga!", "Nie można usunąć ostatniej tablicy.");
			return;
		}
		PopUpYesNo.Create("Usunąć tablicę wraz z danymi?", null,
		() =>
		{
			ListVerticalTextElement listElement = (ListVerticalTextElement)o;
			int index = (int)listElement.data;
			// Recorded audio files of every command on the board are deleted from disk before the
			// board is removed.
			foreach(CommandPictogram c in views[index].commands)
			{
				if(!string.IsNullOrEmpty(c.audioPath) && File.Exists(c.audioPath))
				{
					File.Delete(c.audioPath);
				}
			}
			views.RemoveAt(index);
			UserConfig.SaveCommunicationTables(views);
			listElement.listController.Disable();
			// Disable then Enable reloads the boards from storage and reopens the remembered
			// board, or board 0 when that index is no longer valid.
			Disable();
			Enable();
		});
	}

	void DeleteAudiosInView(int id)
	{
		if(id <= views.Count-1)
		{
			foreach(CommandPictogram c in views[id].commands)
			{
				if(!string.IsNullOrEmpty(c.audioPath) && File.Exists(c.audioPath))
				{
					Extensions.Log(c.audioPath, "File: ");
				}
			}
		}
	}

	void AddDelegate(object o)
	{
		ListController lc = o as ListController;
		AddNewTable();
		lc.Disable();
	}

	public void AddNewTable()
	{
		PopUpText.Create("Dodaj tablicę.","Podaj nazwę tablicy",null,(text)=>
			{
				CommandView cv = new CommandView();
				cv.name = text;
				views.Add(cv);
				UserConfig.SaveCommunicationTables(views);
				// The new board was appended, so it is at the last index and becomes the one
				// shown.
				ShowView(views.Count-1);
			},"", 0, 50);
	}

	public void AddLanguageSamples()
	{
		List<object> inits = new List<object>();

		foreach (SampleMaterialsPair smp in sampleMaterials)
		{
			GameObject go = Instantiate(UniversalElements.Instance.listVerticalPrefab);
			go.GetComponent<ListVerticalTextElement>().Initialize(smp.json.name,
			(o)=>{
				// Choosing a sample appends all of its boards each time it is clicked, in addition
				// to the boards already present.
				AddLanguageTables(smp.json);
			},true);

			inits.Add(go);
		}

		ListController.Create(TextTranslationModule.GetWord("Wybierz język") + ":", inits);
	}

	void AddLanguageTables(TextAsset json)
	{
		
		JSONObject data = new JSONObject(json.text);
		// Only a JSON array is imported; entries missing either name or commands are skipped, and
		// a single save follows the loop.
		if(data != null && data.IsArray)
		{
			foreach (var j in data.list)
			{
				if(j.HasField("name") && j.HasField("commands"))
				{
					Extensions.Log(j["name"].str);
					CommandView cv = new CommandView(j);
					// Board names and command texts are passed through FirstUpper before the
					// boards are added.
					cv.name = cv.name.FirstUpper();
					foreach(var cp in cv.commands)
					{
						cp.command = cp.command.FirstUpper();
					}
					views.Add(cv);
				}
			}
			UserConfig.SaveCommunicationTables(views);
		}
	}

	void ClickViewCallback(object o)
	{
		ListVerticalTextElement listElement = (ListVerticalTextElement)o;
		int index = (int)listElement.data;
		ShowView(index);
		listElement.listController.Disable();
	}

	public CommandView GetCurrentView()
	{
		return views[currentView];
	}

	public void DeleteSelected()
	{
		// Deleting needs at least one selected command; with none a warning is shown and nothing
		// changes.
		if (selected.Count == 0)
		{
			Information.Create("Uwaga", "Musisz zaznaczyć przynajmniej jedną komendę", null,
				Information.InfoType.Warning);
			return;
		}

		PopUpYesNo.Create(string.Format(TextTranslationModule.GetWord("Usunąć {0} element/-y?"), selected.Count), null, () =>
		{
			// Each selected command loses its recording file, if one exists, and is removed from
			// the current board; ShowView has already limited the selection to this board.
			foreach (CommandPictogram cp in selected)
			{
				if (!string.IsNullOrEmpty(cp.audioPath) && File.Exists(cp.audioPath))
				{
					File.Delete(cp.audioPath);
				}
				GetCurrentView().commands.Remove(cp);
			}
			selected.Clear();
			UserConfig.SaveCommunicationTables(views);
			ShowView(currentView);
		});
	}

	public void EditSelected()
	{
		// Editing works on exactly one selected command.
		if(selected.Count == 0 || selected.Count > 1)
		{
			Information.Create("Uwaga", "Do edycji zaznacz jedną komendę", null,
				Information.InfoType.Warning);
			return;
		}
		
		// The text prompt is prefilled with the current command text, and an empty answer is
		// rejected with a warning.
		PopUpText.Create("Podaj tekst dla komendy:","",null,(s)=>{
			if(!string.IsNullOrEmpty(s))
			{
				// Following the pattern of DeleteSelected, the first callback here stores only the
				// new text and keeps any earlier recording, while the second opens the microphone.
				PopUpYesNo.Create("Czy chcesz nagrać lektora dla wyrażenia?",()=>{
					selected[0].command = s;
					selected.Clear();
					ShowView(currentView);
					UserConfig.SaveCommunicationTables(views);
				},()=>{
					PopUpMicrophone.Create("Nagraj dźwięk dla wyrażenia.",(path)=>{
						// When the recording returns an empty path, the earlier audioPath is kept
						// and only the text changes.
						if(!string.IsNullOrEmpty(path))
						{
							selected[0].audioPath = path;
						}
						selected[0].command = s;
						selected.Clear();
						ShowView(currentView);
						UserConfig.SaveCommunicationTables(views);
					});
				});
			}
			else
			{
				Information.Create("Uwaga", "Komenda musi posiadać tekst", null,Information.InfoType.Warning);
			}
		},selected[0].command, 0, 100);
	}

	public void ReplaceSelected()
	{
		if(selected.Count == 0)
		{
			Information.Create("Uwaga", "Do zmiany miejsca zaznacz przynajmniej jedną komendę", null,
				Information.InfoType.Warning);
			return;
		}

		List<object> inits = new List<object>(); 

		// The picker offers the same commands the grid shows, that is, only those whose pictogram
		// exists.
		foreach (CommandPictogram cp in views[currentView].commands)
		{
			if (Data.pictograms.ContainsKey(cp.pictogramID))
			{
				inits.Add(cp);
			}
		}

		GameObject go = Instantiate(container.elementPrefab);
		go.GetComponent<PCommand>().respectEditMode = false;
		View_PlacePicker.Instance.EnableWithCustom(inits, go, "Wstaw element przed: (wybierz element)",
			(o)=>{
				if(o != null)
				{
					GridElement choosen = o as GridElement;
					CommandPictogram destination = (CommandPictogram)choosen.myObject;
					foreach(CommandPictogram cp in selected)
					{
						// The target index is looked up again for each selected command, because
						// every insertion can shift the destination's position in the list.
						views[currentView].commands.InsertOnPlace(cp, views[currentView].commands.IndexOf(destination));
					}

					selected.Clear();
					ShowView(currentView);
					UserConfig.SaveCommunicationTables(views);
				}
				// The preview element made from the grid prefab is destroyed whether or not a
				// destination was picked.
				Destroy(go);
			});
	}

	public void ActualizeEditMenuObjects()
	{
		editMenu.SetText(selected.Count.ToString());
		if(selected.Count > 0)
		{
			deleteButton.SetActive(true);
			moveButton.SetActive(true);
			editButton.SetActive(true);
			// Delete and move stay on for any selection, but edit is shown only when exactly one
			// command is selected.
			if(selected.Count > 1)
			{
				editButton.SetActive(false);
			}
		}
		else
		{
			deleteButton.SetActive(false);
			moveButton.SetActive(false);
			editButton.SetActive(false);
		}
	}

	public void SelectAll()
	{
		// Acts as a toggle: when the selection count equals the board's command count (for example
		// 4 of 4) everything is deselected, otherwise the commands still missing are added.
		if (selected.Count == views[currentView].commands.Count)
		{
			selected.Clear();
		}
		else
		{
			foreach (CommandPictogram cp in views[currentView].commands)
			{
				if (!selected.Contains(cp))
				{
					selected.Add(cp);
				}
			}
		}
		ShowView(currentView);
		ActualizeEditMenuObjects();
	}

	public void ReadElement(CommandPictogram cp)
	{
		// A recorded file takes priority over speech; when there is no path or the file is
		// missing, the command text is spoken instead.
		if(!string.IsNullOrEmpty(cp.audioPath) && File.Exists(cp.audioPath))
		{
			StartCoroutine(LoadAudio(cp.audioPath, cp.command));
		}
		else
		{
			SpeakerController.Read(cp.command, false);
		}
	}

	IEnumerator LoadAudio(string p, string readText = "")
	{
		// The recording is loaded from the local path through a file URL.
		WWW www = new WWW("file://" + p);
		yield return www;
		try
		{
			currentAudio = www.GetAudioClip();
			aSource.clip = currentAudio;
			aSource.Play();
		}
		catch (System.Exception)
		{
			// When the clip cannot be read or played, the command's text is spoken instead.
			SpeakerController.Read(readText, false);
		}

	}

	public void ReplaceElements(PCommand pc1, PCommand pc2)
	{
		// The commands are exchanged in the data, and their transforms' sibling indices are
		// swapped so the grid shows the new order without a rebuild.
		views[currentView].commands.Replace((CommandPictogram)pc1.myObject, (CommandPictogram)pc2.myObject);

        int pc1SiblingIndex = pc1.transform.GetSiblingIndex();
        int pc2SiblingIndex = pc2.transform.GetSiblingIndex();

        pc1.transform.SetSiblingIndex(pc2SiblingIndex);
        pc2.transform.SetSiblingIndex(pc1SiblingIndex);

		UserConfig.SaveCommunicationTables(views);
	}

	public override void Disable()
	{
		if(aSource.isPlaying)
			aSource.Stop();

		StopCoroutine("ReadStoryCoroutine");
		// The clip loaded by LoadAudio is destroyed here, so it must not be used after Disable.
		Destroy(currentAudio);
			
		container.Clear();
		// Clearing views means the boards must be reloaded, by Enable or LoadResources, before
		// they are used again.
		views.Clear();
		addNewSentenceButton.gameObject.SetActive(false);
		base.Disable();
	}

	public void AddTableExternaly(CommandView v)
	{
		// Loads the stored boards, appends one, saves them, then clears the in-memory list again,
		// so this works even while the screen is closed.
		LoadResources();
		views.Add(v);
		UserConfig.SaveCommunicationTables(views);
		views.Clear();
	}

	public void LoadResources()
	{
		// Replaces the in-memory boards with the stored ones, discarding any unsaved changes in
		// views.
		views = UserConfig.GetCommunicationTables();
	}

	List<CommandPictogram> ClearCommandPictogramsList(List<CommandPictogram> list)
	{
		List<CommandPictogram> toRet = new List<CommandPictogram>();
		foreach (CommandPictogram cp in list)
		{
			if(Data.pictograms.ContainsKey(cp.pictogramID))
			{
				toRet.Add(cp);
			}
		}
		return toRet;
	}

	public List<CommandView> GetAllTables()
	{
		// This local list hides the views field, so the stored boards are parsed from the file
		// without changing the boards on screen.
		List<CommandView> views = new List<CommandView>();

		string supposedJson = IO.ReadFromFile(UserConfig.commandsViewsPath);

		if (!string.IsNullOrEmpty(supposedJson))
		{
			JSONObject data = new JSONObject(supposedJson);

			// An empty file or JSON without a list gives an empty result.
			if (data.list != null)
			{
				foreach (JSONObject jobj in data.list)
				{
					CommandView v = new CommandView(jobj);
					views.Add(v);
				}
			}
		}

		return views;
	}

	void NewElementcallback(object o)
	{
		// AddNew disabled the screen, which cleared views, so Enable reloads the boards before the
		// new command is added.
		Enable();
		if (o != null)
		{
			List<int> choosen = o as List<int>;
			if (choosen.Count > 0)
			{
				PopUpText.Create("Podaj wyrażenie do przeczytania", "Wyrażenie...", null, (text) =>
				{
					CommandPictogram cp = new CommandPictogram();
					// Only the first chosen pictogram is used, and the prompt is prefilled with
					// that pictogram's name.
					cp.pictogramID = choosen[0];
					cp.command = text;
					// The command is added to the board remembered in tempView at once, but it is
					// saved only after the recording question is answered.
					views[tempView].commands.Add(cp);
					PopUpYesNo.Create("Czy chcesz nagrać lektora dla wyrażenia?", () =>
					{
						UserConfig.SaveCommunicationTables(views);
						ShowView(tempView);
					}, () =>
					{
						PopUpMicrophone.Create("Nagraj dźwięk dla wyrażenia.", (path) =>
						{
							if (!string.IsNullOrEmpty(path))
							{
								cp.audioPath = path;
							}
							UserConfig.SaveCommunicationTables(views);
							ShowView(tempView);
						});
					});
				},Data.pictograms[choosen[0]].GetName(), 0, 200);
			}

		}
	}


	public void AddNew()
	{
		tempView = currentView;
		List<PickerCategory> cats = new List<PickerCategory>();
		cats.Add(new PickerCategory(Data.pictograms.Values.ToList(), "Piktogramy",
			ColorsController.Instance.picotgramColor));
		View_PickElements.Instance.Enable(cats, null, NewElementcallback, false, false, true,
			"Wybierz piktogram");
		// The screen is disabled after the picker opens; the picker reports back through
		// NewElementcallback.
		Disable();
	}

	public void Back()
	{
		Disable();
		View_Menu.Instance.Enable();
	}
}

[System.Serializable]
public class CommandPictogram : IPictogramElement, JSerializable, IInitData
{
	public int pictogramID;
	public string command = string.Empty;
	public string audioPath = string.Empty;
	public CommandPictogram()
	{
	}

	/// <summary>
	/// audioPath is optional in the JSON, so entries without it keep the empty default; pictogramID
	/// is read as a number and truncated to int.
	/// </summary>
	public CommandPictogram(JSONObject jo)
	{
		this.command = jo.GetField("command").str;
		this.pictogramID = (int)jo.GetField("pictogramID").f;
		if (jo.HasField("audioPath"))
		{
			this.audioPath = jo.GetField("audioPath").str;
		}
	}

	public CommandPictogram(CommandPictogram t)
	{
		this.command = t.command;
		this.pictogramID = t.pictogramID;
		this.audioPath = t.audioPath;
	}

	public CommandPictogram(int pictogramID, string command)
	{
		this.pictogramID = pictogramID;
		this.command = command;
	}

	public JSONObject GetJson()
	{
		JSONObject jo = new JSONObject();
		jo.AddField("pictogramID", pictogramID);
		jo.AddField("command", command);
		// audioPath is always written, including when empty, so saved data loads back with the
		// same fields.
		jo.AddField("audioPath", audioPath);
		return jo;
	}

    public void SetJson(JSONObject jo)
    {
    	this.command = jo.GetField("command").str;
        this.pictogramID = (int)jo.GetField("pictogramID").f;
        if (jo.HasField("audioPath"))
        {
            this.audioPath = jo.GetField("audioPath").str;
        }
    }
	
    public int GetPictogramID()
    {
    	return pictogramID;
	}

    public int GetReferenceID()
    {
    	return -1;
    }

    public bool IsPictogram()
    {
    	return true;
	}

	public int GetID()
	{
		return pictogramID;
	}

	/// <summary>
	/// Returns null when the pictogram is not in Data.pictograms.
	/// </summary>
	public string GetName()
	{
		if (Data.pictograms.ContainsKey(pictogramID))
		{
			return Data.pictograms[pictogramID].GetName();
		}
		return null;
	}

    public List<object> GetChildrenInits(bool onlyVisibles)
    {
        if (Data.pictograms.ContainsKey(pictogramID))
        {
        	return Data.pictograms[pictogramID].GetChildrenInits(onlyVisibles);
        }
        // An unknown pictogram yields an empty list rather than null.
        return new List<object>();
    }
}

[System.Serializable]
public class CommandView : JSerializable
{
	public string name;
	public List<CommandPictogram> commands = new List<CommandPictogram>();

	public CommandView()
	{
	}

	public CommandView(JSONObject jo)
	{
		name = jo.GetField("name").str;
		// A board whose commands field holds no list loads with no commands.
		if (jo.GetField("commands").list != null)
		{
			foreach (JSONObject sub in jo.GetField("commands").list)
			{
				commands.Add(new CommandPictogram(sub));
			}
		}
	}

	public JSONObject GetJson()
	{
		JSONObject jo = new JSONObject();
		jo.AddField("name", name);
		JSONObject com = new JSONObject();
		foreach (CommandPictogram c in commands)
		{
			com.Add(c.GetJson());
		}
		jo.AddField("commands", com);
		return jo;
	}
	
	/// <summary>
	/// Adds the image size of each custom pictogram once per distinct ID, the size of each existing
	/// audio file, and the size of the board's JSON text; for example, two commands with the same
	/// custom pictogram count its image once.
	/// </summary>
	public long GetSize()
    {
    	long bytes = 0;
    	HashSet<int> countedIDS = new HashSet<int>();
    	foreach(CommandPictogram tempCP in commands)
    	{
    		if(Data.IsCustom(tempCP.pictogramID) && !countedIDS.Contains(tempCP.pictogramID))
	    	{
	    		bytes += Data.pictograms[tempCP.pictogramID].GetBgstImgSize();
	    		countedIDS.Add(tempCP.pictogramID);
	    	}
	    	if(!string.IsNullOrEmpty(tempCP.audioPath) && File.Exists(tempCP.audioPath))
	    	{
	    		bytes += new FileInfo(tempCP.audioPath).Length;
	    	}
    	}
    	bytes += GetJson().ToString().GetSizeOf();
    	return bytes;
    }
}

/// <summary>
/// The code shown matches and labels samples by json.name, the asset's own name, and does not read
/// the name field.
/// </summary>
[System.Serializable]
public class SampleMaterialsPair
{
	public string name;
	public TextAsset json;
}
