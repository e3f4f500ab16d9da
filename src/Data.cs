/*
 * Keeps the app's in-memory pictogram catalogue and the user's views. It loads them at start,
 * saves them after a short delay, and packs or unpacks a command view or a reference-tree view
 * into archives together with custom pictograms, images and audio. The one component instance
 * stored in `self` during Awake holds the instance state, while `pictograms`, `multimedia` and
 * `customData` are static and shared by every static method. Startup runs AppStart, then
 * LoadLocalData, then LoadJson; it then sets `afterLoad`, which Save requires, and fires the
 * stored callback once. Each import unpacks into an IMPORT folder, re-creates pictograms under
 * fresh IDs beneath a new container pictogram, remaps the view's IDs to them, and calls back once
 * both the images and the view are done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using PELVIREX;
using PELVIREX.UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;

public class Data : MonoBehaviour
{
	public string wwwURL = "www.server.example";
	public string serverURL;
	public string checkVersionApi = "/api/get?method=CheckVersion";
	public string apiPath;
	public string imagesPath;
	public string appStructPath = "AppStruct";
	public int rootID;

	bool actualizationInProgress = false;
	bool newDataSynchronizing = false;
	bool newDataWaiting = false;
	bool generatingJson = false;
	bool forceLoadDataOnFirstAppStart = false;

	bool inconsistentData = false;

	/// <summary>
	/// Holds the callback passed to AppStart; CallbackCall runs it at most once and then clears it.
	/// </summary>
	BoolMethod Callback;

	/// <summary>
	/// Static flag with no instance of its own, so its value is shared across the whole app.
	/// </summary>
	public static bool hideInvisible = false;

	public static Data self;

	public static CustomData customData;

	/// <summary>
	/// Catalogue of loaded pictograms keyed by ID; LoadJson rebuilds it, and the import and connect
	/// paths below add to it.
	/// </summary>
	public static Dictionary<int, Pictogram> pictograms = new Dictionary<int, Pictogram>();

	/// <summary>
	/// Per-size relative image paths collected by AddMedia; a name appears once for each size
	/// folder.
	/// </summary>
	public static HashSet<string> multimedia = new HashSet<string>();

	private void Awake()
	{
		self = this;
		// Runs before appStructPath becomes a full path, so CustomData gets the bare prefixed name
		// (for example "CustomAppStruct"), not a path under persistentDataPath.
		customData = new CustomData("Custom"+appStructPath);

		// From here on appStructPath is absolute, so reorder these two lines only together.
		appStructPath = Path.Combine(Application.persistentDataPath, appStructPath);
	}

	public static void AppStart(BoolMethod Callback = null)
	{
		self.Callback = Callback;
		// Both branches start loading the same way; the "rebuildedData" key is only written on the
		// first start, after loading has begun.
		if (PlayerPrefs.HasKey("rebuildedData"))
		{
			AppStartContinue();
		}
		else
		{
			AppStartContinue();
			PlayerPrefs.SetInt("rebuildedData", 1);
		}
	}

	static void AppStartContinue()
	{
		self.LoadLocalData(self.LoadingLocalDataIsDone);
	}

	/// <summary>
	/// Passed to LoadLocalData as Done; setting afterLoad here is what allows Save to schedule
	/// writes from now on.
	/// </summary>
	void LoadingLocalDataIsDone()
	{
		afterLoad = true;
		CallbackCall(true);
	}

	void LangChange()
	{
	}

	public void ClearCustomFiles()
	{
		customData.ClearCustoms();
	}

	/// <summary>
	/// Calls Done first, which calls back with true and clears Callback, so the CallbackCall after
	/// it finds nothing left to call.
	/// </summary>
	void LoadLocalData(VoidMethod Done)
	{
		LoadBar.Stop();
		LoadJson();
		if (Done != null)
			Done();
		CallbackCall(true);
	}

	void LoadJson()
	{
		// Both collections are static, so they are emptied before customData.Load refills the
		// catalogue.
		pictograms.Clear();
		multimedia.Clear();

		Queue hChangePictogram = new Queue();

		customData.Load();

		while (hChangePictogram.Count > 0)
		{
			int currChangePictogramID = (int)hChangePictogram.Dequeue();

			foreach (int parentPictogramId in pictograms[currChangePictogramID].Parents)
			{
				if (pictograms[parentPictogramId].GetImage() == null)
				{
					pictograms[parentPictogramId].AltImagePic = currChangePictogramID;
					hChangePictogram.Enqueue(parentPictogramId);
				}
			}
		}

		// The order matters: custom data is merged and changes are applied before ordering and
		// standard preparation, user suggestions and visibility load after that, and views drop
		// missing entries last, once the final catalogue exists.
		customData.MergeCustomData();

		customData.CombineWithChanges();
		customData.SetCustomOrder();

        customData.PrepareStandard();

		UserConfig.LoadSuggestions();

		UserConfig.LoadVisibles();

		customData.ClearMissingsInViews();
	}

	/// <summary>
	/// Counts custom entries whose key is -616 or lower; with 9 such keys it returns true, with 10
	/// it returns false.
	/// </summary>
	public static bool CanCreate()
	{
		int customCount = 0;
		foreach (KeyValuePair<int, Pictogram> pair in customData.customPictograms)
			if (pair.Key <= -616)
				customCount++;

		return customCount < 10;
	}

	/// <summary>
	/// Clears the callback after calling it, so a second call in the same load does nothing.
	/// </summary>
	void CallbackCall(bool ret)
	{
		if (Callback != null)
			Callback(ret);
		Callback = null;
	}

	void ReadMultimedia(JSONObject json)
	{
		multimedia.Clear();

		// Replaces the parameter with the nested pictogram array, so the input must contain
		// Data.Data.Pictograms with a "list".
		json = json["Data"]["Data"]["Pictograms"];

		foreach (JSONObject jsonPicto in json.list)
		{
			AddMedia(Path.GetFileNameWithoutExtension(jsonPicto["image"].str));
		}
	}

	/// <summary>
	/// Ignores null or empty names and names of 4 characters or fewer. Otherwise it adds one entry
	/// per image size folder, only the first two folders in demo mode. For example, with three size
	/// folders, "sunset" adds three combined paths, and the method returns true.
	/// </summary>
	public static bool AddMedia(string name)
	{
		if (!string.IsNullOrEmpty(name) && !multimedia.Contains(name) && name.Length > 4)
		{
			if (CyrorixDemo.IsDemo())
			{
				for (int i = 0; i < 2; i++)
				{
					multimedia.Add(Path.Combine(ImageUtility.ImageSizesPaths[i], name));
				}
			}
			else
			{
				for (int i = 0; i < ImageUtility.ImageSizesPaths.Length; i++)
				{
					multimedia.Add(Path.Combine(ImageUtility.ImageSizesPaths[i], name));
				}
			}

			return true;
		}


		return false;
	}

	/// <summary>
	/// Uses the dictionary indexer, so an unknown ID throws KeyNotFoundException instead of
	/// returning an empty list.
	/// </summary>
	public static List<object> ChangeCatalog(int id)
	{
		return pictograms[id].GetChildrenInits();
	}

	public static List<object> ChangeCatalogWithVisibles(int id)
	{
		return pictograms[id].GetChildrenInits(true);
	}

	/// <summary>
	/// Registers the pictogram in both the catalogue and the custom set, then links it both ways.
	/// Each parent lists it as a child and each child lists it as a parent, with parents and
	/// children looked up in the catalogue first and then in the custom set. It returns false and
	/// changes nothing if the ID is already in the catalogue.
	/// </summary>
	public static bool ConnectPictogram(Pictogram pictogram)
	{
		if (!pictograms.ContainsKey(pictogram.id))
		{
			pictograms.Add(pictogram.id, pictogram);

			if (!customData.customPictograms.ContainsKey(pictogram.id))
				customData.customPictograms.Add(pictogram.id, pictogram);

			foreach (int parentId in pictogram.Parents)
			{
				Pictogram parentPictogram;

				if (pictograms.ContainsKey(parentId))
					parentPictogram = pictograms[parentId];
				else
					parentPictogram = customData.customPictograms[parentId];

				if (!parentPictogram.Children.Contains(pictogram.id))
					parentPictogram.Children.Add(pictogram.id);
			}

			foreach (int childrenID in pictogram.Children)
			{
				Pictogram childPictogram;

				if (pictograms.ContainsKey(childrenID))
					childPictogram = pictograms[childrenID];
				else
					childPictogram = customData.customPictograms[childrenID];

				if (!childPictogram.Parents.Contains(pictogram.id))
					childPictogram.AddParent(pictogram.id);
			}

			return true;
		}

		return false;
	}

    /// <summary>
    /// Returns int.MaxValue as a "no parent" marker; otherwise it returns the new child's ID from
    /// the parent.
    /// </summary>
    public static int AddPictogram(int parentID)
    {
        if (pictograms.ContainsKey(parentID))
            return pictograms[parentID].AddNewChild();
        else
            return int.MaxValue;
	}

	public static void RemovePictogram(int id)
	{
		if (pictograms.ContainsKey(id))
		{
			Pictogram p = pictograms[id];
			p.RemovePictogram();
		}
	}

	public static void AddNewView(JSONObject json, string structName, string categoryName)
	{
		customData.AddNewView(json, structName, categoryName);
	}

	public static bool IsCustom(int id)
	{
		return customData.customPictograms.ContainsKey(id);
	}

	public static void PrepareImages()
	{
	}

	/// <summary>
	/// Returns the fixed text "unknown pictogram" for IDs that are not in the catalogue.
	/// </summary>
	public static string GetPictogramName(int ID)
	{
		if (pictograms.ContainsKey(ID))
			return pictograms[ID].GetName();

		return "unknown pictogram";
	}

	bool saving = false;
	bool afterLoad = false;
	/// <summary>
	/// The delay passed to CommonManager.Coroutine before SaveAction runs.
	/// </summary>
	const int saveDelay = 1;

	/// <summary>
	/// Debounces writes: the first call after loading schedules one delayed SaveAction, and any
	/// further calls are dropped until that action clears `saving`. Calls made before loading
	/// finishes are ignored.
	/// </summary>
	public static void Save()
	{
		if (!self.saving && self.afterLoad)
		{
			CommonManager.Coroutine(self.SaveAction, saveDelay);
			self.saving = true;
		}
	}

	void SaveAction()
	{
		customData.SaveNow();
		saving = false;
	}

	public static DataReferenceTree AddView(string viewName, string categoryName = "Views")
	{
		return customData.AddView(viewName, categoryName);
	}

	public static bool RemoveView(string viewID)
	{
		return customData.RemoveView(viewID);
	}

	public static List<string> GetViewsIDs()
	{
		return customData.GetViewsIDs();
	}

	public static List<string> GetViewsCategories()
	{
		return customData.GetViewsCategories();
	}

	/// <summary>
	/// Returns null for an unknown view ID instead of throwing.
	/// </summary>
	public static DataReferenceTree GetView(string viewID)
	{
		if (customData.views.ContainsKey(viewID))
			return customData.views[viewID];

		return null;
	}

	public static DataReferenceTree SetView(string viewID)
	{
		return customData.SetView(viewID);
	}

	public static DataReferenceTree GetCurrentView()
	{
		return customData.GetCurrentView();
	}

	public static bool ContainsView(string viewID)
	{
		return customData.ContainsView(viewID);
	}

	public static bool ContainsViewCategory(string categoryName)
	{
		return customData.ContainsViewCategory(categoryName);
	}

	public static string CurrentView
	{
		get
		{
			return customData.CurrentView;
		}
	}

	public static void AddViewCategory(string categoryName)
	{
		customData.AddViewCategory(categoryName);
	}

	public static void RemoveViewCategory(string categoryName)
	{
		customData.RemoveViewCategory(categoryName);
	}

	public static void MoveViewToCategory(string viewID, string categoryName)
	{
		customData.MoveViewToCategory(viewID, categoryName);
	}

	/// <summary>
	/// An existing file is deleted and rewritten when alwaysOverwrite is true. Otherwise a yes/no
	/// popup asks whether to overwrite, and export only happens on yes; on no, Callback is never
	/// invoked.
	/// </summary>
	public static void ExportCmdPackage(CommandView cmdView, string exportPath, ObjectMethod Callback, StringMethod progress = null, bool alwaysOverwrite = true)
	{
		if (File.Exists(exportPath))
		{
			if (alwaysOverwrite)
			{
				File.Delete(exportPath);
				self.ExportCmdPackageSelf(cmdView, exportPath, Callback, progress);
			}
			else
				PopUpYesNo.Create(string.Format("Plik {0} już istnieje. Nadpisać?", IO.GetFileName(exportPath)), null, () =>
				{
					self.ExportCmdPackageSelf(cmdView, exportPath, Callback, progress);
				});
		}
		else
			self.ExportCmdPackageSelf(cmdView, exportPath, Callback, progress);
	}

	/// <summary>
	/// Collects each distinct catalogued pictogram that the commands use. For each custom one it
	/// adds its JSON to `pics` and exactly one entry to `imgs`, an empty string when it has no
	/// image, so `imgs[i]` always belongs to `pics[i]`. The import relies on that.
	/// </summary>
	void ExportCmdPackageSelf(CommandView cmdView, string exportPath, ObjectMethod Callback, StringMethod progress)
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();

		parameters.Add("cmdViewName", cmdView.name);
		parameters.Add("cmdView", cmdView.GetJson().ToString());

		JSONObject auds = new JSONObject();
		JSONObject imgs = new JSONObject();
		JSONObject pics = new JSONObject();

		HashSet<int> pictogramIDs = new HashSet<int>();

		foreach (CommandPictogram cmdPicto in cmdView.commands)
		{
			if (pictograms.ContainsKey(cmdPicto.pictogramID))
			{
				Pictogram p = pictograms[cmdPicto.pictogramID];

				if (!pictogramIDs.Contains(p.id))
				{
					pictogramIDs.Add(p.id);

					if (p.IsCustom())
					{
						pics.Add(p.GetJson(true, true));

						string imgName = p.GetImage();
						if (!string.IsNullOrEmpty(imgName))
						{
							ImageUtility.ImageSize imgSize;
							// Picks the best stored size up to the largest, then builds that
							// size's local file name; the path stays relative to
							// persistentDataPath.
							ImageUtility.GetBestImagePath(imgName, ImageUtility.ImageSize._1000, out imgSize);
							imgName = ImageUtility.GetLocalCustomImagePath(imgName, imgSize);

							imgs.Add(Path.Combine("CustomImages", imgName));
						}
						else
							imgs.Add(string.Empty);
					}
				}
			}

			// Audio is listed once per command, even when commands share a file; the import
			// handles the repeats by file name.
			if (!string.IsNullOrEmpty(cmdPicto.audioPath))
			{
				string filename = IO.GetFileName(cmdPicto.audioPath);
				auds.Add(Path.Combine("Audios", filename));
			}
		}

		parameters.Add("imgs", imgs.ToString());
		parameters.Add("auds", auds.ToString());
		parameters.Add("pics", pics.ToString());

		int totalfiles = 0;
		if (imgs.list != null)
			totalfiles += imgs.list.Count;
		if (auds.list != null)
			totalfiles += auds.list.Count;

		// Images fill the array first and audio follows from the same index. For example, 2 images
		// and 3 audios give 5 slots: images at 0–1 and audio at 2–4.
		string[] pathsToPack = new string[totalfiles];
		int i = 0;

		if (imgs.list != null)
			for (; i < imgs.list.Count; i++)
			{
				pathsToPack[i] = imgs.list[i].str;
			}

		int n = 0;
		if (auds.list != null)
			for (; n < auds.list.Count; n++)
			{
				pathsToPack[i] = auds.list[n].str;
				i++;
			}

		Archivizer.PackArchive(parameters, Application.persistentDataPath,
							   pathsToPack,
							   exportPath, progress, Callback);
	}

	/// <summary>
	/// Returns null when the combined path resolves outside importPath. The trailing separator on
	/// basePath keeps a sibling folder such as "IMPORT2" from passing the prefix test. For example,
	/// "../x.png" resolves beside IMPORT and is rejected.
	/// </summary>
	private static string GetImportFilePath(string importPath, string relativePath)
	{
		string basePath = Path.GetFullPath(importPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		string fullPath = Path.GetFullPath(Path.Combine(importPath, relativePath));

		if (!fullPath.StartsWith(basePath, StringComparison.Ordinal))
			return null;

		return Path.Combine(importPath, relativePath);
	}

	public static void ImportCmdPackage(string packagePath, ObjectMethod Callback, StringMethod progress = null, bool deletePckgWhenDone = true)
	{
		string importPath = Path.Combine(Application.persistentDataPath, "IMPORT");

		// The unpack callback gets null when unpacking fails; then only cleanup runs and Callback
		// receives null.
		Archivizer.UnpackArchive(packagePath, importPath, progress, (o) =>
		{
			List<string> todelete = new List<string>();
			todelete.Add(importPath);
			if (deletePckgWhenDone)
				todelete.Add(packagePath);

			// Two completion flags: the image loads and the view creation each set one, and
			// whichever finishes last deletes the temp files and calls Callback.
			bool imgsCreated = false, viewCreated = false;
			if (o != null)
			{
				Dictionary<string, object> parameters = (o as ArchiveHeader).parameters;

				JSONObject imgs = new JSONObject(parameters["imgs"] as string);

				string cmdViewName = parameters["cmdViewName"] as string;

				Dictionary<int, int> idTranslation = new Dictionary<int, int>();

				var jsonPics = new JSONObject(parameters["pics"] as string);

				if (jsonPics != null && jsonPics.list != null && jsonPics.list.Count > 0)
				{
					int imgsImported = 0;

					// Creates a container pictogram under ID 0, named after the view, to hold the
					// imported pictograms.
					int importsCustomRootID = AddPictogram(0);
					Pictogram importsCustomRoot = pictograms[importsCustomRootID];
					importsCustomRoot.SetName(cmdViewName);

					for (int i = 0; i < jsonPics.list.Count; i++)
					{
						// Original IDs from the exporting device are mapped to freshly assigned
						// local IDs so the view's commands can be redirected afterwards.
						int originpictoID = (int)jsonPics.list[i]["id"].n;
						if (!idTranslation.ContainsKey(originpictoID))
						{
							int newID = importsCustomRoot.AddNewChild(jsonPics.list[i], null, false);

							Pictogram pictogram = pictograms[newID];

							idTranslation.Add(originpictoID, newID);

							// Indexes `imgs` with the same i as `pics`, which depends on the
							// export writing one image entry per pictogram.
							string imgPath = String.IsNullOrEmpty(imgs.list[i].str) ? null : GetImportFilePath(importPath, imgs.list[i].str);

							if (imgPath != null)
							{

								// Image loading is asynchronous, so this pictogram's count only
								// rises once ImageEditor.SetImage finishes.
								IO.AddRequest(imgPath, (bytes, ob) =>
								{
									Texture2D texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
									texture.LoadImage(bytes);

									ImageEditor.SetImage(pictogram, texture, () =>
									{
										imgsImported++;

										if (imgsImported >= jsonPics.list.Count)
										{
											imgsCreated = true;
											if (viewCreated)
											{
												IO.Remove(todelete);
												Callback(o);
											}
										}
									}, imgPath
									);
								});
							}
							else
							{
								imgsImported++;

								if (imgsImported >= jsonPics.list.Count)
								{
									imgsCreated = true;
									if (viewCreated)
									{
										IO.Remove(todelete);
										Callback(o);
									}
								}
							}
						}
						else
						{
							// A repeated original ID is skipped but still counted, so the counter
							// can reach the list length.
							imgsImported++;

							if (imgsImported >= jsonPics.list.Count)
							{
								imgsCreated = true;
								if (viewCreated)
								{
									IO.Remove(todelete);
									Callback(o);
								}
							}
						}
					}

					// If every entry was a repeat, the empty container is removed again.
					if (importsCustomRoot.Children.Count == 0)
						RemovePictogram(importsCustomRootID);
				}
				else
					imgsCreated = true;

				Dictionary<string, string> renewAudioPaths = new Dictionary<string, string>();

				JSONObject auds = new JSONObject(parameters["auds"] as string);

				if (auds != null && auds.list != null && auds.list.Count > 0)
				{
					string destPath = Path.Combine(Application.persistentDataPath,
												   "Audios");

					if (!Directory.Exists(destPath))
					{
						Directory.CreateDirectory(destPath);
					}

					for (int i = 0; i < auds.list.Count; i++)
					{
						string audioPath = String.IsNullOrEmpty(auds.list[i].str) ? null : GetImportFilePath(importPath, auds.list[i].str);

						// A recording that several commands share is listed once per command and
						// moved only the first time.
						if (audioPath != null && !renewAudioPaths.ContainsKey(IO.GetFileName(auds.list[i].str)))
						{
							// Each moved recording gets a fresh unique .wav name in Audios; an
							// existing file at that name is left alone instead of being
							// overwritten.
							string newAuddiofilename = CommonManager.GetUniqueString() + ".wav";
							string newAudiofilepath = Path.Combine(destPath, newAuddiofilename);

							if (!File.Exists(newAudiofilepath))
								File.Move(audioPath, newAudiofilepath);

							renewAudioPaths.Add(IO.GetFileName(auds.list[i].str), newAudiofilepath);
						}
					}
				}

				// Builds the view from the stored JSON and then rewrites each command's pictogram
				// ID and audio path through the two translation maps; IDs and files with no
				// mapping stay as exported.
				CommandView cmdView = new CommandView(new JSONObject(parameters["cmdView"] as string));

				foreach (CommandPictogram cmdPicto in cmdView.commands)
				{
					int oldid = cmdPicto.pictogramID;

					if (idTranslation.ContainsKey(oldid))
					{
						cmdPicto.pictogramID = idTranslation[oldid];
					}

					if (!String.IsNullOrEmpty(cmdPicto.audioPath))
					{
						string filename = IO.GetFileName(cmdPicto.audioPath);

						if (renewAudioPaths.ContainsKey(filename))
							cmdPicto.audioPath = renewAudioPaths[filename];
					}
				}

				View_Communicate.Instance.AddView(cmdView);
				Save();

				// If the images are already done, for example when no custom pictograms were
				// included, the view step finishes the import here.
				viewCreated = true;
				if (imgsCreated)
				{
					IO.Remove(todelete);
					Callback(o);
				}
			}
			else
			{
				IO.Remove(todelete);
				Callback(o);
			}
		});
	}

	/// <summary>
	/// Handles an existing target the same way as the command export: delete and export, or ask
	/// before overwriting.
	/// </summary>
	public static void ExportDrtPackage(string drtID, string exportPath, ObjectMethod Callback, StringMethod progress = null, bool alwaysOverwrite = true)
	{
		if (File.Exists(exportPath))
		{
			if (alwaysOverwrite)
			{
				File.Delete(exportPath);
				self.ExportDrtPackageSelf(drtID, exportPath, Callback, progress);
			}
			else
				PopUpYesNo.Create(string.Format("Plik {0} już istnieje. Nadpisać?", IO.GetFileName(exportPath)), null, () =>
				{
					self.ExportDrtPackageSelf(drtID, exportPath, Callback, progress);
				});
		}
		else
			self.ExportDrtPackageSelf(drtID, exportPath, Callback, progress);
	}

	/// <summary>
	/// Does nothing for an unknown view ID; in that case Callback is not called.
	/// </summary>
	void ExportDrtPackageSelf(string drtID, string exportPath, ObjectMethod Callback, StringMethod progress)
	{
		if (customData.views.ContainsKey(drtID))
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();

			var drt = customData.views[drtID];
			// Drops references to missing pictograms first, so every GetPictogram below returns a
			// pictogram.
			drt.ClearMissings();

			parameters.Add("drtName", drt.Name);
			parameters.Add("drtCategory", drt.Category);
			parameters.Add("drt", drt.GetJson().ToString());

			JSONObject imgs = new JSONObject();
			JSONObject pics = new JSONObject();

			HashSet<int> pictogramIDs = new HashSet<int>();

			foreach (PictogramReference pictoRef in drt.references.Values)
			{
				Pictogram p = pictoRef.GetPictogram();

				if (!pictogramIDs.Contains(p.id))
				{
					pictogramIDs.Add(p.id);

					if (p.IsCustom())
					{
						pics.Add(p.GetJson(true, true));

						string imgName = p.GetImage();
						if (!string.IsNullOrEmpty(imgName))
						{
							ImageUtility.ImageSize imgSize;
							ImageUtility.GetBestImagePath(imgName, ImageUtility.ImageSize._1000, out imgSize);
							imgName = ImageUtility.GetLocalCustomImagePath(imgName, imgSize);
							// Unlike the command export, image names stay relative to
							// CustomImagesPath, which is the archive root passed below.
							imgs.Add(imgName);
						}
						else
							imgs.Add(string.Empty);
					}
				}
			}

			parameters.Add("imgs", imgs.ToString());
			parameters.Add("pics", pics.ToString());

			// With no custom pictograms `imgs.list` is null, so an empty path list is packed.
			Archivizer.PackArchive(parameters, ImageUtility.CustomImagesPath,
								   imgs.list == null ? new string[] { } : imgs.list.Select((s) => s.str).ToArray(),
								   exportPath, progress, Callback);
		}
	}

	public static void ImportDrtPackage(string packagePath, ObjectMethod Callback, StringMethod progress = null, bool deletePckgWhenDone = true)
	{
		string importPath = Path.Combine(Application.persistentDataPath, "IMPORT");

		Archivizer.UnpackArchive(packagePath, importPath, progress, (o) =>
		{
			List<string> todelete = new List<string>();
			todelete.Add(importPath);
			if (deletePckgWhenDone)
				todelete.Add(packagePath);

			bool imgsCreated = false, drtCreated = false;
			if (o != null)
			{
				Dictionary<string, object> parameters = (o as ArchiveHeader).parameters;

				JSONObject imgs = new JSONObject(parameters["imgs"] as string);

				string drtName = parameters["drtName"] as string;

				Dictionary<int, int> idTranslation = new Dictionary<int, int>();

				var jsonPics = new JSONObject(parameters["pics"] as string);

				if (jsonPics != null && jsonPics.list != null && jsonPics.list.Count > 0)
				{
					int imgsImported = 0;

					int importsCustomRootID = AddPictogram(0);
					Pictogram importsCustomRoot = pictograms[importsCustomRootID];
					importsCustomRoot.SetName(drtName);

					for (int i = 0; i < jsonPics.list.Count; i++)
					{
						int originpictoID = (int)jsonPics.list[i]["id"].n;
						if (!idTranslation.ContainsKey(originpictoID))
						{
							int newID = importsCustomRoot.AddNewChild(jsonPics.list[i], null, false);

							Pictogram pictogram = pictograms[newID];
							// Clears the exported image name, so the pictogram has none until
							// ImageEditor.SetImage stores the imported file.
							pictogram.image = null;

							idTranslation.Add(originpictoID, newID);

							string imgPath = String.IsNullOrEmpty(imgs.list[i].str) ? null : GetImportFilePath(importPath, imgs.list[i].str);

							if (imgPath != null)
							{

								IO.AddRequest(imgPath, (bytes, ob) =>
								{
									Texture2D texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
									texture.LoadImage(bytes);

									ImageEditor.SetImage(pictogram, texture, () =>
									{
										imgsImported++;

										if (imgsImported >= jsonPics.list.Count)
										{
											imgsCreated = true;
											if (drtCreated)
											{
												IO.Remove(todelete);
												Callback(o);
											}
										}
									}, imgPath
									);
								});
							}
							else
							{
								imgsImported++;

								if (imgsImported >= jsonPics.list.Count)
								{
									imgsCreated = true;
									if (drtCreated)
									{
										IO.Remove(todelete);
										Callback(o);
									}
								}
							}
						}
						else
						{
							imgsImported++;

							if (imgsImported >= jsonPics.list.Count)
							{
								imgsCreated = true;
								if (drtCreated)
								{
									IO.Remove(todelete);
									Callback(o);
								}
							}
						}
					}

					if (importsCustomRoot.Children.Count == 0)
						RemovePictogram(importsCustomRootID);
				}
				else
					imgsCreated = true;

				// The view is registered from its JSON under its exported name and category before
				// its references are remapped.
				DataReferenceTree drt = customData.AddNewView(new JSONObject(parameters["drt"] as string), drtName, parameters["drtCategory"] as string, false);

				foreach (KeyValuePair<int, PictogramReference> pair in drt.references)
				{
					// Any reference that points to an imported custom pictogram is switched to its
					// new local ID; standard pictogram IDs pass through unchanged.
					int oldid = drt.references[pair.Key].pictogramID;

					if (idTranslation.ContainsKey(oldid))
					{
						drt.references[pair.Key].pictogramID = idTranslation[oldid];
					}
				}

				// The tree is saved first, then a debounced save of the whole custom data is
				// scheduled.
				drt.Save();
				Save();

				drtCreated = true;
				if (imgsCreated)
				{
					IO.Remove(todelete);
					Callback(o);
				}
			}
			else
			{
				IO.Remove(todelete);
				Callback(o);
			}
		});
	}
}
