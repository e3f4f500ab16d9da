/*
 * Fills a day view with the task templates scheduled for the given day, ordered by start time,
 * each shown with a label such as "Lunch [12:30]".
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DayController : MonoBehaviour 
{
	public GameObject prefab;
	public Transform container;
	public Text title;

	public void Initialize(int dayID, string name)
	{
        title.text = name;

		List<Task> tasks = new List<Task>();
		foreach (Task t in View_TaskManager.Instance.templates)
		{
			// days is indexed by dayID, so dayID must be a valid index into each template's days
			// array.
			if (t.days[dayID])
			{
				tasks.Add(t);
			}
		}

		IEnumerable<Task> sorted = tasks.OrderBy(o => o.startTime);

		foreach(Task t in sorted)
		{
			GameObject obj = Instantiate(prefab, container);
			obj.SetActive(true);
			obj.GetComponent<ScheduleTask>().Initialize(t.name + " [" + t.startTime.ToString("HH:mm") + "]");
		}
	}

    public void AddTask()
    {

    }
}
