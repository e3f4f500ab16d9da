/*
 * Edit panel for a pictogram's grammatical type and forms. The type codes are 0, 1, 2, 3 and 11; 1
 * and 11 share the noun panel, 2 uses the verb panel, 3 the adjective panel, and 0 or any other
 * code shows none. Choosing a type from the list calls Callback, which hands the code to
 * ChangeView; ChangeView stores it and saves the data before filling the matching panel from the
 * pictogram.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using PELVIREX;
using PELVIREX.UI;

public class EditData : SubView
{
	public Text typeText;
	public InputField[] adjectives;
	public InputField[] verbs;
	public Button[] nouns;
	public GameObject[] pictogramTypeViews = new GameObject[3];

	public override void Enable()
	{
		base.Enable();
		ChangeView(View_EditElement.Instance.currentPictogram.type);
	}

	#region Main

	string CheckType(int t)
	{
		switch (t)
		{
			case 1:
				return "Rzeczownik";
			case 11:
				return "Osoba";
			case 2:
				return "Czasownik";
			case 3:
				return "Przymiotnik";
			default:
				return "Inny";
		}
	}

	public void ChangePictogramType()
	{
		List<object> types = new List<object>();

		GameObject item = Instantiate(UniversalElements.Instance.listVerticalPrefab);
		// Each list entry carries its type code as data, which Callback casts back to int.
		item.GetComponent<ListVerticalTextElement>().Initialize("Inny", null, Callback, 0);
		types.Add(item);

		item = Instantiate(UniversalElements.Instance.listVerticalPrefab);
		item.GetComponent<ListVerticalTextElement>().Initialize("Rzeczownik", null, Callback, 1);
		types.Add(item);

		item = Instantiate(UniversalElements.Instance.listVerticalPrefab);
		item.GetComponent<ListVerticalTextElement>().Initialize("Czasownik", null, Callback, 2);
		types.Add(item);

		item = Instantiate(UniversalElements.Instance.listVerticalPrefab);
		item.GetComponent<ListVerticalTextElement>().Initialize("Przymiotnik", null, Callback, 3);
		types.Add(item);

		item = Instantiate(UniversalElements.Instance.listVerticalPrefab);
		item.GetComponent<ListVerticalTextElement>().Initialize("Osoba", null, Callback, 11);
		types.Add(item);

		PELVIREX.UI.ListController.Create("Wybierz typ", types);
	}

	void Callback(object o)
	{
		pictogramTypeViews[0].SetActive(false);
		pictogramTypeViews[1].SetActive(false);
		pictogramTypeViews[2].SetActive(false);
		int type = (int)Extensions.Convert<ListVerticalTextElement>(o).data;
		ChangeView(type);
		// Closes the type list once a choice has been applied.
		Extensions.Convert<ListVerticalTextElement>(o).listController.Clear();
	}

	void ChangeView(int id)
	{
		pictogramTypeViews[0].SetActive(false);
		pictogramTypeViews[1].SetActive(false);
		pictogramTypeViews[2].SetActive(false);
		typeText.text = CheckType(id);
		View_EditElement.Instance.currentPictogram.type = id;
		// Data is saved on every call, including the one from Enable when the type has not
		// changed.
		Data.Save();
		switch (id)
		{
			case 0:
				break;
			case 1:
			case 11:
				pictogramTypeViews[0].SetActive(true);
				ChangeNoun(View_EditElement.Instance.currentPictogram.GetNounIndex());
				break;
			case 2:
				pictogramTypeViews[1].SetActive(true);
				int verbIndex = 0;
				foreach (InputField field in verbs)
				{
					// Form indexes start at 1, so field verbIndex maps to form verbIndex + 1.
					field.text = View_EditElement.Instance.currentPictogram.GetConjugation(verbIndex + 1);
					verbIndex++;
				}
				break;
			case 3:
				pictogramTypeViews[2].SetActive(true);
				int adjectiveIndex = 0;
				foreach (InputField field in adjectives)
				{
					field.text = View_EditElement.Instance.currentPictogram.GetAdjectiveForm(adjectiveIndex + 1);
					adjectiveIndex++;
				}
				break;
		}
	}

	public void ChangeNoun(int id)
	{
		foreach (Button b in nouns)
		{
			b.image.color = Color.white;
		}
		// id is 1-based: id 2 highlights nouns[1]; an id of 0 would index -1 and throw.
		nouns[id - 1].image.color = Color.green;
		View_EditElement.Instance.currentPictogram.SetNoun(id);
		Data.Save();
	}

	public void SaveVerbs()
	{
		int j = 0;
		foreach (InputField field in verbs)
		{
			View_EditElement.Instance.currentPictogram.SetConjugation(j + 1, field.text);
			j++;
		}
        // These saves only set the forms and flag PictogramComposer; they do not call Data.Save.
        PictogramComposer.formsChanged = true;
    }

	public void SaveAdjectives()
	{
		int j = 0;
		foreach (InputField field in adjectives)
		{
			View_EditElement.Instance.currentPictogram.SetAdjectiveForm(j + 1, field.text);
			j++;
		}
        PictogramComposer.formsChanged = true;
    }

	#endregion

	public override void Disable()
	{
		base.Disable();
	}
}
