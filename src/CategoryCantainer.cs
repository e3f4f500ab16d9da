/*
 * Places given objects under one container, or shows a placeholder message when the list is empty
 * or the network fails.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CategoryCantainer : MonoBehaviour
{
    public Transform container;
    public Text placeholder;

    public void Add(List<GameObject> gos)
    {
		// Sets the empty-list message first; the placeholder is hidden only when objects arrive.
		placeholder.text = "Brak zasobów w tej kategorii";

        if (gos.Count > 0)
        {
            placeholder.enabled = false;
            gos.ForEach(obj =>
            {
                obj.transform.SetParent(container);
                // SetParent keeps the world transform by default, so scale is reset to one.
                obj.transform.localScale = Vector3.one;
            });
        }
    }

    public void NetworkError()
    {
        placeholder.enabled = true;
		placeholder.text = "Problem z siecią";
    }

}
