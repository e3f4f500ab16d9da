/*
 * Runs a colouring game over random pictograms from the configured categories. Open picks up to 5
 * × difficulty pictograms that have an image file, and GenerateNext loads them one at a time.
 * GeneratingCallback splits each picture's coloured pixels into colour groups (ColorPairMaxMin)
 * and builds one white mask overlay per group. Showing previews the overlays in their true
 * colours, then whitens them, and PrepareColorsToUse hides the true colours among the buttons.
 * Click paints the group under the pointer and updates validation; NextLevel banks the level's
 * point and loads the next picture until none remain. palette, pixelsCounter, idsOnImage, images,
 * texs, validation and colorsToUseIds are shared per-level state, reset by ClearLevel.
 */
using PELVIREX;
using PELVIREX.UI.Dialogs;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ColoringGame : MonoBehaviourPELVIREX, IEntertiment
{
    #region parameters
    // ui
    public GameObject preparePanel;
    public Text prepareCounterTxt;
    public Text pictogramNrTxt;
    /// <summary>
    /// Counts pictograms loaded in this game for the "n/maxPoints" label; only Clear resets it.
    /// </summary>
    private int pictogramCounter;

    // canvas
    public Canvas myCanvas;
    /// <summary>
    /// Selection frame that SelectColor reparents onto the chosen button; hidden while the picture
    /// is previewed.
    /// </summary>
    public Transform selectT;

    // images
    public UnityEngine.UI.Image image;
    /// <summary>
    /// tex is the decoded picture; edges gets the same pixels with coloured ones made transparent.
    /// </summary>
    public Texture2D tex;
    public Texture2D edges;

    public List<GameObject> colorsUsableParents = new List<GameObject>();
    /// <summary>
    /// colorsUsable[k] holds the buttons of difficulty group k, in step with
    /// colorsUsableParents[k].
    /// </summary>
    public List<ColoringGameImages> colorsUsable = new List<ColoringGameImages>();
    public List<Image> colorsToUse = new List<Image>();
    /// <summary>
    /// For each button in colorsToUse, the palette index it stands for, or -1 for a decoy.
    /// </summary>
    private List<int> colorsToUseIds = new List<int>();
    /// <summary>
    /// Keys into Data.pictograms whose Children supply the candidate pictograms.
    /// </summary>
    public List<int> categories = new List<int>();

    #region levels info
    /// <summary>
    /// One flag per colour region: whether the colour last painted there is the region's own.
    /// </summary>
    public bool[] validation;
    /// <summary>
    /// Row-major per-pixel region index (y * width + x), or -1 for outline, near-white and
    /// transparent pixels.
    /// </summary>
    private int[] idsOnImage;
    /// <summary>
    /// Screen rect of the displayed picture, measured a frame after the sprite changes and used by
    /// Click to map the pointer to a pixel.
    /// </summary>
    private Rect imageRect;
    #endregion
    // parameters
    public List<ColorPairMaxMin> palette = new List<ColorPairMaxMin>();
    /// <summary>
    /// Pixel count per palette index at classification time; it is not trimmed with palette, so it
    /// keeps the original indices until ClearLevel.
    /// </summary>
    public List<int> pixelsCounter = new List<int>();
    /// <summary>
    /// ColorPairMaxMin keeps a group's hue span under hueSpaceForPiece and its lightness span under
    /// graySpaceForPiece; hueDiffForOthers and lightDiffForOthers widen those ranges when screening
    /// decoys.
    /// </summary>
    public float hueSpaceForPiece = 1;
    public int graySpaceForPiece = 30;
    public float hueDiffForOthers = 2;
    public float lightDiffForOthers = 50;
    /// <summary>
    /// Also the alpha cutoff: pixels with alpha below it count as invisible.
    /// </summary>
    public int blackEdge = 20;
    public int grayEdge = 20;
    /// <summary>
    /// Overwritten for every picture with 1/50 of its pixel count.
    /// </summary>
    public int minPixels = 100;

    // generator
    public List<Texture2D> texs = new List<Texture2D>();
    /// <summary>
    /// Overlay images; images[k] and texs[k] belong to region k.
    /// </summary>
    public List<Image> images = new List<Image>();
    /// <summary>
    /// Decoy colours offered on buttons that no region uses.
    /// </summary>
    public List<Color32> otherColors = new List<Color32>();

    // game settings
    private int difficulty;
    private List<int> pictogramsList = new List<int>();
    /// <summary>
    /// Index into colorsToUse of the selected button.
    /// </summary>
    private int choosenColor;

    // points
    public int points;
    /// <summary>
    /// 1 when every region is correctly coloured, else 0; added to points by NextLevel.
    /// </summary>
    public int levelPoints;
    public int maxPoints;

    // singelton
    public static ColoringGame self;

    // callback
    private ParamsMethod EndCallback;
    #endregion

    #region openning and closing methods
    public override void OnAppStart()
    {
        // Static access point; set when the app starts.
        self = this;
    }

    public void StartGame(int value, ParamsMethod EndCallback)
    {
        // Stored before opening because Close invokes it with the final score.
        this.EndCallback = EndCallback;
        Open(value);
    }

    public void Open(int difficulty)
    {
        this.difficulty = difficulty;
        gameObject.SetActive(true);
        // Candidate pictogram ids from every configured category present in Data.pictograms.
        List<int> ids = new List<int>();
        for(int i = 0; i < categories.Count; i++)
        {
            if(Data.pictograms.ContainsKey(categories[i]))
            ids.AddRange(Data.pictograms[categories[i]].Children);
        }

        // One point per picture, e.g. difficulty 2 allows up to 10 pictures and enables the first
        // two button groups.
        maxPoints = 5 * difficulty;
        colorsToUse.Clear();
        // przygotować obrazy na kolory do wyboru w zaleźności od stopnia trudności - ilość kolorów i level
        int group = 0;
        // The first difficulty groups are shown and their buttons joined into colorsToUse; group
        // carries on into the next loop so every remaining group is hidden.
        for (; group < difficulty; group++)
        {
            colorsUsableParents[group].SetActive(true);
            colorsToUse.AddRange(colorsUsable[group].images);
        }
        for (; group < colorsUsableParents.Count; group++)
        {
            colorsUsableParents[group].SetActive(false);
        }

        // przygotować obrazy - losowanie, zliczanie, rozdzielanie
        for (int i = 0; i < maxPoints; i++)
        {
            // Stops early when candidates run out, so fewer than maxPoints pictures may be queued.
            if(ids.Count == 0)
            {
                break;
            }
            // Draws without replacement; a pictogram without an existing 400-size image file is
            // dropped and i-- retries the same slot.
            int index = UnityEngine.Random.Range(0, ids.Count);
            Pictogram piktogram = Data.pictograms[ids[index]];
            ids.RemoveAt(index);
            if(piktogram.image != null && System.IO.File.Exists(ImageUtility.GetImagePath(piktogram.image, ImageUtility.ImageSize._400)))
            {
                pictogramsList.Add(piktogram.id);
            }
            else
            {
                i--;
            }
        }

        // wywołać generatora
        GenerateNext();
    }

    public void NextLevel()
    {
        // levelPoints is 0 or 1, so the final score counts fully solved pictures.
        points += levelPoints;
        ClearLevel();
        // GenerateNext returns false once the queue is empty, which ends the game.
        if (!GenerateNext())
        {
            GameOver();
        }
    }

    public void Refresh()
    {
        // Restarting goes through Close, which resets state and reports the score.
        Close();
    }

    #endregion

    #region Closing
    private void GameOver()
    {
        // Both callbacks end in Close, since Refresh only calls Close.
        PopUpYesNo.Create(
            "Brawo! Uzyskałeś/aś " + points + ". Chcesz spróbować ponownie?",
            Close,
            Refresh);
    }

    public void CloseQuestion()
    {
        // Only one callback is given; the other is null.
        PopUpYesNo.Create("Chcesz opuścić grę?", null, Close);
    }
    #endregion
    #region generating
    /// <summary>
    /// Make generating of game
    /// </summary>
    /// <returns>is able to generate</returns>
    private bool GenerateNext()
    {
        // Takes the queue head (FIFO). A true result means a load was started, not that it
        // succeeded; the level is built later in GeneratingCallback.
        if (pictogramsList.Count == 0)
        {
            return false;
        }
        int id = pictogramsList[0];
        pictogramsList.RemoveAt(0);
        ImageUtility.GetTextureSeparated(Data.pictograms[id], GeneratingCallback, ImageUtility.ImageSize._400);
        return true;
    }

    private System.Collections.IEnumerator SetImagesParameters()
    {
        // Waits one frame so the UI layout reflects the new sprite before its screen rect is
        // measured.
        yield return null;
        imageRect = UICalc.ImagePositionOnScreen(image);
    }

    public void SelectColor(int id)
    {
        // The frame is reparented and centred on the button; id indexes colorsToUse.
        selectT.SetParent(colorsToUse[id].transform);
        selectT.localPosition = Vector2.zero;
        choosenColor = id;
    }

    private void GeneratingCallback(byte[] bytes, object o)
    {

        // On null bytes nothing is built, leaving the previous level's cleared state.
        if (bytes != null)
        {
            // Each level starts with the first button selected.
            SelectColor(0);
            pictogramCounter++;
            pictogramNrTxt.text = pictogramCounter.ToString() + "/" + maxPoints.ToString();

            // Created at 1×1; LoadImage resizes it to the decoded image.
            tex = new Texture2D(1, 1, TextureFormat.RGBA32, false);

            ImageConversion.LoadImage(tex, bytes);
            image.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));

            StartCoroutine(SetImagesParameters());

            edges = new Texture2D(tex.width, tex.height);
            // Working copy of the pixels: colored pixels get alpha 0 here, and the result goes
            // into edges.
            Color32[] tab = tex.GetPixels32();

            // wyznaczyć paletę i lokalizację w palecie oraz zaplanować strukturę próbki
            idsOnImage = new int[tab.Length];

            // szukanie koloru, tworzenie palety

            for (int i = 0; i < tab.Length; i++)
            {
                // Each visible coloured pixel joins the first palette group that accepts it, or
                // founds a new one; its region index is stored and it is cleared in tab.
                if (!BlackWhiteOrInvisible(tab[i]))
                {
                    int id = PositioningInColors(tab[i]);
                    idsOnImage[i] = id;
                    tab[i].a = 0;
                }
                else
                {
                    idsOnImage[i] = -1;
                }
            }

            // For example, a 400×400 picture gives 160000 / 50 = 3200 pixels as the smallest kept
            // region.
            minPixels = tex.width * tex.height / 50;
            int bias = 0;
            int[] offsetOfTab = new int[palette.Count];
            List<int> pixelsSmallestPlanes = new List<int>();
            // With more groups than buttons, the surplus smallest groups are dropped so every
            // remaining group can get its own button.
            if(palette.Count > colorsToUse.Count)
            {
                int diff = palette.Count - colorsToUse.Count;
                List<int> tempPlanes = FindSmallestPlanes();
                for(int i = 0; i < diff; i++)
                {
                    pixelsSmallestPlanes.Add(tempPlanes[i]);   
                }
            }
            // Builds the old-to-new index map: bias counts groups dropped so far. For example,
            // counts [5000, 100, 4000] with minPixels 3200 give offsets [0, -1, 1].
            for (int i = 0; i < offsetOfTab.Length; i++)
            {
                if (pixelsCounter[i] < minPixels || pixelsSmallestPlanes.Contains(i))
                {
                    bias--;
                    offsetOfTab[i] = -1;
                }
                else
                {
                    offsetOfTab[i] = i + bias;
                }
            }

            for (int i = 0; i < idsOnImage.Length; i++)
            {
                if(idsOnImage[i] >= 0)
                {
                    // Pixels of dropped groups get alpha 1 in tab and region index -1, so Click
                    // treats them like outline.
                    if (offsetOfTab[idsOnImage[i]] < 0)
                    {
                        tab[i].a = 1;
                    }
                    idsOnImage[i] = offsetOfTab[idsOnImage[i]];
                }

            }

            // Removes from the end so earlier indices stay valid; the surviving order matches the
            // compacted offsets.
            for (int i = palette.Count - 1; i >= 0; i--)
            {
                if (pixelsCounter[i] < minPixels || pixelsSmallestPlanes.Contains(i))
                {
                    palette.RemoveAt(i);
                }
            }

            edges.SetPixels32(tab);
            edges.Apply();
            // zaplanowanie próbek obrazków i ich kolorów rozkładanie kolorów na podstawie struktury

            List<Color32[]> tabsToPut = new List<Color32[]>();
            for(int i = 0; i < palette.Count; i++)
            {
                tabsToPut.Add(new Color32[tab.Length]);
            }

            Color32 white = new Color32(255, 255, 255, 255);
            Color32 empty = new Color32(0, 0, 0, 0);

            // One mask per kept region: white where the pixel belongs to it, transparent
            // elsewhere.
            for (int i = 0; i < tabsToPut.Count; i++)
            {
                texs.Add(new Texture2D(tex.width, tex.height));
                for (int j = 0; j < idsOnImage.Length; j++)            
                {
                    tabsToPut[i][j] = (idsOnImage[j] == i) ? white : empty;
                }                    
                
            }

            for (int i = 0; i < tabsToPut.Count; i++)
            {
                texs[i].SetPixels32(tabsToPut[i]);
                texs[i].Apply();

                // The overlay is stretched over the picture's parent with zero offsets and is not
                // a raycast target, so clicks still reach the picture.
                GameObject go = new GameObject();
                Image img = go.AddComponent<Image>();
                images.Add(img);
                img.raycastTarget = false;
                img.preserveAspect = true;

                img.sprite = Sprite.Create(texs[i], new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                // Tinted with the region's average colour for the preview; Showing later turns it
                // white.
                img.color = palette[i].avg;

                go.transform.SetParent(image.transform.parent);
                go.transform.localScale = Vector3.one;

                RectTransform rt = go.GetComponent<RectTransform>();

                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.one;

                rt.offsetMin = Vector2.zero;
                rt.offsetMax = Vector2.zero;
            }

            // All regions start as not correct.
            validation = new bool[images.Count];

            // A picture with no colour regions counts as solved straight away.
            if (palette.Count == 0)
            {
                levelPoints = 1;
            }

            StartCoroutine(Showing());
        }
    }
    #endregion

    private System.Collections.IEnumerator Showing()
    {
        // Preview length falls with difficulty: 1 gives a 3, 2, 1 countdown, 2 gives 2, 1, and 3
        // or more gives a silent one-second wait.
        int showTime = 4 - difficulty;
        selectT.gameObject.SetActive(false);
        preparePanel.SetActive(true);
        if (showTime > 1)
        {
            while (showTime > 0)
            {
                prepareCounterTxt.text = showTime.ToString();
                prepareCounterTxt.gameObject.SetActive(true);
                yield return new WaitForSeconds(1);
                showTime--;
            }
        }
        else
        {
            yield return new WaitForSeconds(1);
        }

        preparePanel.SetActive(false);
        selectT.gameObject.SetActive(true);

        // Whitens the overlays so the player must recall their colours.
        for(int i = 0; i < images.Count; i++)
        {
            images[i].color = Color.white;
        }

        PrepareColorsToUse();
    }
    private void PrepareColorsToUse()
    {
        // Generation trims palette to the button count; the distinct-button search below relies on
        // that.
        if(colorsToUse.Count < palette.Count)
        {
            Debug.LogError("There are too small number of colors to use!");
        }
        if(palette.Count > 0)
        {
            // Each region gets a different random button, found by stepping forward with
            // wraparound from a random start; colorsToUseIds records the mapping.
            colorsToUseIds.Clear();
            for (int i = 0; i < colorsToUse.Count; i++)
            {
                colorsToUseIds.Add(-1);
            }
            List<int> meaning = new List<int>();
                // kolory meaning
            for (int i = 0; i < palette.Count; i++)
            {                
                int col = UnityEngine.Random.Range(0, colorsToUse.Count);
                while (meaning.Contains(col))
                {
                    col++;
                    if(col >= colorsToUse.Count)
                    {
                        col = 0;
                    }
                }
                meaning.Add(col);
                colorsToUse[col].color = palette[i].avg;


                colorsToUseIds[col] = i;
            }

            // wstawienie innych kolorów o ile są inne w palecie
            if (colorsToUse.Count > palette.Count)
            {
                // Decoys are taken from otherColors that no region's IsSimilar accepts, so they do
                // not resemble a real region colour.
                List<Color32> possibleColors = new List<Color32>();

                for (int i = 0; i < otherColors.Count; i++)
                {
                    bool hueCorrect = true;
                    for (int j = 0; j < palette.Count; j++)
                    {
                        if (palette[j].IsSimilar(otherColors[i], this))
                        {
                            hueCorrect = false;
                            break;
                        }
                    }
                    if (hueCorrect)
                    {
                        possibleColors.Add(otherColors[i]);
                    }
                }

                // Every button without a region gets a random unused decoy.
                for (int i = 0; i < colorsToUse.Count; i++)
                {
                    if (!meaning.Contains(i))
                    {
                        if(possibleColors.Count > 0)
                        {
                            int randomPos = UnityEngine.Random.Range(0, possibleColors.Count);
                            colorsToUse[i].color = possibleColors[randomPos];
                            possibleColors.RemoveAt(randomPos);
                        }
                        else
                        {
                            int ranomPos = UnityEngine.Random.Range(0, i);
                            while (colorsToUseIds[ranomPos] >= 0)
                            {
                                ranomPos++;
                                if (ranomPos >= colorsToUse.Count)
                                {
                                    ranomPos = 0;
                                }
                            }
                            // With no decoys left, the button's current colour is shifted per
                            // channel by a random amount between -20 and 20.
                            Color32 color = new Color32(
                                (byte)(ColorCalc.ToDec(colorsToUse[i].color.r) + UnityEngine.Random.Range(-20f, 20f)),
                                (byte)(ColorCalc.ToDec(colorsToUse[i].color.g) + UnityEngine.Random.Range(-20f, 20f)),
                                (byte)(ColorCalc.ToDec(colorsToUse[i].color.b) + UnityEngine.Random.Range(-20f, 20f)),
                                255);
                            colorsToUse[i].color = color;
                        }

                        colorsToUseIds[i] = -1;
                    }
                }
            }
        }
        


    }
    #region methods for colors, positioning, calculating, validating
    /// <summary>
    /// Positioning color in palette
    /// </summary>
    /// <param name="color">color to positioning</param>
    /// <returns>index in palette</returns>
    public int PositioningInColors(Color32 color)
    {
        // Linear first-fit: the first group whose TrySetIn accepts the colour wins, so the pixel
        // order affects grouping. The founding pixel is counted as 1.
        bool positioned = false;
        int id = 0;
        for (int i = 0; i < palette.Count; i++)
        {
            if (palette[i].TrySetIn(color, this))
            {
                pixelsCounter[i]++;
                positioned = true;
                id = i;
                break;
            }
        }
        if (!positioned)
        {
            palette.Add(new ColorPairMaxMin(color, this));
            pixelsCounter.Add(1);
            id = palette.Count - 1;
        }
        return id;
    }

    private bool BlackWhiteOrInvisible(Color32 color)
    {
        // True for alpha below blackEdge, or all channels below blackEdge, or all above 255 -
        // blackEdge. With 20, (10, 5, 15) is black and (240, 250, 236) is white.
        int alpha = color.a;
        if (alpha < blackEdge)
            return true;
        int r = color.r;
        int g = color.g;
        int b = color.b;
        int edgeWhite = 255 - blackEdge;
        return ((r < blackEdge && g < blackEdge && b < blackEdge) || (r > edgeWhite && g > edgeWhite && b > edgeWhite));
    }
    #endregion
    #region public methods
    public void Close()
    {
        // Read before Clear zeroes points.
        float score = points;
        Clear();
        gameObject.SetActive(false);
        // Assumes StartGame supplied a callback.
        EndCallback(score, true);
    }

    public void Clear()
    {
        colorsToUse.Clear();
        pictogramsList.Clear();
        // Resets the game-wide state on top of the per-level state, ready for a new Open.
        ClearLevel();
        pictogramCounter = 0;
        points = 0;
    }

    public void ClearLevel()
    {
        levelPoints = 0;
        // Destroys the previous level's sprite, textures and overlay objects and empties the
        // lists, so the next level's region indices start again at 0.
        Destroy(image.sprite);

        colorsToUseIds.Clear();
        palette.Clear();
        pixelsCounter.Clear();
        Destroy(tex);
        Destroy(edges);
        for (int i = 0; i < texs.Count; i++)
        {
            if (texs[i] != null)
            {
                Destroy(texs[i]);
            }
        }
        texs.Clear();

        for (int i = 0; i < images.Count; i++)
        {
            Destroy(images[i].gameObject);
        }
        images.Clear();

        // Dropped so Click cannot use the old map.
        idsOnImage = null;
        pictogramNrTxt.text = string.Empty;
    }

    /// <summary>
    /// checking what is clicked
    /// </summary>
    public void Click()
    {
        // Maps the pointer to a texture pixel and its row-major index.
        Vector2 imgPos = UICalc.ImagePixel(VirtualMouse.Position, image, imageRect);
        int posInTab = (int)imgPos.y * image.sprite.texture.width + (int)imgPos.x;
        // A click on outline probes up to 5 pixels down, up, left, then right, each from the
        // original point and stopping at the texture border; a miss leaves posInTab on the last
        // probed pixel.
        if (idsOnImage[posInTab] < 0)
        {
            Vector2 downPos = new Vector2(imgPos.x, imgPos.y);
            for (int i = 0; i < 5 && downPos.y > 0; i++)
            {
                downPos.y--;
                posInTab = (int)downPos.y * image.sprite.texture.width + (int)downPos.x;

                if (idsOnImage[posInTab] >= 0)
                {
                    break;
                }
            }
        }
        if (idsOnImage[posInTab] < 0)
        {
            Vector2 downPos = new Vector2(imgPos.x, imgPos.y);
            for (int i = 0; i < 5 && downPos.y < image.sprite.texture.height - 1; i++)
            {
                downPos.y++;
                posInTab = (int)downPos.y * image.sprite.texture.width + (int)downPos.x;

                if (idsOnImage[posInTab] >= 0)
                {
                    break;
                }
            }
        }
        if (idsOnImage[posInTab] < 0)
        {
            Vector2 downPos = new Vector2(imgPos.x, imgPos.y);
            for (int i = 0; i < 5 && downPos.x > 0; i++)
            {
                downPos.x--;
                posInTab = (int)downPos.y * image.sprite.texture.width + (int)downPos.x;

                if (idsOnImage[posInTab] >= 0)
                {
                    break;
                }
            }
        }
        if (idsOnImage[posInTab] < 0)
        {
            Vector2 downPos = new Vector2(imgPos.x, imgPos.y);
            for (int i = 0; i < 5 && downPos.x < image.sprite.texture.width - 1; i++)
            {
                downPos.x++;
                posInTab = (int)downPos.y * image.sprite.texture.width + (int)downPos.x;

                if (idsOnImage[posInTab] >= 0)
                {
                    break;
                }
            }
        }

        if (idsOnImage[posInTab] >= 0)
        {
            // Paints the whole region with the selected button's colour; it is correct only if
            // that button is the region's own.
            images[idsOnImage[posInTab]].color = colorsToUse[choosenColor].color;

            if (idsOnImage[posInTab] >= 0)
            {
                validation[idsOnImage[posInTab]] = (idsOnImage[posInTab] == colorsToUseIds[choosenColor]);
            }


        }
        // Recomputed after every click, so a later wrong colour can undo a solve.
        PutLevelPoints();
    }

    private void PutLevelPoints()
    {
        // 1 only when every region is correct; an empty validation also gives 1.
        int points = 1;
        for (int i = 0; i < validation.Length; i++)
        {
            if (!validation[i])
            {
                points = 0;
                break;
            }
        }
        levelPoints = points;
    }

    private List<int> FindSmallestPlanes()
    {
        // Insertion sort of all indices by ascending pixel count; equal counts keep index order.
        // For example, counts [50, 10, 30] give [1, 2, 0].
        List<int> planes = new List<int>();
        planes.Add(0);
        for(int i = 1; i < pixelsCounter.Count; i++)
        {
            bool inserted = false;
            for(int j = 0; j < planes.Count; j++)
            {
                if (pixelsCounter[i] < pixelsCounter[planes[j]])
                {
                    planes.Insert(j, i);
                    inserted = true;
                    break;
                }
            }
            if(!inserted)
            {
                planes.Add(i);
            }
        }
        return planes;
    }

    public bool IsGray(int r, int g, int b)
    {
        // Sum of pairwise channel differences; (100, 105, 110) gives 5 + 10 + 5 = 20, which is not
        // below the default 20.
        int dif = Mathf.Abs(r - g) + Mathf.Abs(r - b) + Mathf.Abs(g - b);
        return dif < grayEdge;
    }

    public int GetL(int r, int g, int b)
    {
        // HSL lightness with integer division: (200, 100, 50) gives 125.
        return (Mathf.Max(r, g, b) + Mathf.Min(r, g, b)) / 2;
    }

    #endregion
}

