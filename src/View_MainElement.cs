/*
 * Grid cell for a pictogram or reference that opens View_OneElement after a half-second press.
 * OnPointerDown switches Update on and OnPointerUp switches it off, so the timer counts only while
 * pressed.
 */
using PELVIREX;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class View_MainElement : GridElement, IGridElement
{
	public float timer;

	public void Init(object ob, GridContainer container, ObjectMethod onClick)
	{
		enabled = false;
		Initialize(ob, container, onClick);

		// A shadow marks elements whose pictogram or reference has children.
		if ((pictogramElement.IsPictogram() && Data.pictograms[pictogramElement.GetPictogramID()].Children.Count > 0) ||
		(!pictogramElement.IsPictogram() && Data.GetCurrentView().references[pictogramElement.GetReferenceID()].Children.Count > 0))
		{
			var shadow = GetComponent<Shadow>();
			if (shadow != null)
			{
				shadow.enabled = true;
			}
		}
		SelectMode(View_Main.Instance.inEditMode);
		if (View_Main.Instance.inEditMode)
		{
			// In edit mode, references already selected are marked again when the cell is built.
			if (View_Main.Instance.selectedReferences.Contains(pictogramElement.GetReferenceID()))
			{
				Mark();
			}
		}
		checkPlace.gameObject.AddComponent<Button>().onClick.AddListener(() => View_Main.Instance.OnCheckmarkClick(this));
	}

	void Update()
	{
		timer += Time.deltaTime;
		if (timer > 0.5f)
		{
			View_OneElement.Enable(pictogram);
			OnPointerUp();
		}
	}

	public void OnPointerUp()
	{
		enabled = false;
		timer = 0;
	}

	public void OnPointerDown()
	{
		timer = 0;
		enabled = true;
	}
}
