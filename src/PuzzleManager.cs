/*
 * Runs a jigsaw game. It cuts a texture into rows × columns sprite pieces, scatters them over one
 * container, and lays out a matching grid of drop places. The static fields (piece and place
 * lists, selection, `_this`, `sCol`/`sRow`, `miniSize`) are the shared state that PuzzlePiece and
 * PuzzlePlace read and write during a drag. StartGame clears the previous game and texture, stores
 * the callback, then generates the pieces. Update counts time, and the game ends when CheckResult
 * finds every piece on its matching place or when the time limit passes. EndGame passes the whole
 * elapsed seconds to the callback, removes the pieces and shows the full image as the background.
 */
using PELVIREX;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PuzzleManager : MonoBehaviour 
{
	[Header("General")]
	public int columns;
	public int rows;
	public Sprite markedImage;
	public Sprite unmarkedImage;
    public static int sCol, sRow;
    [Header("Images")]
	public Texture2D myTexture;
    [Header("Prefabs")]
	public GameObject puzzle;
	public GameObject place;
    [Header("Other")]
    public GridLayoutGroup group;
	public Transform puzzlesContainer;
	public Transform placeContainer;
	public Text timeUI;
	public static int miniSize = 100;
	public GameObject messageBox;
	public static List<GameObject> puzzles = new List<GameObject>();
	public static List<GameObject> places = new List<GameObject>();
	public static bool selected = false;
	public static GameObject selectodOne;
	public static PuzzlePiece selectedPiece;
	private float myTimer;
	public static PuzzleManager _this;
	public int maxGameTimeSeconds = 360;
	private MyDelegate g_callback;
	private int pictogramID;
	private bool ending;

	[Header("Puzzle")]
	public int size = 100;

	/// <summary>
	/// A row or column count of zero or less keeps the current value.
	/// </summary>
	public void StartGame(Texture2D tex, MyDelegate callback, int rows = -1, int columns = -1, int pictogramID = -1)
	{
		if(rows > 0)
		{
			this.rows = rows;
		}

		if(columns > 0)
		{
			this.columns = columns;
		}

        ClearGame();
        // Runs before the new texture is assigned, so it destroys the previous game's texture and
        // background sprite.
        ClearTexture();
        myTexture = tex;
        g_callback = callback;
        this.pictogramID = pictogramID;
        Generate();
    }

	private void Generate()
	{
		_this = this;
        enabled = true;
        ending = false;

        // Cells split the parent rectangle evenly; for example an 800×600 parent with 4 columns
        // and 3 rows gives 200×200 cells.
        group.cellSize = new Vector2(placeContainer.parent.GetComponent<RectTransform>().rect.width / columns, placeContainer.parent.GetComponent<RectTransform>().rect.height / rows);
        group.constraintCount = rows;
        miniSize = size;
        sCol = columns;
        sRow = rows;
        // Slice size in texture pixels; a 512-pixel-wide texture with 4 columns gives
        // 128-pixel-wide slices.
        float partWidth = (float)myTexture.width / columns;
        float partHeight = (float)myTexture.height / rows;
        int k = 0;
        for (int i = 0; i < rows; i++)
		{
			for(int j = 0; j < columns; j++)
			{
				GameObject p = Instantiate(place);
				p.transform.SetParent(placeContainer);
				p.GetComponent<PuzzlePlace>().myColumn = j;
				p.GetComponent<PuzzlePlace>().myRow = i;
				p.transform.localScale = Vector3.one;
				places.Add(p);

				GameObject g = Instantiate(puzzle);
				g.transform.SetParent(puzzlesContainer);
				// Random start point inside the container, kept 100 units away from each edge.
				g.transform.localPosition = new Vector3(UnityEngine.Random.Range(-puzzlesContainer.GetComponent<RectTransform>().rect.width / 2 + 100, puzzlesContainer.GetComponent<RectTransform>().rect.width / 2 - 100), UnityEngine.Random.Range(-puzzlesContainer.GetComponent<RectTransform>().rect.height / 2 + 100, puzzlesContainer.GetComponent<RectTransform>().rect.height / 2 - 100), 0);
                g.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 0.5f);
                g.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 0.5f);
                g.GetComponent<RectTransform>().sizeDelta = new Vector2(miniSize, miniSize);
                // The integer overload of Random.Range excludes its maximum, so the tilt is
                // between -10 and 9 degrees.
                g.GetComponent<RectTransform>().localEulerAngles = new Vector3(0f, 0f, UnityEngine.Random.Range(-10, 10));
                PuzzlePiece piece = g.GetComponent<PuzzlePiece>();
				piece.container = puzzlesContainer;
				piece.ID = k;
                piece.myColumn = j;
                // Texture rects count rows from the bottom edge, so the row index is flipped; with
                // 3 rows, slice i = 0 gets myRow 2.
                piece.myRow = rows - i - 1;
                puzzles.Add(g);

				piece._image.sprite = Sprite.Create(myTexture, new Rect(j * partWidth, i * partHeight, partWidth - 1, partHeight - 1), new Vector2(0.0f, 0.0f));
				k++;
            }
		}
    }

    public void ClearGame()
    {
        myTimer = 0;

        if (places.Count > 0)
        {
            places.ForEach(DeleteGameObject);
            places.Clear();
        }

        if (puzzles.Count > 0)
        {
            // Destroys the sprites made by Sprite.Create before their objects; `if (g)` skips
            // objects Unity has already destroyed.
            puzzles.ForEach(g => { if (g) Destroy(g.GetComponent<PuzzlePiece>()._image.sprite); });
            puzzles.ForEach(DeleteGameObject);
            puzzles.Clear();
        }
    }

    public void ClearTexture()
    {
        if (myTexture != null)
        {
            Destroy(myTexture);
        }

        // Removes the full-image sprite that EndGame created from the texture.
        if (placeContainer.parent.GetComponent<Image>().sprite != null)
        {
            Destroy(placeContainer.parent.GetComponent<Image>().sprite);
            placeContainer.parent.GetComponent<Image>().sprite = null;
        }
    }

    private void DeleteGameObject(GameObject g)
    {
    	Destroy(g);
    }

	void Update()
	{
		myTimer += Time.deltaTime;

		// The limit starts EndGame once, unless a solved game is already ending.
		if(myTimer > maxGameTimeSeconds && !ending)
		{
			Extensions.Log("TimeLess");
			ending = true;
			StartCoroutine(EndGame(false));
		}

		timeUI.text = GetTimeFromFloat(myTimer);
	}

	string GetTimeFromFloat(float timer)
	{
		// 125.7 seconds is truncated to 125 and shown as "02:05".
		int minutes = (int)timer / 60;
		int seconds = (int)timer % 60;
		return minutes.ToString("00") + ":" + seconds.ToString("00");
	}

	public void CheckResult()
	{
		// Counts only pieces that sit on a place with the same column and row.
		int counter = 0;
		foreach(var piece in puzzles)
		{
			PuzzlePiece p = piece.GetComponent<PuzzlePiece>();
			if(p.myPlace != null)
			{
				if(p.myColumn == p.myPlace.myColumn && p.myRow == p.myPlace.myRow)
				{
					counter++;
				}
			}
		}

		// `ending` stops a second EndGame from starting if the time limit already started one.
		if(counter == sCol * sRow && !ending)
		{
			ending = true;
			StartCoroutine(EndGame(true));
		}
	}

	public void ClearPlacesBackground()
	{
		foreach(var t in places)
		{
			t.GetComponent<PuzzlePlace>().ClearBackground();
		}
	}

	/// <summary>
	/// Pass -1 to change every piece, because IDs start at 0.
	/// </summary>
	public void SetRaycastOn(int exception, bool value)
	{
		foreach(var t in puzzles)
		{
			if(t.GetComponent<PuzzlePiece>().ID != exception)
			{
				t.GetComponent<PuzzlePiece>().background.raycastTarget = value;
			}
		}
	}

	public IEnumerator EndGame(bool result)
	{
        // On a win with a known pictogram, reads its name aloud and waits two seconds before
        // reporting.
        if (result && Data.pictograms.ContainsKey(pictogramID))
        {
            SpeakerController.Read(Data.pictograms[pictogramID].GetName());
            yield return new WaitForSeconds(2f);
        }
            yield return new WaitForEndOfFrame();

        // Reports truncated whole seconds; this happens before ClearGame sets the timer back to
        // zero.
        g_callback((int)myTimer);

        ClearGame();
        // Shows the whole picture in the place grid's background; ClearTexture destroys it later.
        placeContainer.parent.GetComponent<Image>().sprite = Sprite.Create(myTexture, new Rect(0, 0, myTexture.width, myTexture.height), new Vector2(0.0f, 0.0f));
        // Disabling the component stops Update, which also stops the timer and the time-limit
        // check.
        enabled = false;
    }

    public delegate void MyDelegate(int result);
}
