/*
 * Moves the object's RectTransform by the pointer's delta on each drag event.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragComponent : MonoBehaviour, IDragHandler {

	RectTransform _rect;

	void Awake()
	{
		_rect = GetComponent<RectTransform>();
	}

	#region IDragHandler implementation

	public void OnDrag (PointerEventData data)
	{
		_rect.position = _rect.position + new Vector3(data.delta.x, data.delta.y, 0);
	}

    #endregion
}
