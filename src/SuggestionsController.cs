/*
 * Shows suggested pictograms. Reload rebuilds the list from the suggestion ids when hints are on.
 * Clicking an entry adds its pictogram to the sentence bar, reads its name aloud and chains on to
 * that pictogram's own suggestions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SuggestionsController : MonoBehaviour {

	#region Lazy Singleton

	private static SuggestionsController instance;

	public static SuggestionsController Instance
	{
		get
		{
			if (instance == null)
			{
				instance = Resources.FindObjectsOfTypeAll(typeof(SuggestionsController))[0] as SuggestionsController;
			}

			return instance;
		}
	}

	#endregion

	public Transform container;
	public List<GameObject> content = new List<GameObject>();

	public void Reload(Dictionary<int,int> suggestions)
    {
        // A show_hints value of 0 returns early and leaves the current suggestions untouched.
        if (PELVIREX.Settings.GetVariantsObj("show_hints").current == 0)
        {
            return;
        }

		Clear();
		// Layout is rebuilt after clearing and again after adding, so the container matches its
		// children immediately.
		LayoutRebuilder.ForceRebuildLayoutImmediate(container.GetComponent<RectTransform>());

		if (suggestions.Count>0)
        {
			// Only the dictionary keys are used, and ids missing from Data.pictograms are skipped.
			foreach(int id in suggestions.Keys)
            {
				if (Data.pictograms.ContainsKey(id))
                {
					GameObject elementGO;
					// A pictogram without an image is shown by its name.
					if (Data.pictograms[id].GetImage() != null)
						elementGO = Instantiate(PictogramTypes.Instance.onlyImage);
					else {
						elementGO = Instantiate(PictogramTypes.Instance.imageText);
					}
					// The label is hidden exactly when an image exists, so image-only entries show
					// no text.
					elementGO.GetComponent<ContainerElement>().textIsHidden = Data.pictograms[id].GetImage() != null;
					elementGO.GetComponent<ContainerElement>().respectHierarchy = false;
					elementGO.GetComponent<ContainerElement>().Init(Data.pictograms[id],null,OnClickMethod);
					// Suggestions are drawn at 60% opacity.
					elementGO.AddComponent<CanvasGroup>().alpha = 0.6f;
					elementGO.transform.SetParent(container,false);
					content.Add(elementGO);
				}
			}
		}

		View_Main.Instance.sentenceBar.CheckPlaceholder ();
		LayoutRebuilder.ForceRebuildLayoutImmediate(container.GetComponent<RectTransform>());
	}
		
	public void Clear()
    {
		Extensions.CompleteClear(content);
	}

	void OnClickMethod(object o){
		ContainerElement ce = o as ContainerElement;

		View_Main.Instance.sentenceBar.AddToBar(ce.pictogram);
		SpeakerController.Read(ce.pictogram.GetName());
		// A pictogram with no suggestions empties the list instead of leaving the old entries.
		if (ce.pictogram.Suggestions.Count > 0) {
			Reload (ce.pictogram.Suggestions);
		}else{
			Clear ();
		}
	}
}
