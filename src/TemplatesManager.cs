/*
 * Lists every template from View_TaskManager when the view is enabled, spawning one
 * TemplateElement for each and linking it to the list's ScrollRect. Disable clears them. AddTask
 * asks for a name, stores a new Task with that name among the templates, saves, and rebuilds the
 * list.
 */
using PELVIREX;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TemplatesManager : SubView
{
    public GameObject templateElement;
    public GameObject addTaskElement;
    public Transform container;
    public List<GameObject> instantiatedObjects = new List<GameObject>();

    public override void Enable()
    {
        base.Enable();

        foreach (Task t in View_TaskManager.Instance.templates)
        {
            GameObject newElement = Instantiate(templateElement, container);
            newElement.GetComponent<TemplateElement>().Initialize(t);
            // Each element receives the ScrollRect found on the container's parent.
            newElement.GetComponent<TemplateElement>().SetNestedContainer(container.parent.GetComponent<ScrollRect>());
            newElement.SetActive(true);
            instantiatedObjects.Add(newElement);
        }
    }

    public override void Disable()
    {
        instantiatedObjects.CompleteClear(true);
        base.Disable();
    }

    public void AddTask()
    {
        PELVIREX.UI.Dialogs.PopUpText.Create("Podaj nazwę dla zadania:", "...", null, text =>
        {
            Task t = new Task();
            t.name = text;
            View_TaskManager.Instance.templates.Add(t);
            View_TaskManager.Instance.SaveToFile();
            Refresh();
        });
    }

    void Refresh()
    {
        // Disable must run first so the old elements are cleared before Enable spawns the full
        // list again. Without it, every existing template would appear twice.
        Disable();
        Enable();
    }
}