/// <summary>
/// One colour group: its lightness and hue ranges, a gray flag, and a running average of the
/// colours it accepted.
/// </summary>
[Serializable]
public class ColorPairMaxMin
{
    public Color32 max;
    public Color32 min;
    public Color32 avg;

    /// <summary>
    /// Hues are stored shifted up by 6, and the code treats hue as repeating every 6 units.
    /// </summary>
    public float maxH;
    public float minH;
    public float avgHue;

    /// <summary>
    /// Lightness bounds from GetL.
    /// </summary>
    public int maxL;
    public int minL;

    /// <summary>
    /// Set from the founding colour; gray groups accept any gray colour whatever its hue.
    /// </summary>
    public bool isGray;

    /// <summary>
    /// Running channel sums and count behind avg.
    /// </summary>
    private float r, g, b;
    private int counter;

    public ColorPairMaxMin(Color32 color, ColoringGame game)
    {
        min = color;
        max = color;
        // The +6 shift keeps stored hues above raw ones, so TrySetIn can lift a raw hue into range
        // by adding 6.
        float hue = ColorCalc.GetHSV(color).x + 6;
        maxH = hue;
        minH = hue;
        avgHue = hue;

        int r = color.r, g = color.g, b = color.b;
        maxL = minL = game.GetL(r, g, b);

        isGray = game.IsGray(r, g, b);
    }

