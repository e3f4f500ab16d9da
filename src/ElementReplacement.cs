/*
 * Lets a grid element be dragged onto another element with the same shift ID. While dragging, the
 * object is taken out of layout and drawn above its siblings through its own Canvas, and
 * CompareLists sends hover start and end as the target under the pointer changes. On release the
 * target under the pointer gets OnDrop, and layout and drawing order are restored.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Class that handles element replacement inside grid container
public class ElementReplacement : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
{
	public GameObject parent;

	RectTransform _rect;

	List<IMovable> currentList = new List<IMovable>();

	// Initialize for drag usage
	public void Initialize(GameObject container, GameObject parent, int shiftID, bool interactOnDrop = false)
	{
		// The rect of the parent is moved, so the whole element follows the pointer.
		_rect = parent.GetComponent<RectTransform>();
		this.parent = parent;
	}

	public void OnDrag(PointerEventData data)
	{
		_rect.position = data.position;

		var results = new List<RaycastResult>();
		EventSystem.current.RaycastAll(data, results);

		var hoverTargets = new List<IMovable>();
		foreach (var r in results)
		{
			IMovable target = r.gameObject.GetComponent<IMovable>();
			if (target != null)
			{
				if (target.GetShiftID() == parent.GetComponent<IMovable>().GetShiftID() && target.IsInteractable() && r.gameObject != parent)
				{
					hoverTargets.Add(target);
					target.OnHover(parent);
				}
				break;
			}
		}

		CompareLists(hoverTargets);
	}

	// Deactivate elements which have left the hover area and actiate elements which have entered the hover area
	void CompareLists(List<IMovable> toCompare)
	{
		foreach (var target in currentList)
		{
			if (!toCompare.Contains(target))
			{
				target.OnHoverEnd(parent);
			}
		}
		foreach (var target in toCompare)
		{
			if (!currentList.Contains(target))
			{
				target.OnHoverStart(parent);
			}
		}
		// A copy is kept, so later changes to the caller's list do not affect which targets are
		// tracked.
		currentList = new List<IMovable>(toCompare);
	}

	public void OnBeginDrag(PointerEventData data)
	{
		// ignoreLayout stops the layout group from snapping the dragged element back while it
		// moves.
		parent.GetComponent<LayoutElement>().ignoreLayout = true;
		if (parent.GetComponent<IMovable>() != null)
		{
			parent.GetComponent<IMovable>().OnStart();
		}
		// An added Canvas with overrideSorting draws the element above its siblings; AddComponent
		// can return null if a Canvas is already there, hence the check.
		var canvas = parent.AddComponent<Canvas>();
		if (canvas != null)
		{
			canvas.overrideSorting = true;
			canvas.sortingOrder = 1;
		}
	}

	public void OnEndDrag(PointerEventData data)
	{
		// The hovered target gets its hover end before the drop, and the next drag starts afresh.
		CompareLists(new List<IMovable>());
		var results = new List<RaycastResult>();
		EventSystem.current.RaycastAll(data, results);

		foreach (var r in results)
		{
			IMovable target = r.gameObject.GetComponent<IMovable>();
			if (target != null)
			{
				if (target.GetShiftID() == parent.GetComponent<IMovable>().GetShiftID() && target.IsInteractable() && r.gameObject != parent)
				{
					target.OnDrop(parent);
				}
				break;
			}
		}

		parent.GetComponent<LayoutElement>().ignoreLayout = false;
		
		if (parent.GetComponent<IMovable>() != null)
		{
			parent.GetComponent<IMovable>().OnEnd();
		}

		// Removes the Canvas that was added when the drag began.
		if (parent.GetComponent<Canvas>() != null)
		{
			Destroy(parent.GetComponent<Canvas>());
		}
	}
}
