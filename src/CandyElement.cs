/*
 * Displays one board cell of a candy-matching grid and runs its removal sequence. Vanish can show
 * a "+points" label, waits half a second, and then Update shrinks the pictogram each frame until
 * it is nearly gone. The cell then resets itself and, one frame later, reports its grid position
 * to the CandyGame singleton. Initialize and SwitchImage fill the cell with a sprite built from a
 * game texture or from another cell, and Reset empties it again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PELVIREX;


public class CandyElement : MonoBehaviour, IClear
{
    public bool duringClear = false;
    public Image pictogram;
    public Text txt;
    public Text pointsFor;

    int myID;
    public Vector2 myVector;
    public Image sup1; // select picture
    bool animate;

    public bool isEmpty = true;
    int imageID = -1;

    void Update()
    {
        if (animate)
        {
            // Moving 5·deltaTime of the remaining way each frame gives an easing shrink; at 60 fps
            // that is about 8% of the remaining scale per frame.
            pictogram.transform.localScale = Vector3.Lerp(pictogram.transform.localScale, Vector3.zero , Time.deltaTime*5);

            // Distance is measured over all three axes, so with a uniform scale s it is about
            // 1.73·s, and the shrink stops near s = 0.17 rather than at zero.
            if (Vector3.Distance(pictogram.transform.localScale , Vector3.zero) < 0.3f)
            {
                animate = false;
                StartCoroutine(ClearWithDelay());

            }
        }
    }

    IEnumerator ClearWithDelay() {
        Reset();
        // The position is reported at the end of the frame, after Reset has already marked this
        // cell empty.
        yield return new WaitForEndOfFrame();
        CandyGame.Instance.ActualizeDeleteList(myVector);
    }

    public void SwitchImage(CandyElement ce) 
	{
        imageID = ce.imageID;
        myID = ce.myID;

        pictogram.sprite = Sprite.Create(ce.pictogram.sprite.texture, ce.pictogram.sprite.rect, Vector2.one * 0.5f);

    }

    /// <summary>
    /// Sets element with appropriate picture and value
    /// </summary>
    /// <param name="pID">ID of sprite. Depend on settings.</param>
    public void Initialize(int pID, bool addittonal = false)
    {
        pointsFor.gameObject.SetActive(false);
        Sign(Color.white);

        // Restores the full size, since a finished shrink leaves the scale near zero.
        pictogram.transform.localScale = Vector3.one;
        animate = false;
        isEmpty = false;
        myID = pID;
        pictogram.sprite = Sprite.Create(CandyGame.Instance.textures[pID], new Rect(0, 0, CandyGame.Instance.textures[pID].width, CandyGame.Instance.textures[pID].height), Vector2.one * 0.5f);

    }

    public void PlayAnimation()
    {
        if (pictogram.GetComponent<SimpleAnimation>() != null)
        {
            pictogram.GetComponent<SimpleAnimation>().Initialize(SimpleAnimation.AnimationType.TopToBottom, GetComponent<RectTransform>().rect.height);
        }
    }



    public void Sign(Color c, bool print = false)
    {
        gameObject.GetComponent<Image>().color = c;
    }

    public int GetID()
    {
        return myID;
    }

    public void Vanish(int points = 0)
    {
        duringClear = true;
        if (points > 0) {
            pointsFor.text = "+" + points;
            pointsFor.gameObject.SetActive(true);
        }
        StartCoroutine(VanishCo());
    }

    IEnumerator VanishCo() {
        yield return new WaitForSeconds(0.5f);
        animate = true;
    }

    public void Reset()
    {
        txt.text = "none";
        if (pictogram.sprite != null)
        {
            // The cell builds its own Sprite object with Sprite.Create, so the old one is
            // destroyed instead of being kept.
            Destroy(pictogram.sprite);
        }
        myID = -1;
        isEmpty = true;
        duringClear = false;
    }

    public void Clear()
    {
        Reset();
        Destroy(gameObject);
    }

    public void OnClick() 
	{
        CandyGame.Instance.Click(myVector);
    }

}