    public bool TrySetIn(Color32 color, ColoringGame game)
    {
        int r = color.r, g = color.g, b = color.b;
        int l = game.GetL(r, g, b);
        
        // Accepts l strictly inside (maxL - space, minL + space), so a group's lightness span
        // stays under graySpaceForPiece. With both bounds 100 and space 30, 71..129 fit; after 120
        // joins, only 91..129 do.
        if (l > maxL - game.graySpaceForPiece && l < minL + game.graySpaceForPiece)
        {            
            // The raw hue is raised in steps of 6 to at least maxH - hueSpaceForPiece; it must
            // then be under minH + hueSpaceForPiece, unless both colours are gray.
            float hue = ColorCalc.GetHSV(color).x;
            while (hue < maxH - game.hueSpaceForPiece) hue += 6;
            if (hue < minH + game.hueSpaceForPiece || (isGray && game.IsGray(r, g, b)))
            {
                // The bounds grow only when a colour falls outside them.
                if (l > maxL)
                {
                    max = color;
                    maxL = l;
                }
                else if (l < minL)
                {
                    min = color;
                    minL = l;
                }

                if (hue > maxH)
                {
                    maxH = hue;
                }
                else if (hue < minH)
                {
                    minH = hue;
                }
                CountColor(r, g, b);
                return true;
            }
            
        }
        return false;
    }

