/*
 * Drives the delete button. Click removes the last pictogram, while holding the button longer than
 * deleteTime seconds clears the whole bar once. Down and Up restart the countdown, and Start sets
 * it from deleteTime.
 */
using UnityEngine;

public class SentenceDeleteButton : MonoBehaviour
{
    float timer;
    public float deleteTime = 0.5f;
    bool doIt;

    void Start()
    {
        timer = deleteTime;
    }

    void Update()
    {
        if(doIt)
        {
            timer -= Time.deltaTime;
            if (timer < 0)
            {
                View_Main.Instance.sentenceBar.Clear();
                doIt = false;
            }
        }
    }

    public void Click()
    {
        View_Main.Instance.sentenceBar.ClearLast();
    }

    public void Up()
    {
        doIt = false;
        timer = deleteTime;
    }

    public void Down()
    {
        doIt = true;
        timer = deleteTime;
    }
}
