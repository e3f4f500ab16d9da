/*
 * Shows one editable task template. Initialize sets the title and either the schedule or an
 * unscheduled label, then spawns one pictogram view for each pictogram. Clicking a pictogram asks
 * for confirmation and removes it, at the same index, from both the spawned list and the task. The
 * other public methods delete the template, copy it into View_TaskManager's tasks, open the
 * pictogram picker, re-read the title, or open the editor. Each change made to the task here is
 * followed by SaveToFile.
 */
using PELVIREX;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TemplateElement : TaskUnit, IClear, IScrollNested
{
    public Text title;
    public Text description;

    // Use this for initialization
    public void Initialize (Task t) {
        myTask = t;
        title.text = t.name;
        if(t.IsScheduled())
            description.text = t.GetSchedule(true);
        else
            description.text = "<i>[Niezaplanowany]</i>";

        foreach (TaskPictogram pic in t.pictograms)
        {
            GameObject newPic = Instantiate(PictogramTypes.Instance.imageText, container);
            newPic.GetComponent<ContainerElement>().respectHierarchy = false;
            newPic.GetComponent<ContainerElement>().Init(Data.pictograms[pic.pictogram.id], null, OnClick);
            newPic.AddComponent<FitToParent>();
            pictograms.Add(newPic);
        }
    }

    void OnClick(object o)
    {
        PELVIREX.UI.Dialogs.PopUpYesNo.Create("Usunąć piktogram z zadania?", null, () =>
        {
            ContainerElement e = o.Convert<ContainerElement>();
            // The clicked object's position in pictograms is its index in myTask.pictograms.
            // Removing at that index from both lists keeps them aligned.
            int index = pictograms.IndexOf(e.gameObject);
            pictograms.RemoveAt(index);
            myTask.pictograms.RemoveAt(index);
            // The ContainerElement is cleared before its GameObject is destroyed.
            e.Clear();
            Destroy(e.gameObject);
            View_TaskManager.Instance.SaveToFile();
        });
    }
 


    public void DeleteElement()
    {
        PELVIREX.UI.Dialogs.PopUpYesNo.Create("Usunąć zadanie?", null, () =>
        {
            View_TaskManager.Instance.templates.Remove(this.myTask);
            // The object is also dropped from the TemplatesManager's list, so that list does not
            // keep a reference to it after Clear destroys it.
            View_TaskManager.Instance.templatesManager.instantiatedObjects.Remove(this.gameObject);
            View_TaskManager.Instance.SaveToFile();
            Clear();
        });
    }
    public void AcceptElement()
    {
        // A template with no pictograms is refused with a warning and is not copied.
        if (this.myTask.pictograms.Count > 0)
        {
            // A new Task built from the template goes into tasks, which TasksManager lists each
            // day alongside the matching templates.
            Task t = new Task(this.myTask);
            View_TaskManager.Instance.tasks.Add(t);
            View_TaskManager.Instance.SaveToFile();
            PELVIREX.UI.Dialogs.Information.Create("Sukces!", "Dodano tymczasowe zadanie.");
        }
        else
        {
            PELVIREX.UI.Dialogs.Information.Create("Uwaga!", "Najpierw dodaj piktogramy do zadania.");
        }
    }
    public void AddElement()
    {
        List<PickerCategory> categories = new List<PickerCategory>();
        categories.Add(new PickerCategory(Data.pictograms.Values.ToList(), "Piktogramy", ColorsController.Instance.picotgramColor));

        // The IDs of the task's current pictograms are passed to the picker as its previously
        // picked list.
        List<int> previouslyPicked = new List<int>();
        foreach(var t in myTask.pictograms)
        {
            previouslyPicked.Add(t.pictogram.GetID());
        }

        View_PickElements.Instance.Enable(categories, previouslyPicked, PickCallback, true, false, true, "Wybierz piktogramy", true, true, true, -1);
        // The task manager is hidden while the picker is open, and PickCallback shows it again.
        View_TaskManager.Instance.Hide();
    }
    void PickCallback(object o)
    {
        List<int> pickedIDs = o as List<int>;
        // A null or empty result leaves the task unchanged. The menu and the task manager are
        // restored in either case.
        if (pickedIDs != null && pickedIDs.Count > 0)
        {
            // The selection replaces all pictograms instead of adding to them, and each new
            // TaskPictogram starts with its done flag set to false.
            myTask.pictograms.Clear();
            pictograms.CompleteClear(true);

            foreach (int p in pickedIDs)
            {
                myTask.pictograms.Add(new TaskPictogram(Data.pictograms[p], false));
                GameObject newPic = Instantiate(PictogramTypes.Instance.imageText, container);
                newPic.GetComponent<ContainerElement>().respectHierarchy = false;
                newPic.GetComponent<ContainerElement>().Init(Data.pictograms[p], null, OnClick);
                newPic.AddComponent<FitToParent>();
                pictograms.Add(newPic);
            }

            View_TaskManager.Instance.SaveToFile();
        }
        View_LeftMenu.Instance.SetActiveMenu(View_TaskManager.Instance);
        View_TaskManager.Instance.Show();
    }

    /// <summary>
    /// Only the name is re-read here. The schedule label set in Initialize is not updated.
    /// </summary>
    public void Actualize()
    {
        title.text = myTask.name;
    }
    public void Edit()
    {
        // Passes this element to the editor.
        View_TaskManager.Instance.editor.Enable(this);
    }
    public void Clear()
    {
        pictograms.CompleteClear(true);
        Destroy(this.gameObject);
    }

    public void SetNestedContainer(ScrollRect sr)
    {
        // Links the inner scroll area to the list's ScrollRect through the ScrollRectNested on the
        // container's parent.
        container.parent.GetComponent<ScrollRectNested>().parentScrollRect = sr;
    }
}
