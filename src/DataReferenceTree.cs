/*
 * Keeps a tree of references to pictograms from Data.pictograms and stores it as one JSON file
 * under customData.viewsPath. Each PictogramReference gets a unique int id from counter and lists
 * its children by those ids, so the dictionary together with the Children lists forms the tree.
 * Mutating calls end in Save, which only schedules SaveNow and ignores further calls while one is
 * pending, so a burst of edits produces one write of the state at the time SaveNow runs. Load and
 * LoadJson rebuild the dictionary, and Load inserts a root reference to pictogram 0 when nothing
 * was loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PELVIREX;
using PELVIREX.UI;
using System.IO;

/// Class representing references in each PictogramsStruct//
public class DataReferenceTree
{

	/// <summary>
	/// Next reference id, incremented for every new reference and restored from the JSON Counter
	/// field so new ids don't collide with loaded ones.
	/// </summary>
	private int counter;
	private string _structID;
	private string _structPath;
	private string _name;
	private string category;
	private int avatarID;

	/// <summary>
	/// True between Save scheduling a write and SaveNow running; Save calls in that window add
	/// nothing because the pending write serializes whatever state exists when it runs.
	/// </summary>
	private bool saving;

	/// <summary>
	/// Keyed by PictogramReference.id; the same ids appear in each reference's Children list.
	/// </summary>
	public Dictionary<int, PictogramReference> references = new Dictionary<int, PictogramReference>();

	/// <summary>
	/// Opens an existing file by its name; if the file is empty or absent, Load schedules a save
	/// and adds the root reference.
	/// </summary>
	public DataReferenceTree(string structFileName, CustomData customData, string categoryName = "Views")
	{
		category = categoryName;
		if (!Directory.Exists(customData.viewsPath))
		{
			Directory.CreateDirectory(customData.viewsPath);
		}

		_structID = structFileName;
		_structPath = Path.Combine(customData.viewsPath, structFileName);
		Load();
	}

	/// <summary>
	/// Creates a new tree under a fresh unique file name; with no file there yet, Load ends with
	/// only the root reference and a pending save.
	/// </summary>
	public DataReferenceTree(CustomData customData, string drtName, string categoryName = "Views")
	{
		_name = drtName;
		category = categoryName;
		if (!Directory.Exists(customData.viewsPath))
		{
			Directory.CreateDirectory(customData.viewsPath);
		}

		_structID = CommonManager.GetUniqueString();
		_structPath = Path.Combine(customData.viewsPath, _structID);
		Load();
	}

	/// <summary>
	/// Builds a tree from JSON under a new file name. Unlike Load, it adds no root reference when
	/// the JSON holds none, and drtName replaces any Name read from the JSON.
	/// </summary>
	public DataReferenceTree(JSONObject json, CustomData customData, string drtName, bool saveIt = true)
	{
		references.Clear();

		LoadJson(json);

		// Category comes from the JSON; absent or empty falls back to Views.
		if (string.IsNullOrEmpty(category))
			category = "Views";

		if (!Directory.Exists(customData.viewsPath))
			Directory.CreateDirectory(customData.viewsPath);

		_name = drtName;
		_structID = CommonManager.GetUniqueString();
		_structPath = Path.Combine(customData.viewsPath, _structID);

		if (saveIt)
			Save();
	}

	public string StructID { get { return _structID; } }

	public string StructPath { get { return _structPath; } }

	public string Name { 
		get { return _name; } 
		set { _name = value; Save(); } 
	}

	public string Category { get { return category; } }

	/// <summary>
	/// Sums the stored image sizes of custom pictograms, counting each reference id once, then adds
	/// the size of this tree's serialized JSON. References whose pictogram is missing are logged
	/// and add nothing.
	/// </summary>
	public long GetSize()
	{
		List<int> newImageIDsAlreadyCounted = new List<int>();
		long size = 0;
		foreach (PictogramReference reference in references.Values)
		{
			if (reference.GetPictogram() != null)
			{
				if (reference.GetPictogram().IsCustom() && !newImageIDsAlreadyCounted.Contains(reference.id))
				{
					size += reference.GetPictogram().GetBgstImgSize();
					newImageIDsAlreadyCounted.Add(reference.id);
				}
			}
			else{
				Extensions.Log("NULL REF", string.Empty);
			}
		}
		size += Extensions.GetSizeOf(GetJson().ToString());
		return size;
	}


	/// <summary>
	/// Returns null and adds nothing when the pictogram is unknown. With cascade, each child
	/// pictogram of p gets its own reference attached under the new one, recursively, so a whole
	/// pictogram subtree is mirrored.
	/// </summary>
	public PictogramReference AddReference(int pictogramID, bool cascade = false)
	{
		if (Data.pictograms.ContainsKey(pictogramID))
		{
			PictogramReference pr = new PictogramReference(counter++, pictogramID, this);
			references.Add(pr.id, pr);
			Pictogram p = Data.pictograms[pictogramID];
			if (cascade)
				for (int i = 0; i < p.Children.Count; i++)
					AddReference(p.Children[i], pr.id, true);

			Save();
			return pr;
		}
		return null;
	}

	public PictogramReference AddReference(Pictogram pictogram, bool cascade = false)
	{
		return AddReference(pictogram.id, cascade);
	}


	/// <summary>
	/// The new reference stays in the dictionary even when parentID is missing; it is then only
	/// left unattached and a warning is logged.
	/// </summary>
	public PictogramReference AddReference(int pictogramID, int parentID, bool cascade = false)
	{
		PictogramReference pr = AddReference(pictogramID, cascade);
		if (pr != null)
		{
			if (references.ContainsKey(parentID))
				references[parentID].AddChild(pr.id);
			else
				Debug.LogWarning("There is no reference with id: " + parentID);

			Save();
		}
		return pr;
	}

	public PictogramReference AddReference(Pictogram pictogram, int parentID, bool cascade = false)
	{
		return AddReference(pictogram.id, parentID, cascade);
	}

	public string GetName(int id)
	{
		if (references.ContainsKey(id))
		{
			return references[id].GetName() ?? "unnamed";
		}
		return "unnamed";
	}

	/// <summary>
	/// Deletes the reference and, recursively, its whole subtree. The id is not taken out of any
	/// parent's Children list and nothing is saved; RemoveChild does both, and GetChildrenInits
	/// drops dangling ids later.
	/// </summary>
	public void RemoveReference(int id)
	{
		if (references.ContainsKey(id))
		{
			for (int i = 0; i < references[id].Children.Count; i++)
			{
				RemoveReference(references[id].Children[i]);
			}
			references.Remove(id);
		}
	}

	/// <summary>
	/// Only known pictogram ids are accepted; the new avatar stays in memory until the next Save.
	/// </summary>
	public void SetAvatar(int id)
	{
		if (Data.pictograms.ContainsKey(id))
		{
			avatarID = id;
		}
		else
		{
			Debug.LogWarning("There is no pictogram with given id!");
		}
	}

	public void SetAvatar(Pictogram pictogram)
	{
		if (Data.pictograms.ContainsKey(pictogram.id))
		{
			avatarID = pictogram.id;
		}
		else
		{
			Debug.LogWarning("Pictogram must be present in main dictionary (Data.pictograms)!");
		}
	}

	/// <summary>
	/// When the stored avatar no longer exists it is reset to pictogram 0 and saved; if that lookup
	/// throws too, the exception is logged and null returned.
	/// </summary>
	public Pictogram GetAvatar()
	{
		if (Data.pictograms.ContainsKey(avatarID))
			return Data.pictograms[avatarID];
		else
		{
			try
			{
				avatarID = 0;
				Save();
				return Data.pictograms[0];
			}
			catch (Exception e)
			{
				Debug.Log(e.ToString());
				return null;
			}
		}
	}

	/// <summary>
	/// Lists references to existing pictograms, skipping pictogramID 0, which is what the root
	/// created by Load points to.
	/// </summary>
	public List<object> GetInits(bool onlyVisibles = false)
	{
		List<object> list = new List<object>();
		foreach (KeyValuePair<int, PictogramReference> kvp in references)
		{
			if (kvp.Value.pictogramID != 0 && Data.pictograms.ContainsKey(kvp.Value.pictogramID))
			{
				if (!onlyVisibles || kvp.Value.visible)
					list.Add(kvp.Value);
			}
		}
		return list;
	}


	/// <summary>
	/// Hands SaveNow to CommonManager.Coroutine and marks a write as pending; SaveNow clears the
	/// mark.
	/// </summary>
	public void Save()
	{
		if (!saving)
		{
			CommonManager.Coroutine(SaveNow, 1);
			saving = true;
		}
	}

	/// <summary>
	/// Writes the current JSON, clears the pending flag and calls Config_CYRORIX.MarkChanges.
	/// </summary>
	public void SaveNow()
	{
		JSONObject json = GetJson();
		IO.SaveToFile(_structPath, json.ToString());
		saving = false;
		Config_CYRORIX.MarkChanges();
	}

	/// <summary>
	/// An empty file or a JSON null leaves the dictionary as it is and schedules a save. The name
	/// falls back to the file name only when none was set or loaded.
	/// </summary>
	public void Load()
	{
		string strData = IO.ReadFromFile(_structPath);
		if (!string.IsNullOrEmpty(strData))
		{
			JSONObject json = new JSONObject(strData);
			if (!json.IsNull)
			{
				references.Clear();
				LoadJson(json);
			}
			else
				Save();
		}
		else
			Save();

		if (_name == null)
			_name = Path.GetFileName(_structPath);

		// A tree needs a root to hang children on; it takes the next counter id and points at
		// pictogram 0.
		if (references.Count == 0)
		{
			PictogramReference pr = new PictogramReference(counter++, 0, this);
			references.Add(pr.id, pr);
		}
	}

	/// <summary>
	/// Category, AvatarID, Name and References are each read only when present, keeping the current
	/// value otherwise. References go in with Dictionary.Add, so a duplicate id in the file throws
	/// ArgumentException.
	/// </summary>
	private void LoadJson(JSONObject json)
	{
		counter = (int)json["Counter"].f;
		if (json["Category"] != null)
			category = json["Category"].str;
		if (json["AvatarID"] != null)
			avatarID = (int)json["AvatarID"].f;
		if (json["Name"] != null)
			_name = json["Name"].str;

		JSONObject refsObj = json["References"];
		if (refsObj != null && json["References"].list != null)
			foreach (JSONObject referenceJSON in json["References"].list)
			{
				PictogramReference pr = new PictogramReference(referenceJSON, this);
				references.Add(pr.id, pr);
			}
	}


	/// <summary>
	/// Ids are gathered first because removing from the dictionary while enumerating it would throw
	/// InvalidOperationException. An id already deleted as part of an earlier subtree is ignored by
	/// RemoveReference.
	/// </summary>
	public void ClearMissings()
	{
		Queue<int> toRemove = new Queue<int>();
		foreach (KeyValuePair<int, PictogramReference> r in references)
		{
			if (!Data.pictograms.ContainsKey(r.Value.pictogramID))
			{
				toRemove.Enqueue(r.Value.id);
			}
		}
		// Save only schedules the write, so calling it before the removals still covers them once
		// SaveNow runs afterwards.
		if (toRemove.Count > 0)
			Save();

		while (toRemove.Count > 0)
			RemoveReference(toRemove.Dequeue());
	}

	/// <summary>
	/// withoutMissings leaves out references to pictograms no longer in Data.pictograms; the local
	/// references shadows the field, hence this.references.
	/// </summary>
	public JSONObject GetJson(bool withoutMissings = false)
	{
		JSONObject json = new JSONObject();
		JSONObject references = new JSONObject();
		if (withoutMissings)
		{
			foreach (KeyValuePair<int, PictogramReference> r in this.references)
				if (Data.pictograms.ContainsKey(r.Value.pictogramID))
					references.Add(r.Value.GetJson());
		}
		else
		{
			foreach (KeyValuePair<int, PictogramReference> r in this.references)
				references.Add(r.Value.GetJson());
		}

		json.AddField("References", references);
		json.AddField("Counter", counter);
		json.AddField("Category", category);
		json.AddField("AvatarID", avatarID);
		json.AddField("Name", _name);
		return json;
	}

	/// <summary>
	/// Moves the child id between two parents without checks; a missing fromID or toID throws
	/// KeyNotFoundException.
	/// </summary>
	public void MoveChild(int fromID, int toID, int childID)
	{
		references[fromID].RemoveChild(childID);
		references[toID].AddChild(childID);
		Save();
	}

	/// <summary>
	/// pictogram must be in Data.pictograms, because AddReference returns null otherwise and pr.id
	/// is read directly.
	/// </summary>
	public void AddChild(int forID, Pictogram pictogram, bool cascade = false)
	{
		PictogramReference pr = AddReference(pictogram, cascade);
		references[forID].AddChild(pr.id);
		Save();
	}

	public void AddChild(int forID, int addID)
	{
		references[forID].AddChild(addID);
		Save();
	}

	/// <summary>
	/// Detaches removeID from its parent and deletes its subtree.
	/// </summary>
	public void RemoveChild(int forID, int removeID)
	{
		references[forID].RemoveChild(removeID);
		RemoveReference(removeID);
		Save();
	}

	/// <summary>
	/// Throws KeyNotFoundException for an unknown id, while ChangeCatalogWithVisibles returns an
	/// empty list instead and keeps only visible children.
	/// </summary>
	public List<object> ChangeCatalog(int id)
	{
		return references[id].GetChildrenInits(); 
	}

	public List<object> ChangeCatalogWithVisibles(int id)
	{
		if (!references.ContainsKey(id))
		{
			return new List<object>();
		}
		else
		{
			return references[id].GetChildrenInits(true);
		}
	}

	/// <summary>
	/// Swaps the positions of two children of parentID; see PictogramReference.ChangeOrder.
	/// </summary>
	public void ChangeOrder(int parentID, int id1, int id2)
	{
		if (references.ContainsKey(parentID))
		{
			references[parentID].ChangeOrder(id1, id2);
			Save();
		}
		else
		{
			Debug.LogWarning("There is no key " + parentID + " in references.");
		}
	}

	/// <summary>
	/// Moves refID to just before beforeRefID among parentID's children.
	/// </summary>
	public void ChangePosition(int parentID, int refID, int beforeRefID)
	{
		if (references.ContainsKey(parentID))
		{
			references[parentID].ChangePosition(refID, beforeRefID);
			Save();
		}
		else
		{
			Debug.LogWarning("There is no key " + parentID + " in references.");
		}
	}
}
