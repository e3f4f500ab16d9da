/*
 * Fills the daily task list each time the view is enabled. It gathers templates that apply to
 * today's weekday and have pictograms, adds every task in View_TaskManager's tasks list, and sorts
 * them. It then spawns one TaskElement per entry, each wired to the list's ScrollRect. Disable
 * clears the spawned rows, so each Enable starts from an empty container.
 */
using PELVIREX;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TasksManager : SubView
{
    public GameObject taskElement;
    public Transform container;
    public List<GameObject> instantiatedObjects = new List<GameObject>();

    public GameObject emptyPlaceholder;

    public override void Enable()
    {
        base.Enable();

        emptyPlaceholder.SetActive(true);
        List<Task> todayTasks = new List<Task>();
        foreach (Task t in View_TaskManager.Instance.templates)
        {
            // days is indexed by DayOfWeek, where Sunday is 0, so on a Monday days[1] must be
            // true. Templates without pictograms are skipped.
            if (t.days[(int)System.DateTime.Now.DayOfWeek] && t.pictograms.Count > 0)
            {
                todayTasks.Add(t);
            }
        }
        // Temporary tasks are added without filtering. In the sort, false compares below true, so
        // an undone task comes before a done one: with x undone and y done, the result is at most
        // -4 + 3 = -1.
        foreach(Task t in View_TaskManager.Instance.tasks)
        {
            todayTasks.Add(t);
        }

        // Weighted keys: done state weighs 4, start time 2, scheduled state 1, so a heavier key
        // always outweighs the lighter ones together.
        todayTasks.Sort((x, y) => (4 * x.IsDone().CompareTo(y.IsDone()) + x.IsScheduled().CompareTo(y.IsScheduled()) + 2* x.startTime.CompareTo(y.startTime)));

        ScrollRect sr = container.parent.GetComponent<ScrollRect>();
        foreach (Task t in todayTasks)
        {
            GameObject newElement = Instantiate(taskElement, container);
            newElement.GetComponent<TaskElement>().Initialize(t);
            newElement.GetComponent<TaskElement>().SetNestedContainer(sr);
            newElement.SetActive(true);
            instantiatedObjects.Add(newElement);
        }
        // The placeholder is switched on first and kept only if nothing was spawned.
        emptyPlaceholder.SetActive(todayTasks.Count == 0);
    }

    public override void Disable()
    {
        instantiatedObjects.CompleteClear(true);
        base.Disable();
    }
}
