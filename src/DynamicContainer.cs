/*
 * Gathers the children that carry IDynamicList and, two frames later, measures and logs the
 * viewport height and the first child's height.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DynamicContainer : MonoBehaviour
{
	public Transform container;
	public ScrollRect scrollRect;

	float elementHeight;
	float containerHeight;

	public Dictionary<int, IDynamicList> elements = new Dictionary<int, IDynamicList>();

	public void ActualizeContainer()
	{
		Clear();
		for (int i = 0; i < container.childCount; i++)
		{
			var e = container.GetChild(i).GetComponent<IDynamicList>();
			if (e != null)
			{
				// Keys are child indexes, so children without IDynamicList leave gaps, e.g. keys 0
				// and 2 when child 1 has none.
				elements.Add(i, e);
			}
		}
		StartCoroutine(CheckValues());
	}

	IEnumerator CheckValues()
	{
		// Waiting two end-of-frame steps gives the layout time to settle before the rect sizes are
		// read.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		containerHeight = scrollRect.GetComponent<RectTransform>().rect.height;
		if (container.childCount > 0)
		{
			elementHeight = container.GetChild(0).GetComponent<RectTransform>().rect.height;
		}
		Extensions.Log(containerHeight, "Cont: ");
		Extensions.Log(elementHeight, "Elem: ");
	}

	public void OnScroll()
	{
		Extensions.Log(scrollRect.verticalNormalizedPosition, string.Empty);
	}

	private void Update()
	{
		
	}

	public void Clear()
	{
		elements.Clear();
	}
}
