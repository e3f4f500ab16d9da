/*
 * Builds one row of the daily task list. Initialize spawns a pictogram view for each task
 * pictogram and dims the ones already done. For scheduled tasks it also fills a time indicator
 * with a status text, a shrinking bar and the start-end range. Clicking a pictogram toggles its
 * done flag and its transparency, removes a finished unscheduled task from the task manager's
 * list, saves, and re-applies the current category. A spawned object's position in pictograms is
 * used as the index into myTask.pictograms, so both lists must stay in the same order.
 */
using PELVIREX;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TaskElement : TaskUnit, IClear, IScrollNested
{
    public GameObject timeObject;
    public Image timeCircle;
    public Text timeText;
    float timer = 0;
    public void Initialize(Task t)
    {
        myTask = t;
        
        foreach (TaskPictogram pic in t.pictograms)
        {
            GameObject newPic = Instantiate(PictogramTypes.Instance.imageText, container);
            if (newPic.GetComponent<SimpleAnimation>() != null)
                Destroy(newPic.GetComponent<SimpleAnimation>());
            newPic.GetComponent<ContainerElement>().respectHierarchy = false;
            newPic.GetComponent<ContainerElement>().Init(Data.pictograms[pic.pictogram.id], null, OnClick);
            newPic.AddComponent<FitToParent>();
            // A done pictogram gets a new CanvasGroup at half opacity. Otherwise any CanvasGroup
            // already on the copy is destroyed, so it shows at full opacity.
            if (pic.isDone)
                newPic.AddComponent<CanvasGroup>().alpha = 0.5f;
            else
            {
                CanvasGroup cg = newPic.GetComponent<CanvasGroup>();
                if (cg != null)
                    Destroy(cg);
            }
            pictograms.Add(newPic);
        }

        //timer.
        if (myTask.IsScheduled())
        {
            timeObject.gameObject.SetActive(true);
            if (!myTask.IsDone())
            {
                // The checks run in order: an inverted range, then past the end, then before the
                // start. Only a task inside its window reaches the countdown branch, and the
                // inverted-range case leaves the circle's colour untouched.
                if (myTask.startTime > myTask.endTime)
                    timeText.text = "Zły czas...";
                else if (System.DateTime.Now > myTask.endTime)
                {
                    timeCircle.color = Color.red;
                    timeText.text = "Po czasie!";
                }
                else if (System.DateTime.Now < myTask.startTime)
                {
                    timeCircle.color = Color.gray;
                    timeText.text = "Oczekuje";
                }
                else
                {
                    System.TimeSpan span = myTask.endTime - myTask.startTime;
                    System.TimeSpan timeLeft = myTask.endTime - System.DateTime.Now;
                    // This is the fraction of the window still remaining, used as the bar's
                    // horizontal scale. For example, a 60-minute window with 15 minutes left gives
                    // 0.25 and the text 00:15.
                    float scaling = (float)(timeLeft.TotalMinutes) / (float)(span.TotalMinutes);

                    timeCircle.transform.localScale = new Vector3(scaling, 1, 1);
                    timeText.text = timeLeft.Hours.ToString("00") + ":" + timeLeft.Minutes.ToString("00");
                }
            }
            else
            {
                // A done scheduled task dims the whole row to half opacity and turns the indicator
                // green.
                this.gameObject.AddComponent<CanvasGroup>().alpha = 0.5f;
                timeCircle.color = Color.green;
                timeText.text = "Wykonano";
            }

            // Every scheduled state gets the start-end range on a second line, for example
            // 08:00-09:00.
            timeText.text += "\n" + myTask.startTime.ToString("HH:mm") + "-" + myTask.endTime.ToString("HH:mm");
        }
    }
    void OnClick(object o)
    {
        ContainerElement e = o.Convert<ContainerElement>();
        // This relies on pictograms and myTask.pictograms sharing the same order, which holds
        // because Initialize adds to pictograms in one loop over the task's pictograms.
        int index = pictograms.IndexOf(e.gameObject);
        myTask.pictograms[index].isDone = !myTask.pictograms[index].isDone;
        
        CanvasGroup cg = e.gameObject.GetComponent<CanvasGroup>();
        // A CanvasGroup must exist before its alpha is set below. Done pictograms are dimmed to
        // 0.2 and undone ones are restored to 1.
        if (cg == null)
            e.gameObject.AddComponent<CanvasGroup>();

        if(myTask.pictograms[index].isDone)
            e.gameObject.GetComponent<CanvasGroup>().alpha = 0.2f;
        else
            e.gameObject.GetComponent<CanvasGroup>().alpha = 1f;

        // A task that reports done and has no schedule is removed from the tasks list before
        // SaveToFile runs. A scheduled task stays listed after it is finished.
        if(myTask.IsDone() && !myTask.IsScheduled())
        {
            View_TaskManager.Instance.tasks.Remove(myTask);
        }
        View_TaskManager.Instance.SaveToFile();
        View_TaskManager.Instance.ChangeCategory(View_TaskManager.Instance.currentCategory);

    }

    public void Clear()
    {
        pictograms.CompleteClear(true);
        Destroy(this.gameObject);
    }

    public void SetNestedContainer(ScrollRect t)
    {
        // Hands the outer ScrollRect to the ScrollRectNested on the parent of the pictogram
        // container.
        container.parent.GetComponent<ScrollRectNested>().parentScrollRect = t;
    }
}
