/*
 * Runs a puzzle game on a pictogram picture. StartGame stores the end callback and opens a picker
 * limited to pictograms that have an image; the chosen one is recorded in statistics, its image
 * loaded and blended onto the background, and passed to PuzzleManager with the level for both rows
 * and columns. When the puzzle finishes, EndGame shows the result, reports it to the end callback
 * and clears the game; a cancelled pick or a pictogram without an image reports 0.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class PuzzleGame : View, IEntertiment
{
    public PuzzleManager puzzle;
    public Texture2D background;
    private MyDelegate p_callback;
    private static PuzzleGame instance;
    public static PuzzleGame Instance
    {
        get
        {
            if (instance == null)
            {
                // Searches all loaded objects, so an inactive PuzzleGame is found too; only the
                // first match is used.
                instance = Resources.FindObjectsOfTypeAll(typeof(PuzzleGame))[0] as PuzzleGame;
            }
            return instance;
        }
    }

    private PELVIREX.ParamsMethod EndCallback;
    public void StartGame(int value, PELVIREX.ParamsMethod EndCallback)
    {
        this.EndCallback = EndCallback;
        PuzzleLevel(value);
    }
    int puzzleLevel;
    private void PuzzleLevel(int value)
    {
        puzzleLevel = value;
        List<PickerCategory> categories = new List<PickerCategory>();
        categories.Add(new PickerCategory(Data.pictograms.Values.ToList().FindAll(x => x.GetImage() != null), "Piktogramy", ColorsController.Instance.picotgramColor));
        View_PickElements.Instance.Enable(categories, null, PickCallback, false, false, true, "Wybierz piktogram", false, true);
    }

    void PickCallback(object o)
    {
        List<int> choosen = o as List<int>;
        if (choosen != null && choosen.Count > 0)
        {
            // Guards against a pictogram whose image is missing despite the picker filter; the
            // game is cleared before the end callback gets 0.
            if (Data.pictograms[choosen[0]].GetImage() == null)
            {
                PELVIREX.UI.Dialogs.Information.Create("Uwaga!", "Brak obrazu w piktogramie.", null, PELVIREX.UI.Dialogs.Information.InfoType.Info);
                Disable();
                EndCallback(0f);
                return;
            }
            UserConfig.AddStatistic(choosen[0], 3);
            ImageUtility.GetTextureSeparated(Data.pictograms[choosen[0]], (b, ob) =>
            {
                // LoadImage replaces the 100×100 size with the decoded image's size.
                Texture2D t = new Texture2D(100, 100);
                t.LoadImage(b);
                // The level is passed for both rows and columns; the result callback shows a
                // dialog with the result and plays a sound.
                Instance.EnableGame(t, (int result) =>
                {
                    PELVIREX.UI.Dialogs.Information.Create("Brawo!", "Ukończyłeś grę w " + result + " sekund.", null, PELVIREX.UI.Dialogs.Information.InfoType.Info);
                    AudioController.Instance.ding.Play();
                }, puzzleLevel, puzzleLevel, choosen[0]);
            }, ImageUtility.ImageSize._700);
        }
        else
        {
            Disable();
            EndCallback(0f);
        }
    }

    public void ForceClearGame()
    {
        puzzle.ClearTexture();
        puzzle.ClearGame();
        puzzle.ClearPlacesBackground();
        gameObject.SetActive(false);
    }
    public delegate void MyDelegate(int result);
    public void EnableGame(Texture2D tex, MyDelegate callback, int rows = -1, int columns = -1, int pictogramID = -1)
    {
        Enable();
        gameObject.SetActive(true);
        p_callback = callback;
        puzzle.StartGame(AddWatermark(tex, background), EndGame, rows, columns, pictogramID);
    }
    /// <summary>
    /// Clears the place backgrounds, runs the result callback, then passes the result as a float
    /// with false and "s" to the end callback before clearing the game.
    /// </summary>
    void EndGame(int result)
    {
        puzzle.ClearPlacesBackground();
        p_callback(result);
        if (EndCallback != null)
            EndCallback((float)result, false, "s");
        Disable();
    }

    /// <summary>
    /// Does not call the base Disable; it clears the puzzle's texture, game and place backgrounds
    /// and hides this object.
    /// </summary>
    public override void Disable()
    {
        ForceClearGame();
    }

    public void Refresh()
    {
        ForceClearGame();
    }

    /// <summary>
    /// Blends each pixel over the background by its own alpha and makes it opaque. Example: alpha
    /// 128 gives a ≈ 0.502, so red 200 over background red 0 becomes 100 after truncation. The
    /// background is indexed by the same x and y with its own width, so it must be at least as
    /// large as the texture; the input texture is destroyed and a new one returned.
    /// </summary>
    public Texture2D AddWatermark(Texture2D texture, Texture2D background)
    {
        Color32[] bg = background.GetPixels32();
        Color32[] tex = texture.GetPixels32();
        int x, y, index, bgIndex;
        float a;
        for (x = 0; x < texture.width; x++)
        {
            for (y = 0; y < texture.height; y++)
            {
                index = y * texture.width + x;
                bgIndex = y * background.width + x;
                a = tex[index].a / 255f;
                tex[index].r = (byte)(tex[index].r * a + bg[bgIndex].r * (1f - a));
                tex[index].g = (byte)(tex[index].g * a + bg[bgIndex].g * (1f - a));
                tex[index].b = (byte)(tex[index].b * a + bg[bgIndex].b * (1f - a));
                tex[index].a = 255;
            }
        }
        Texture2D flattened = new Texture2D(texture.width, texture.height);
        flattened.SetPixels32(tex);
        flattened.Apply();
        Destroy(texture);
        return flattened;
    }
}
