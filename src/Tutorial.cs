/*
 * Shows a list of tutorial videos and plays the chosen one full screen. Enabling the view builds
 * one vertical list element per TutorialUnit, tags each with its index, and opens them through
 * ListController. Choosing an entry passes that index back to Callback, which plays that unit's
 * file. The slider, timer and play controls act on the embedded VideoPlayer: a self-restarting
 * coroutine refreshes the bar and time once a second, and dragging the slider far enough seeks the
 * video.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using PELVIREX;
using System;
using UnityEngine.Video;
using System.Collections;
using UnityEngine.SceneManagement;
using System.Text;
using PELVIREX.UI;

[Serializable]
public class TutorialUnit
{
    public string name;
    public string file;
}

public class Tutorial : View
{
    public VideoPlayer player;
    public Slider progressBar;
    public Text title;
    public Text timer;

    public List<TutorialUnit> tutorials = new List<TutorialUnit>();
    float progressValue;
    int actualClipID;
    GameObject helpList;
    static Tutorial instance;
    /// <summary>
    /// Found lazily among all loaded objects, inactive ones included; indexing [0] throws when none
    /// exists.
    /// </summary>
    public static Tutorial Instance
    {
        get
        {
            if (instance == null)
                instance = Resources.FindObjectsOfTypeAll(typeof(Tutorial))[0] as Tutorial;

            return instance;
        }
    }

    IEnumerator ActualizeProgressBar()
    {
        // Restarting itself by name after each one-second wait gives a refresh loop that
        // StopCoroutine with the same name ends.
        yield return new WaitForSeconds(1);
        progressValue = (float)(player.time / player.clip.length);
        progressBar.value = progressValue;
        ActualizeTimer();
        StartCoroutine("ActualizeProgressBar");
    }

    public override void Enable()
    {
        base.Enable();
        OnClick();
    }

    void PlayClip()
    {
    }

    public override void Disable()
    {
        base.Disable();

        if (helpList.GetComponent<ListController>() != null)
        {
            helpList.GetComponent<ListController>().Clear();
            helpList = null;
        }

    }

    /// <summary>
    /// Wraps past the last unit back to 0, so with 3 tutorials index 2 goes to 0.
    /// </summary>
    public void Right()
    {
        if (actualClipID < tutorials.Count - 1)
            actualClipID++;
        else
            actualClipID = 0;

        PlayClip();
    }

    /// <summary>
    /// Wraps before the first unit to the last, so with 3 tutorials index 0 goes to 2.
    /// </summary>
    public void Left()
    {
        if (actualClipID > 0)
            actualClipID--;
        else
            actualClipID = tutorials.Count - 1;

        PlayClip();
    }

    public void EditSliderValue()
    {
        // Only a move of more than a tenth of the bar from the last refreshed value seeks. With
        // 0.30 stored, dragging to 0.45 seeks to 45% of the clip, while 0.35 leaves playback
        // alone.
        if (Mathf.Abs(progressValue - progressBar.value) > 0.1f)
        {
            player.time = player.clip.length * progressBar.value;
            ActualizeTimer();
        }
    }

    void ActualizeTimer()
    {
        // Whole minutes and leftover seconds, so 125.7 s shows as 02:05.
        int minutes = (int)player.time / 60;
        int seconds = (int)player.time % 60;

        timer.text = minutes.ToString("00") + ":" + seconds.ToString("00");
    }

    public void PlayPause()
    {
        if(player.isPlaying == true)
            player.Pause();
        else
            player.Play();
    }

    public void OnClick()
    {
        StopCoroutine("ActualizeProgressBar");
        player.Stop();
        List<object> objs = new List<object>();
        
        GameObject created = null;

        int counter = 0;
        foreach (TutorialUnit tu in tutorials)
        {
            created = Instantiate(UniversalElements.Instance.listVerticalPrefab);
            // The counter is stored as the element's data, and Callback reads it back as the
            // tutorial index.
            created.GetComponent<ListVerticalTextElement>().Initialize(tu.name, null, new ObjectMethod(Callback), counter);
            objs.Add(created);
            counter++;
        }

        // The list's close action calls the base Disable, bypassing this class's override, and
        // then returns to the menu.
        helpList = ListController.Create("Wybierz poradnik", objs, null, false, false, delegate
        {
			base.Disable();
			View_Menu.Instance.Enable();
		}, false, 6);
    }

    void Callback(object o)
    {
        actualClipID = (int)o.Convert<ListVerticalTextElement>().data;

        Handheld.PlayFullScreenMovie(tutorials[actualClipID].file, Color.black, FullScreenMovieControlMode.Full);
    }
}
