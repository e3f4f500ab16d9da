/*
 * Builds one titled category from JSON. Each element of its resources array becomes a ResourceUnit
 * instance registered with Garbage under resourcesCategories, and the units are then reordered by
 * grade. Clear empties that Garbage key, which every category shares, and destroys the category.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PELVIREX;

public class ResourcesCategory : MonoBehaviour, IClear
{
    public Text title;
    public Transform container;
    public GameObject elementPrefab;
    public GameObject placeholder;


    public void Initialize(JSONObject obj)
    {
        List<GameObject> units = new List<GameObject>();

        title.text = obj["name"].str;
        if(obj.HasField("resources") && obj["resources"].IsArray)
        {
            // When there is no resources array, the placeholder stays as the prefab has it.
            placeholder.SetActive(false);
            foreach(JSONObject j in obj["resources"].list)
            {
                GameObject go = Instantiate(elementPrefab, container);
                go.SetActive(true);
                go.GetComponent<ResourceUnit>().Initialize(j);
                units.Add(go);

                Garbage.Instance.AddTrash("resourcesCategories", go.GetComponent<IClear>()); 
            }

            // The sort is ascending and each unit is then moved to the front, so grades 2, 5, 3
            // sort to 2, 3, 5 and are shown 5, 3, 2, highest first.
            units.Sort((x, y) => x.GetComponent<ResourceUnit>().myObject.gradeAvg.CompareTo(y.GetComponent<ResourceUnit>().myObject.gradeAvg));

            foreach(GameObject g in units)
            {
                g.transform.SetAsFirstSibling();
            }
        }
    }

    #region IClear implementation

    public void Clear()
    {
        Garbage.Instance.ClearCategory("resourcesCategories");
        Destroy(this.gameObject);
    }

    #endregion
}
