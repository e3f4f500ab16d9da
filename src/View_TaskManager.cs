/*
 * Manages daily tasks made of pictograms. templates and tasks are Task lists stored as JSON arrays
 * in two files under persistentDataPath. Enable clears both lists, loads them, resets templates
 * last reset on another day and saves at once, then opens the container picked by the category
 * buttons. TasksManager, ScheduleManager and TemplatesManager each show one container, and
 * ResetContainers disables all three before any switch. SaveToFile writes both lists and, except
 * during loading, flags the change through Config_CYRORIX.MarkChanges.
 */
using PELVIREX;
using PELVIREX.UI;
using PELVIREX.UI.Dialogs;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class View_TaskManager : View
{
    #region singleton
    private static View_TaskManager instance;

    public static View_TaskManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = (View_TaskManager)Resources.FindObjectsOfTypeAll(typeof(View_TaskManager))[0];
            }
            return instance;
        }
    }
    #endregion

    public ScheduleManager scheduler;
    public TemplatesManager templatesManager;
    public TasksManager tasksManager;
    public TaskEditor editor;
    public Button[] categoriesButton;

    /// <summary>
    /// templates and tasks are filled only by LoadFromFile, which appends, so Enable clears them
    /// first.
    /// </summary>
    public List<Task> templates = new List<Task>();
    public List<Task> scheduled = new List<Task>();
    public List<Task> tasks = new List<Task>();

    /// <summary>
    /// Set by Enable and ChangeCategory; stays -1 until the view is first enabled.
    /// </summary>
    [HideInInspector]
    public int currentCategory = -1;

    /// <summary>
    /// Appended to Application.persistentDataPath, which is why they begin with a slash.
    /// </summary>
    string templatesPath = "/Tasks/templates";
    string tasksPath = "/Tasks/tasks";


    /// <summary>
    /// Counts today's unfinished, non-empty templates straight from the file, so it works before
    /// the view is loaded; a template last reset on another day counts as unfinished, as loading
    /// resets it. days is indexed by DayOfWeek with Sunday as 0.
    /// </summary>
    public int GetTodaysTasks()
    {
        int count = 0;
        string templatesText = IO.ReadFromFile(Application.persistentDataPath + templatesPath);

        if (!string.IsNullOrEmpty(templatesText))
        {
            JSONObject j = new JSONObject(templatesText);

            if (j.list != null)
            {
                foreach (JSONObject item in j.list)
                {
                    Task template = new Task(item);

                    // Example: on a Wednesday (DayOfWeek 3) with days[3] true and two pictograms,
                    // a stored currentDay of 14 while today is the 15th counts the template even
                    // if both pictograms are done.
                    if (template.days[(Int32)System.DateTime.Now.DayOfWeek] && template.pictograms.Count > 0 && (template.currentDay != DateTime.Now.Day || !template.IsDone()))
                    {
                        count++;
                    }
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Calls base.Enable and then Enable(0), which calls base.Enable again.
    /// </summary>
    public override void Enable()
    {
        base.Enable();
        Enable(0);
    }

    /// <summary>
    /// Whatever containerID is passed, ChangeCategory(0) then sets currentCategory to 0 and opens
    /// the tasks container.
    /// </summary>
    public void Enable(int containerID)
    {
        base.Enable();
        // Clearing is required because LoadFromFile appends; without it each Enable would
        // duplicate every entry.
        tasks.Clear();
        templates.Clear();

        currentCategory = containerID;
        LoadFromFile();
        ChangeCategory(0);
    }

    /// <summary>
    /// containerID indexes categoriesButton and must be in range: 0 opens tasks, 1 the scheduler
    /// and 2 the templates, while any other valid index leaves all three closed.
    /// </summary>
    public void ChangeCategory(int containerID)
    {
        foreach (Button item in categoriesButton)
        {
            item.image.color = ColorsController.Instance.unselectedButton;
        }

        categoriesButton[containerID].image.color = ColorsController.Instance.selectedButton;

        ResetContainers();
        currentCategory = containerID;

        switch (containerID)
        {
            case 0:
                tasksManager.Enable();
                break;
            case 1:
                scheduler.Enable();
                break;
            case 2:
                templatesManager.Enable();
                break;
            default:
                break;
        }
    }

    public void LoadFromFile()
    {
        string templatesText = IO.ReadFromFile(Application.persistentDataPath + templatesPath);

        if (!string.IsNullOrEmpty(templatesText))
        {
            JSONObject j = new JSONObject(templatesText);

            if (j.list != null)
            {
                foreach (JSONObject item in j.list)
                {
                    templates.Add(new Task(item));
                }
            }
        }

        string tasksText = IO.ReadFromFile(Application.persistentDataPath + tasksPath);

        if (!string.IsNullOrEmpty(tasksText))
        {
            JSONObject j = new JSONObject(tasksText);

            if (j.list != null)
            {
                foreach (JSONObject item in j.list)
                {
                    tasks.Add(new Task(item));
                }
            }
        }


        foreach (Task item in templates)
        {
            // Only the day of month is compared: a stored 14 with today the 15th becomes 15 and
            // the template is reset, while the same day number in another month counts as
            // unchanged.
            if (item.currentDay != DateTime.Now.Day)
            {
                item.currentDay = DateTime.Now.Day;
                item.ResetTask();
            }
        }

        // Writes the resets to disk at once; passing true skips MarkChanges.
        SaveToFile(true);
    }

    /// <summary>
    /// Both files are rewritten in full from the in-memory lists on every call.
    /// </summary>
    public void SaveToFile(bool first = false)
    {
        JSONObject templatesJson = new JSONObject();
        foreach (Task item in templates)
        {
            templatesJson.Add(item.GetJson());
        }

        IO.SaveToFile(Application.persistentDataPath + templatesPath, templatesJson.ToString());

        JSONObject tasksJson = new JSONObject();
        foreach (Task item in tasks)
        {
            tasksJson.Add(item.GetJson());
        }
        IO.SaveToFile(Application.persistentDataPath + tasksPath, tasksJson.ToString());

        if (!first)
        {
            Config_CYRORIX.MarkChanges();
        }
    }

    void ResetContainers()
    {
        templatesManager.Disable();
        tasksManager.Disable();
        scheduler.Disable();
    }

    /// <summary>
    /// Hides the containers and the editor, then always shows the menu view.
    /// </summary>
    public override void Disable()
    {
        base.Disable();
        ResetContainers();

        editor.Disable();

        View_Menu.Instance.Enable();
    }
}

/// <summary>
/// One task or template: a name, a time range, pictogram steps with done flags and a seven-day
/// schedule indexed from Sunday as 0.
/// </summary>
public class Task
{
    public DateTime startTime;
    public DateTime endTime;
    public bool isTimeRelated;
    public string name;
    /// <summary>
    /// Day of month of the last reset; -1 until one is set.
    /// </summary>
    public int currentDay = -1;

    public List<TaskPictogram> pictograms = new List<TaskPictogram>();

    public bool[] days = new bool[7];

    /// <summary>
    /// -1 after ResetTask and whenever the JSON lacks the field.
    /// </summary>
    public int registerID = -1;

    public Task()
    {
    }

    public Task(JSONObject jo)
    {
        name = jo.GetField("name").str;
        // Only a time is parsed, so the DateTime gets today's date; a string not matching HH:mm:ss
        // makes ParseExact throw FormatException.
        startTime = DateTime.ParseExact(jo.GetField("startTime").str, "HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture);
        endTime = DateTime.ParseExact(jo.GetField("endTime").str, "HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture);
        isTimeRelated = jo.GetField("isTimeRelated").b;
        currentDay = (Int32)jo.GetField("currentDay").f;

        if (jo.HasField("registerID"))
        {
            registerID = (Int32)jo.GetField("registerID").f;
        }

        if (jo.GetField("pictograms").list != null)
        {
            foreach (JSONObject item in jo.GetField("pictograms").list)
            {
                // Pictograms whose id is missing from Data.pictograms are dropped, so loading
                // after a pictogram is removed yields a shorter task.
                if (Data.pictograms.ContainsKey((Int32)item.GetField("pictogram").f) == true)
                {
                    pictograms.Add(new TaskPictogram(Data.pictograms[(Int32)item.GetField("pictogram").f], item.GetField("isDone").b));
                }
                else
                {
                    "No pictogram".Log();
                }
            }
        }

        if (jo.GetField("days") != null && jo.GetField("days").list != null)
        {
            // Copied by position: fewer than seven entries leave the rest false, and more than
            // seven throw IndexOutOfRangeException.
            for (Int32 i = 0; i < jo.GetField("days").list.Count; i++)
            {
                days[i] = jo.GetField("days")[i].b;
            }
        }
    }

    /// <summary>
    /// The copy starts fresh: pictograms are re-created undone, currentDay stays -1 and days stay
    /// all false, while registerID is copied.
    /// </summary>
    public Task(Task t)
    {
        name = t.name;
        startTime = t.startTime;
        endTime = t.endTime;
        isTimeRelated = t.isTimeRelated;
        registerID = t.registerID;

        foreach (TaskPictogram item in t.pictograms)
        {
            pictograms.Add(new TaskPictogram(item.pictogram, false));
        }
    }

    public JSONObject GetJson()
    {
        JSONObject result = new JSONObject();
        result.AddField("name", name);
        // Written in the same 24-hour HH:mm:ss form the JSON constructor parses.
        result.AddField("startTime", startTime.ToString("HH:mm:ss"));
        result.AddField("endTime", endTime.ToString("HH:mm:ss"));
        result.AddField("isTimeRelated", isTimeRelated);
        result.AddField("currentDay", currentDay);
        result.AddField("registerID", registerID);

        JSONObject pictogramsJson = new JSONObject();

        foreach (TaskPictogram item in pictograms)
        {
            // Steps whose pictogram has left Data.pictograms are not saved.
            if (Data.pictograms.ContainsKey(item.pictogram.GetPictogramID()) == true)
            {
                JSONObject obj = new JSONObject();
                obj.AddField("isDone", item.isDone);
                obj.AddField("pictogram", item.pictogram.GetPictogramID());

                pictogramsJson.Add(obj);
            }
        }

        JSONObject daysJson = new JSONObject();

        foreach (bool item in days)
        {
            daysJson.Add(item);
        }

        result.AddField("days", daysJson);

        result.AddField("pictograms", pictogramsJson);
        return result;
    }

    /// <summary>
    /// A task with no pictograms counts as done.
    /// </summary>
    public bool IsDone()
    {
        foreach (TaskPictogram item in pictograms)
        {
            if (item.isDone == false)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// currentDay is left as it is; LoadFromFile sets it before calling this.
    /// </summary>
    public void ResetTask()
    {
        registerID = -1;

        foreach (TaskPictogram item in pictograms)
        {
            item.isDone = false;
        }
    }

    public bool IsScheduled()
    {
        foreach (bool item in days)
        {
            if (item)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Each selected day is followed by " | ", the last one included: days[1] and days[3] with
    /// shortNames give "Pon | Śr | ", and no selected days give an empty string.
    /// </summary>
    public string GetSchedule(bool shortNames = false)
    {
        string result = string.Empty;

        String[] dayNames = new String[7] { "Niedziela", "Poniedziałek", "Wtorek", "Środa", "Czwartek", "Piątek", "Sobota" };
        String[] shortDayNames = new String[7] { "Ndz", "Pon", "Wt", "Śr", "Czw", "Pt", "Sbt" };

        for (int i = 0; i < days.Length; i++)
        {
            if (days[i])
            {
                if (shortNames)
                {
                    result += shortDayNames[i] + " | ";
                }
                else
                {
                    result += dayNames[i] + " | ";
                }
            }
        }

        return result;
    }
}

/// <summary>
/// Pairs a pictogram with its done flag within one task.
/// </summary>
public class TaskPictogram
{
    public Pictogram pictogram;
    public bool isDone;

    public TaskPictogram(Pictogram p, bool done = false)
    {
        pictogram = p;
        isDone = done;
    }
}
