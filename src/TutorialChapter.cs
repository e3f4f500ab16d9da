/*
 * A clickable tutorial chapter entry that shows a step's title, indented with a dash for submenu
 * items, passes clicks to the tutorial popup and destroys itself when cleared.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialChapter : MonoBehaviour , PELVIREX.IClear
{
    public int id;
    public bool submenu;
    public Text title;
    public TutorialStep ts;

    public void Initialize(TutorialStep ts ,bool submenu = false)
    {
        string space = string.Empty;
        if(submenu)
        {
            space = " - ";
        }
        this.ts = ts;
        // Format always adds a space, so "Intro" shows as " Intro", or " -  Intro" in a submenu.
        title.text =  string.Format("{0} {1}", space, ts.title);
        this.submenu = submenu;
    }
    public void Mark(Color c)
    {
        // Needs an Image on this GameObject.
        GetComponent<Image>().color = c;
    }

    public void OnClick()
    {
        Tutorial_PopUp.Instance.EnableChapter(this);
    }

    public void Clear()
    {
        Destroy(gameObject);
    }
}
