using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace App.Tests
{
    /// <summary>Issue 16: the games menu, Match-3, the colouring memory game, the puzzle and the slashing game.</summary>
    public class GamesTests
    {
        /// <summary>
        /// Path of the games view under the canvas, spelled as the scene names it; every click,
        /// tree and Find below builds on it.
        /// </summary>
        const string Games = "Canvas/View_Entertaiment";

        /// <summary>Menu -> games -> the game's button: its info with the level buttons and the ranking.</summary>
        static string OpenGame(string button, string title)
        {
            AppFixture.EnterApp();
            // The game's ranking is a file named by its title under the data folder's Entertaiment
            // folder; deleting it gives each test an empty ranking, which the first test checks
            // through the no-results text.
            string ranking = Path.Combine(AppFixture.DataDir, "Entertaiment", title);
            if (File.Exists(ranking)) File.Delete(ranking);
            // The returned text holds what all three commands printed, with the tree of the games
            // view last, so callers can check the info and the level texts.
            return AppFixture.Run("click Canvas/View_Menu/GoToEnterteinment", "click " + Games + "/" + button, "tree " + Games);
        }

        /// <summary>Taps the level button n of the open info.</summary>
        static void StartLevel(int n)
        {
            // Child n of levelsParent is the n-th level entry, 0 being the first one the tests
            // call easy; its "btn" child is clicked directly.
            var levels = Start.CommandConsole.Find(Games + "/infoPanel/levelsParent").transform;
            Start.CommandConsole.Click(levels.GetChild(n).Find("btn").gameObject);
            // The second lets the chosen game open before the caller inspects it.
            AppFixture.Run("wait 1");
        }

        static CandyElement[] Tiles()
        {
            // The board's tiles are the CandyElement components under the game's place container.
            return CandyGame.Instance.placeContainer.GetComponentsInChildren<CandyElement>();
        }

        static string Score()
        {
            // The score text is a word followed by a number; callers split on the space and parse
            // the second part, so "Wynik: 30" gives 30.
            return CandyGame.Instance.pointsText.text;
        }

        /// <summary>Waits until the board stands still: every tile shown, none clearing, the score unchanged for a second.
        /// A random board without moves gives "Brak ruchów!"; its Accept makes a new one.</summary>
        static void WaitForStillBoard()
        {
            // Starting at null makes the first round always wait, since no score has been read
            // yet.
            string score = null;
            // At most 20 rounds of one second; if the board never settles, the loop ends without
            // throwing and the caller's asserts decide.
            for (int i = 0; i < 20; i++)
            {
                AcceptNoMoves();
                bool idle = Tiles().All(t => !t.isEmpty && !t.duringClear);
                // Still means every tile is filled, none is clearing, and the score equals the one
                // read a round earlier.
                if (idle && score == Score()) return;
                score = Score();
                AppFixture.Run("wait 1");
            }
        }

        static void AcceptNoMoves()
        {
            // Only a popup that shows the no-moves text is accepted; a popup with any other
            // message is left open.
            if (AppFixture.Run("tree Canvas/Information(Clone)").Contains("Brak ruchów!")) AppFixture.Run("click Canvas/Information(Clone)/Accept", "wait 1");
        }

        /// <summary>Two neighbours whose swap makes a run of three, as the player looks for one.</summary>
        static (CandyElement, CandyElement) FindSwap(CandyElement[] tiles, int size)
        {
            // Maps (row, column), taken from myVector's x and y, to its tile; a duplicate position
            // would make ToDictionary throw.
            var at = tiles.ToDictionary(t => ((int)t.myVector.x, (int)t.myVector.y));
            Func<int, int, int> id = (r, c) => at[(r, c)].GetID();
            foreach (var a in tiles)
                foreach (var (dr, dc) in new[] { (0, 1), (1, 0) })
                {
                    // The neighbour is the cell to the right (0, 1) or below (1, 0); pairs that
                    // would leave the board are skipped.
                    int r = (int)a.myVector.x, c = (int)a.myVector.y;
                    if (r + dr >= size || c + dc >= size) continue;
                    var b = at[(r + dr, c + dc)];
                    // The swap is tried on a copy of the ids, so the board itself is not changed.
                    var ids = at.ToDictionary(p => p.Key, p => p.Value.GetID());
                    ids[(r, c)] = b.GetID();
                    ids[(r + dr, c + dc)] = a.GetID();
                    // Each row and each column is scanned for three equal ids in a row; on a
                    // 5-cell side the start y runs 0..2, and x serves as the row index in the
                    // first test and as the column index in the second.
                    for (int x = 0; x < size; x++)
                        for (int y = 0; y + 2 < size; y++)
                            if ((ids[(x, y)] == ids[(x, y + 1)] && ids[(x, y)] == ids[(x, y + 2)])
                                || (ids[(y, x)] == ids[(y + 1, x)] && ids[(y, x)] == ids[(y + 2, x)]))
                                return (a, b);
                }
            // Reached when no neighbour swap makes a run, as on a board without moves.
            throw new InvalidOperationException("no move on the board");
        }

        [Fact]
        public void TheGamesMenuShowsAGamesLevelsAndStartsTheChosenOne()
        {
            string info = OpenGame("Candy", "Cukierki");
            Assert.Contains("infoTitle \"Cukierki\"", info);
            Assert.Contains("descriptionTxt \"Łatwy\"", info);
            Assert.Contains("descriptionTxt \"Trudny\"", info);
            Assert.Contains("nickNameTxt \"Brak wyników\"", info);

            StartLevel(0);
            // Starting a game hides the games view.
            Assert.False(View_Entertaiment.Instance.gameObject.activeSelf);
            Assert.Equal(25, Tiles().Length);   // the easy level is a 5 x 5 board
            Assert.Contains("movesText \"Ruchy: 40\"", AppFixture.Run("tree Canvas/CandyGame"));
        }

        [Fact]
        public void Match3TheHintShows_ThenASwapMakingARunScoresAndRefillsTheBoard()
        {
            OpenGame("Candy", "Cukierki");
            StartLevel(0);
            WaitForStillBoard();
            // the idle hint shows 5 s after the board's check found a move, which may come up to 0.5 s after it stood still;
            // a last chain reaction may instead leave a board without moves, whose Accept makes a new one
            for (int i = 0; i < 30 && !Tiles().Any(t => t.GetComponent<Image>().color == Color.cyan); i++)
            {
                AcceptNoMoves();
                AppFixture.Run("wait 0.5");
            }
            // The hint colours a tile's Image cyan.
            Assert.Contains(Tiles(), t => t.GetComponent<Image>().color == Color.cyan);
            int before = int.Parse(Score().Split(' ')[1]);
            // 5 is the side of the easy board.
            var (a, b) = FindSwap(Tiles(), 5);

            // Tapping two neighbours one after the other swaps them.
            Start.CommandConsole.Click(a.gameObject);
            Start.CommandConsole.Click(b.gameObject);
            AppFixture.Run("wait 1");
            WaitForStillBoard();

            // A run of three scores at least 3 x 10 = 30; chain reactions can add more, hence the
            // lower bound.
            Assert.True(int.Parse(Score().Split(' ')[1]) >= before + 30, Score());
            // One swap costs one of the 40 moves.
            Assert.Equal("Ruchy: 39", CandyGame.Instance.movesText.text);
            Assert.Equal(25, Tiles().Count(t => !t.isEmpty));   // the cleared cells were refilled
        }

        [Fact]
        public void Match3FourInARowAlsoClearsAndScoresTheRestOfItsRow()
        {
            OpenGame("Candy", "Cukierki");
            StartLevel(0);
            WaitForStillBoard();
            // The first three texture keys serve as tile ids.
            var ids = CandyGame.Instance.textures.Keys.Take(3).ToArray();
            foreach (var t in Tiles())   // a board without runs: neighbours always differ
                t.Initialize(ids[((int)t.myVector.x * 2 + (int)t.myVector.y) % 3]);
            // Cells (0,0)..(0,3) become id 0, a run of four; (0,4) keeps id (0 + 4) % 3 = 1.
            foreach (var t in Tiles().Where(t => t.myVector.x == 0 && t.myVector.y < 4))
                t.Initialize(ids[0]);
            int before = int.Parse(Score().Split(' ')[1]);

            // CheckStructure is called directly and returns true because it found the run.
            Assert.True(CandyGame.Instance.CheckStructure());

            Assert.Equal("Wynik: " + (before + 50), Score());   // 4 x 10 for the run, 10 for the fifth cell of the row
            // All five cells of row 0 are clearing, the fifth included.
            Assert.All(Tiles().Where(t => t.myVector.x == 0), t => Assert.True(t.duringClear));
            WaitForStillBoard();   // the clear finishes before the next game
        }

        /// <summary>
        /// Gives a pictogram of the games' catalogue a 400 px picture (the base set ships 50 and 150 px ones): a red
        /// square with a black outline on white, one colour area. Returns the file, to be removed after.
        /// </summary>
        static string ColouringPicture()
        {
            // Takes the first child of pictogram entry 3 that has an image, and then that child's
            // own entry.
            var pictogram = Data.pictograms[Data.pictograms[3].Children.First(id => Data.pictograms[id].image != null)];
            string path = ImageUtility.GetImagePath(pictogram.image, ImageUtility.ImageSize._400);
            // The pixels are stored row by row at index y * 400 + x.
            var pixels = new Color32[400 * 400];
            for (int y = 0; y < 400; y++)
                for (int x = 0; x < 400; x++)
                {
                    // The red area is the 200 px square from 100 to 299; the outline is a 4 px
                    // ring from 96 to 303 around it.
                    bool inside = x >= 100 && x < 300 && y >= 100 && y < 300;
                    bool outline = x >= 96 && x < 304 && y >= 96 && y < 304 && !inside;
                    pixels[y * 400 + x] = inside ? new Color32(220, 20, 20, 255) : outline ? new Color32(0, 0, 0, 255) : new Color32(255, 255, 255, 255);
                }
            var texture = new Texture2D(400, 400);
            texture.SetPixels32(pixels);
            // The folder for 400 px images may not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, texture.EncodeToPNG());
            return path;
        }

        [Fact]
        public void ColouringTheRememberedColourScoresThePictureInTheRanking()
        {
            OpenGame("Coloring", "Kolorowanie");
            // The picture is written before the level starts, so the game loads this file.
            string picture = ColouringPicture();
            try
            {
                StartLevel(0);   // level 1: a 3 s preview, one group of three colours
                // The preview counter shows while the picture is being remembered; the 3.5 s wait
                // outlasts the 3 s preview.
                Assert.Contains("prepareCounterTxt \"", AppFixture.Run("tree Canvas/ColoringGame"));
                AppFixture.Run("wait 3.5");
                var game = ColoringGame.self;
                // The last Image under the picture's parent is taken as the colour area.
                var area = game.image.transform.parent.GetComponentsInChildren<Image>().Last();
                Assert.Equal(Color.white, area.color);   // the area waits to be painted
                var buttons = game.colorsUsable[0].images;
                // The red button is found by its channels, matching the square's 220, 20, 20
                // (about 0.86, 0.08, 0.08).
                int red = buttons.FindIndex(i => i.color.r > 0.8f && i.color.g < 0.2f && i.color.b < 0.2f);
                Assert.Equal(2, buttons.Count(i => i.color != buttons[red].color));   // two decoys beside it

                AppFixture.Run("click Canvas/ColoringGame/palette/colors0/color" + red);
                StandIn.SetMouse(RectTransformUtility.WorldToScreenPoint(null, game.image.transform.position), false);
                AppFixture.Run("click Canvas/ColoringGame/picture/image");
                Assert.Equal(buttons[red].color, area.color);
                AppFixture.Run("click Canvas/ColoringGame/NextLevel");
                // The popup reports 1 point for the single painted area.
                Assert.Contains("Brawo! Uzyskałeś/aś 1.", AppFixture.Run("tree Canvas/PopUpYesNo(Clone)"));

                // No closes the popup and returns to the game's info, whose ranking then lists the
                // user with 1 point.
                string ranking = AppFixture.Run("click Canvas/PopUpYesNo(Clone)/No", "tree " + Games + "/infoPanel/rankingParent");
                Assert.False(game.gameObject.activeSelf);
                Assert.Contains("nickNameTxt \"Ola\"", ranking);
                Assert.Contains("pointsTxt \"1\"", ranking);
            }
            finally { File.Delete(picture); }
        }

        [Fact]
        public void ColouringAClickOnTheBottomRowsOfThePictureFailsNot()
        {
            OpenGame("Coloring", "Kolorowanie");
            string picture = ColouringPicture();
            try
            {
                StartLevel(0);
                AppFixture.Run("wait 3.5");
                var rect = PELVIREX.UICalc.ImagePositionOnScreen(ColoringGame.self.image);
                // rect.y is the bottom edge on screen, so this point lies in the white margin's
                // lowest row.
                StandIn.SetMouse(new Vector2(rect.center.x, rect.y), false);   // the white margin's lowest row
                string shown = AppFixture.Printed("call Canvas/ColoringGame Click");   // the picture tapped there
                Assert.DoesNotContain("error", shown);
                // The colour area stays white, because the tap landed outside it.
                Assert.Equal(Color.white, ColoringGame.self.image.transform.parent.GetComponentsInChildren<Image>().Last().color);
            }
            finally { File.Delete(picture); }
        }

        /// <summary>A drag of the object onto the target, as the console's drag does it.</summary>
        static void Drag(GameObject go, GameObject target)
        {
            // No pointer position is set, so the handlers get only the objects and the left
            // button.
            var data = new PointerEventData(EventSystem.current) { pointerPress = go, pointerDrag = go, button = PointerEventData.InputButton.Left };
            // Begin drag, drag, drop on the target and end drag are sent in that order, each
            // through ExecuteHierarchy from its object upwards.
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.beginDragHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.dragHandler);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.dropHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.endDragHandler);
            AppFixture.Run("wait 0.2");
        }

        /// <summary>Opens a puzzle of the level n on the first pictogram of the picker; returns the pictogram's name.</summary>
        static string OpenPuzzle(int n)
        {
            OpenGame("Puzzle", "Puzzle");
            StartLevel(n);
            // The first clone in the picker's scroll content; its Text holds the pictogram's name.
            const string first = "Canvas/View_PickElements/container/Scroll/content/PickElement(Clone)";
            string name = Start.CommandConsole.Find(first).GetComponentInChildren<Text>().text;
            // Complete confirms the chosen pictogram and starts the puzzle.
            AppFixture.Run("click " + first, "click Canvas/View_PickElements/Complete", "wait 1");
            return name;
        }

        [Fact]
        public void APuzzleLaidRightIsSpokenTimedAndRanked()
        {
            string name = OpenPuzzle(0);
            var pieces = PuzzleManager.puzzles.Select(p => p.GetComponent<PuzzlePiece>()).ToList();
            var places = PuzzleManager.places.Select(p => p.GetComponent<PuzzlePlace>()).ToList();
            Assert.Equal(4, pieces.Count);   // the easy level is 2 x 2
            Assert.Equal(4, places.Count);
            // A piece's own place is the one with the same row and column.
            Func<PuzzlePiece, PuzzlePlace> own = p => places.First(pl => pl.myRow == p.myRow && pl.myColumn == p.myColumn);

            Drag(pieces[0].gameObject, own(pieces[0]).gameObject);
            // A piece laid on its place becomes that place's child.
            Assert.Equal(own(pieces[0]).transform, pieces[0].transform.parent);
            Start.CommandConsole.Click(pieces[0].gameObject);
            Start.CommandConsole.Click(pieces[0].gameObject);   // a double tap sends it back
            // Sent back, it is again a child of the pieces' container.
            Assert.Equal(PuzzleGame.Instance.puzzle.puzzlesContainer, pieces[0].transform.parent);

            string heard = AppFixture.Printed(() =>
            {
                foreach (var piece in pieces) Drag(piece.gameObject, own(piece).gameObject);
                // 2.5 s lets the solved puzzle speak the name and end.
                AppFixture.Run("wait 2.5");
            });
            Assert.Contains("[speech] " + name, heard);
            Assert.DoesNotContain("[error]", heard);
            Assert.Contains("message \"Ukończyłeś grę w ", AppFixture.Run("tree Canvas/Information(Clone)"));
            Assert.False(PuzzleGame.Instance.gameObject.activeSelf);
            // The puzzle's ranking entry is a time in seconds.
            Assert.Contains("unitTxt \"s\"", AppFixture.Run("tree " + Games + "/infoPanel/rankingParent"));
        }

        [Fact]
        public void APuzzlePieceMovedWhileTheSolvedPuzzleEndsEndsItOnce()
        {
            string name = OpenPuzzle(0);
            var pieces = PuzzleManager.puzzles.Select(p => p.GetComponent<PuzzlePiece>()).ToList();
            var places = PuzzleManager.places.Select(p => p.GetComponent<PuzzlePlace>()).ToList();
            Func<PuzzlePiece, PuzzlePlace> own = p => places.First(pl => pl.myRow == p.myRow && pl.myColumn == p.myColumn);

            string heard = AppFixture.Printed(() =>
            {
                foreach (var piece in pieces) Drag(piece.gameObject, own(piece).gameObject);
                AppFixture.Run("wait 1");
                Drag(pieces[0].gameObject, own(pieces[0]).gameObject);   // picked up and laid again before the game ends
                AppFixture.Run("wait 2");
            });
            // Splitting on the spoken text gives one more part than there are occurrences, so one
            // occurrence leaves two parts.
            Assert.Equal(1, heard.Split("[speech] " + name).Length - 1);   // the name is read once, the game ends once
        }

        [Fact]
        public void ThePuzzlesTimeLimitEndsTheGame()
        {
            OpenPuzzle(0);
            var puzzle = PuzzleGame.Instance.puzzle;
            // A one-second limit makes the 1.5 s wait outlast it; finally restores 360 so later
            // tests in the same world do not inherit the short limit.
            puzzle.maxGameTimeSeconds = 1;
            try
            {
                AppFixture.Run("wait 1.5");
                Assert.False(PuzzleGame.Instance.gameObject.activeSelf);
                // Ending the game empties the list of pieces.
                Assert.Empty(PuzzleManager.puzzles);
                Assert.True(View_Entertaiment.Instance.gameObject.activeSelf);
            }
            finally { puzzle.maxGameTimeSeconds = 360; }
        }

        [Fact]
        public void APuzzleLeftWithoutAPictogramRecordsNoResult()
        {
            OpenGame("Puzzle", "Puzzle");
            StartLevel(0);
            // Complete is pressed with no pictogram chosen.
            string info = AppFixture.Run("click Canvas/View_PickElements/Complete", "wait 0.5", "tree " + Games);
            Assert.False(PuzzleGame.Instance.gameObject.activeSelf);
            // No result was recorded, so the ranking still shows the no-results text.
            Assert.Contains("nickNameTxt \"Brak wyników\"", info);
        }

        [Fact]
        public void ThePointerPassingOverASlashableObjectSplitsItAndScoresTwo()
        {
            AppFixture.EnterApp();
            AppFixture.Run("click Canvas/View_Menu/GoToEnterteinment", "click " + Games + "/Ninja");
            try
            {
                var halves = Start.CommandConsole.Find("Canvas/NinjaGame/drop").GetComponent<PELVIREX.SlashableHalfs>().images;
                // The halves' starting height is kept to show that they fall.
                float top = halves[0].transform.position.y;
                int before = int.Parse(PELVIREX.NinjaGame.Instance.pointsText.text.Split(' ')[1]);

                // The console's drag runs from the points label over the drop, which counts as a
                // swipe across it.
                string shown = AppFixture.Run("drag Canvas/NinjaGame/points Canvas/NinjaGame/drop", "wait 1", "tree Canvas/NinjaGame");   // a swipe over it

                // Splitting one object scores 2.
                Assert.Contains("points \"Wynik: " + (before + 2) + "\"", shown);
                Assert.True(halves[0].transform.position.y < top && halves[1].transform.position.y < top);   // the halves fall
                Assert.True(halves[0].transform.position.x < halves[1].transform.position.x);   // apart
            }
            finally { AppFixture.Run("click Canvas/NinjaGame/Back"); }
        }
    }
}
