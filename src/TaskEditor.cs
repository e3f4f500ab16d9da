/*
 * Edits one task template. Enable(t) loads the name, start and end times and the day flags into
 * the UI. The time pickers change local hour and minute fields. Day buttons toggle the task's days
 * directly. Save writes the name and the times back, persists through the task manager and closes
 * the editor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

public class TaskEditor : SubView {
	public InputField nameField;
    public Button timeButton;
	public Button[] days;

    public GameObject timePanel;
    TemplateElement editetTemplate;

    public Text description;

    public Text startText;
    public Text endText;

    int startM;
    int startH;
    int endM;
    int endH;

    public void Enable(TemplateElement t)
    {
        Enable();
        nameField.text = t.myTask.name;

        startText.text = t.myTask.startTime.Hour.ToString("00")+" : "+t.myTask.startTime.Minute.ToString("00");
        startH = t.myTask.startTime.Hour;
        startM = t.myTask.startTime.Minute;

        endText.text = t.myTask.endTime.Hour.ToString("00") + " : " + t.myTask.endTime.Minute.ToString("00");
        endH = t.myTask.endTime.Hour;
        endM = t.myTask.endTime.Minute;

        editetTemplate = t;
        MakeDescription();
        CheckDaysButtons();

        // The left menu's return action now closes this editor; Disable resets it to null.
        View_LeftMenu.Instance.SetReturnMethod(Disable);
    }

    /// <summary>
    /// Built from the stored task rather than the picker values, so edited times appear here only
    /// after Save.
    /// </summary>
    public void MakeDescription()
    {
        if (editetTemplate.myTask.IsScheduled())
        {
            description.text = "<i>Zaplanowane na: </i>" + editetTemplate.myTask.GetSchedule();
            description.text += "\n<i>Godzina:</i> " + editetTemplate.myTask.startTime.ToString("HH:mm")+"-"+editetTemplate.myTask.endTime.ToString("HH:mm");
        }
        else
        {
            description.text = "<i>Zadanie nie jest zaplanowane</i>";
        }
        description.text += "\n<i>Zaakceptuj, aby wprowadzić zmiany.</i>";
    }
    public override void Disable()
    {
        base.Disable();
        View_LeftMenu.Instance.SetReturnMethod(null);
    }

    public void Schedule()
    {

    }
    
    public void EditStartDate()
    {
        List<TimePickerUnit> list = new List<TimePickerUnit>();

        list.Add(new TimePickerUnit(startH, 0, 23));
        list.Add(new TimePickerUnit(startM, 0, 59));

        TimePicker.Create(list, (values) =>
        {
            // Only the label and the local fields change; the task keeps its old start until Save.
            startText.text = values[0].ToString("00")+" : "+values[1].ToString("00");

            startH = values[0];
                startM = values[1];

        },"Podaj godzinę");
    }
    public void EditEndDate()
    {
        List<TimePickerUnit> list = new List<TimePickerUnit>();

        list.Add(new TimePickerUnit(endH, 0, 23));
        list.Add(new TimePickerUnit(endM, 0, 59));
        
        TimePicker.Create(list, (values) =>
        {
            endText.text = values[0].ToString("00") + " : " + values[1].ToString("00");

            endH = values[0];
            endM = values[1];

        }, "Podaj godzinę");
    }
    public void SetDay(int i)
    {
        // Flips day i on the task itself, so the change persists even if Save is never pressed.
        editetTemplate.myTask.days[i] = !editetTemplate.myTask.days[i];
        CheckDaysButtons();
        MakeDescription();
    }

	void CheckDaysButtons(){

        // Uses the same index for buttons and task days, so the task needs at least as many day
        // flags as there are buttons.
        for(int i=0;i<days.Length;i++)
        {
            if (editetTemplate.myTask.days[i])
                days[i].image.color = ColorsController.Instance.outstanding;
            else
                days[i].image.color = ColorsController.Instance.selectedButton;
        }
	}

	public void Save()
    {
        editetTemplate.myTask.name = nameField.text;

        // Times are rebuilt as HH:mm:ss text; for example, 9 and 5 give "09:05:00".
        string startDate = startH.ToString("00") + ":" + startM.ToString("00") + ":00";
        string endDate = endH.ToString("00") + ":" + endM.ToString("00") + ":00";

        DateTime startTime;
        try
        {
            // A time-only pattern gives today's date, so start and end compare by time of day. A
            // failed parse falls back to midnight.
            startTime = DateTime.ParseExact(startDate, "HH:mm:ss", CultureInfo.CurrentCulture);
        }
        catch
        {
            startTime = DateTime.ParseExact("00:00:00", "HH:mm:ss", CultureInfo.CurrentCulture);
        }

        DateTime endTime;
        try
        {
            endTime = DateTime.ParseExact(endDate, "HH:mm:ss", CultureInfo.CurrentCulture);
        }
        catch
        {
            endTime = DateTime.ParseExact("00:00:00", "HH:mm:ss", CultureInfo.CurrentCulture);
        }

        // When start is later than end, an error is shown and both are reset to midnight; equal
        // times pass. For example, 18:00 to 08:00 is rejected.
        if (startTime > endTime)
        {
            PELVIREX.UI.Dialogs.Information.Create("Błąd.", "Nieprawidłowy czas.", null, PELVIREX.UI.Dialogs.Information.InfoType.Info);
            editetTemplate.myTask.startTime = DateTime.ParseExact("00:00:00", "HH:mm:ss", CultureInfo.CurrentCulture);
            editetTemplate.myTask.endTime = DateTime.ParseExact("00:00:00", "HH:mm:ss", CultureInfo.CurrentCulture);

        }
        else
        {
            editetTemplate.myTask.startTime = startTime;
            editetTemplate.myTask.endTime = endTime;
        }

        // After the template is updated, the task list is saved and the current category redrawn
        // before the editor closes.
        editetTemplate.Actualize();

        View_TaskManager.Instance.SaveToFile();
        View_TaskManager.Instance.ChangeCategory(View_TaskManager.Instance.currentCategory);

        Disable();

    }
}
