/*
 * One node of a DataReferenceTree, pointing to a pictogram by pictogramID and to its children by
 * reference ids that are resolved through the owning tree's references dictionary. Public fields
 * are serialized with JsonUtility; the private back-link to the tree is not, so it is set again
 * after loading.
 */
using System.Collections.Generic;
using UnityEngine;
using PELVIREX;

public class PictogramReference : IPictogramElement, IInitData
{
	public int id;
	public int pictogramID;
	private DataReferenceTree drt;
	public bool visible = true;

	/// <summary>
	/// Reference ids, not pictogram ids, in display order.
	/// </summary>
	public List<int> Children = new List<int>();

	public PictogramReference(int id, int pictogramID, DataReferenceTree drt)
	{
		this.id = id;
		this.pictogramID = pictogramID;
		this.drt = drt;
	}

	public PictogramReference(JSONObject json, DataReferenceTree drt)
	{
		// FromJsonOverwrite fills the public fields id, pictogramID, visible and Children; drt is
		// private and is set afterwards.
		JsonUtility.FromJsonOverwrite(json.ToString(), this);
		this.drt = drt;
	}

	public JSONObject GetJson()
	{
		string s = JsonUtility.ToJson(this);
		JSONObject json = new JSONObject(s);
		return json;
	}

	public Pictogram GetPictogram()
	{
		if (Data.pictograms.ContainsKey(pictogramID))
			return Data.pictograms[pictogramID];

		return null;
	}

	public string GetName()
	{
		if (Data.pictograms.ContainsKey(pictogramID))
			return Data.pictograms[pictogramID].GetName();

		return null;
	}

	public int GetID()
	{
		return id;
	}

	/// <summary>
	/// Moves id to just before insertBefore; unknown ids leave the list unchanged. E.g. [A,B,C,D]
	/// moving A before C: inserting at 2 gives [A,B,A,C,D], then removing index 0 gives [B,A,C,D].
	/// Inserting first when moving forward keeps currentPos pointing at the old copy.
	/// </summary>
	public void ChangePosition(int id, int insertBefore)
	{
		int currentPos = Children.FindIndex(o => { return o == id; });
		int beforeInsert = Children.FindIndex(o => { return o == insertBefore; });
		if (currentPos >= 0 && beforeInsert >= 0)
		{
			if (currentPos < beforeInsert) // current behind
			{
				Children.Insert(beforeInsert, id);
				Children.RemoveAt(currentPos);
			}
			else
			{
				Children.RemoveAt(currentPos);
				Children.Insert(beforeInsert, id);
			}
		}
	}

	/// <summary>
	/// Swaps two children, removing the larger index first so the smaller one stays valid. E.g.
	/// [A,B,C] swapping A and C: remove 2, remove 0, insert C at 0, insert A at 2, giving [C,B,A].
	/// </summary>
	public void ChangeOrder(int id1, int id2)
	{
		int pos1 = Children.FindIndex(o => { return o == id1; });
		int pos2 = Children.FindIndex(o => { return o == id2; });
		if (pos1 >= 0 && pos2 >= 0)
		{
			if (pos1 < pos2)
			{
				Children.RemoveAt(pos2);
				Children.RemoveAt(pos1);
				Children.Insert(pos1, id2);
				Children.Insert(pos2, id1);
			}
			else
			{
				Children.RemoveAt(pos1);
				Children.RemoveAt(pos2);
				Children.Insert(pos2, id1);
				Children.Insert(pos1, id2);
			}
		}
	}

	public void AddChild(int id)
	{
		Children.Add(id);
	}

	public void RemoveChild(int id)
	{
		if (!Children.Remove(id))
			Debug.Log("Nie usunięto! Nie ma takiego indeksu!");
	}

	/// <summary>
	/// Collects child references whose pictogram exists, optionally only visible ones. Child ids
	/// with no reference, or whose pictogram is gone, are deleted from the tree with their subtree
	/// and dropped from Children; i-- rechecks the index that now holds the next child. Nothing is
	/// saved here.
	/// </summary>
	public List<object> GetChildrenInits(bool onlyVisibles = false)
	{
		List<object> list = new List<object>();
		for (int i = 0; i < Children.Count; i++)
		{
			if (drt.references.ContainsKey(Children[i]))
			{
				PictogramReference mainReference = drt.references[Children[i]];
				if (Data.pictograms.ContainsKey(mainReference.pictogramID))
				{
					Pictogram myPictogram = Data.pictograms[mainReference.pictogramID];

					if (!onlyVisibles || mainReference.visible)
						list.Add(mainReference);
				}
				else
				{
					drt.RemoveReference(mainReference.id);
					Children.RemoveAt(i);
					i--;
				}
			}
			else
			{
				drt.RemoveReference(Children[i]);
				Children.RemoveAt(i);
				i--;
			}
		}
		return list;
	}

	public int GetPictogramID()
	{
		return pictogramID;
	}

	public int GetReferenceID()
	{
		return id;
	}

	/// <summary>
	/// Always false for a reference.
	/// </summary>
	public bool IsPictogram()
	{
		return false;
	}
}