    private void CountColor(Color32 color)
    {
        CountColor(color.r, color.g, color.b);
    }

    private void CountColor(int r, int g, int b)
    {
        // avg is the integer mean of the colours accepted through TrySetIn.
        this.r += r;
        this.g += g;
        this.b += b;
        counter++;
        avg = new Color32(
            (byte)(this.r / counter), 
            (byte)(this.g / counter), 
            (byte)(this.b / counter), 
            255);
        avgHue = ColorCalc.GetHSV(avg).x + 6;
    }

    /// <summary>
    /// use to put additional colors, needed to initialize
    /// </summary>
    public bool IsSimilar(Color32 color, ColoringGame game)
    {
        // Similar when the hue, lifted by steps of 6 to at least minH - hueDiffForOthers, is under
        // maxH + hueDiffForOthers and the lightness lies within lightDiffForOthers of [minL,
        // maxL].
        bool hueCorrect = false;
        bool lightCorrect = false;
        float hue = ColorCalc.GetHSV(color).x;
        for (; hue < minH - game.hueDiffForOthers; hue += 6) ;
        hueCorrect = hue < maxH + game.hueDiffForOthers;
        float light = game.GetL(color.r, color.g, color.b);
        lightCorrect = light > minL - game.lightDiffForOthers && light < maxL + game.lightDiffForOthers;



        return hueCorrect ? lightCorrect : false;
    }

    public float GetAvgHue()
    {
        // Midpoint of the hue range, on the same +6-shifted scale.
        return (maxH + minH) / 2;
    }
}

[Serializable]
public class ColoringGameImages
{
    /// <summary>
    /// Buttons of one difficulty group.
    /// </summary>
    public List<Image> images = new List<Image>();

}
