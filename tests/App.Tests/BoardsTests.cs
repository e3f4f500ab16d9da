/*
 * Drives the communication-board screen through the app's console commands (click, type, drag,
 * tree, wait) and checks the results in the stored boards and on disk. Each test stores its own
 * boards with Open, which enters the app and marks the sample boards as already added, so the
 * screen opens on exactly those boards. Stored flattens the saved boards into "name:command,..."
 * strings, so one comparison checks names, order and contents. Clip writes a real recording file,
 * which lets tests check that deleting a board or command removes its clip and that playing,
 * exporting and importing keep it. Cell reaches a cell by index where a console path would only
 * hit the first cell of the same name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELVIREX;
using UnityEngine;
using Xunit;

namespace App.Tests
{
    public class BoardsTests
    {
        /// <summary>
        /// Console paths for the board screen, the first row of the board list opened by
        /// SwitchView, and the text field of the popup used for board names and command phrases.
        /// </summary>
        const string Screen = "Canvas/View_Communicate";
        const string Row = "Canvas/ListController(Clone)/scroll/content/ListVerticalTextElement(Clone)";
        const string Input = "Canvas/PopUpText(Clone)/iField";

        /// <summary>Stores the boards (the language's samples already added) and opens them from the menu.</summary>
        static void Open(params CommandView[] boards)
        {
            AppFixture.EnterApp();
            // The presence of this key marks the language's sample boards as added, so the screen
            // shows only the boards saved below; the first test deletes the key to see the samples
            // being added.
            PlayerPrefs.SetString("sampleCommunicationTablespolish", "");
            // Dropping the remembered board keeps the screen from reopening a board shown by an
            // earlier test.
            PlayerPrefs.DeleteKey("CommunicatorView");
            // Boards are saved before the menu click because the screen reads the stored list when
            // it opens.
            UserConfig.SaveCommunicationTables(boards.ToList());
            AppFixture.Run("click Canvas/View_Menu/Communicator");
        }

        static CommandView Board(string name, params CommandPictogram[] commands)
        {
            // Commands keep the given order, which is the order Stored reports them in.
            return new CommandView { name = name, commands = commands.ToList() };
        }

        static string[] Stored()
        {
            // For example, Board("B", new CommandPictogram(3, "x")) gives "B:x", and a board with
            // no commands gives "A:".
            return UserConfig.GetCommunicationTables().Select(v => v.name + ":" + string.Join(",", v.commands.Select(c => c.command))).ToArray();
        }

        static string Title()
        {
            // The printed tree contains the shown board's name in quotes, which tests look for, as
            // "\"C\"" after a rename.
            return AppFixture.Run("tree " + Screen + "/viewTitleText");
        }

        /// <summary>A recorded clip file, as PopUpMicrophone leaves it.</summary>
        static string Clip()
        {
            // An N-format Guid (32 hex digits, no dashes) gives each clip its own file under
            // Audios in the data folder, so deleting one test's clip cannot touch another's.
            string path = Path.Combine(AppFixture.DataDir, "Audios", Guid.NewGuid().ToString("N") + ".wav");
            // 1000 samples on one channel at 10000 Hz make a 0.1 s clip; the tests use only the
            // file itself.
            AudioRecorder.Save(path, AudioClip.Create("rec", 1000, 1, 10000, false));
            return path;
        }

        /// <summary>The n-th command on the board (the console reaches only the first of same-named cells).</summary>
        static GameObject Cell(int n)
        {
            // Elements follows the shown order, so Cell(1) is the second command even though all
            // cells are named PCommand(Clone).
            return View_Communicate.Instance.container.Elements[n];
        }

        [Fact]
        public void OpeningAddsTheLanguagesSamplesOnceAndReopensTheLastBoard()
        {
            AppFixture.EnterApp();
            // Without the key, the screen adds the language's sample boards when it opens.
            PlayerPrefs.DeleteKey("sampleCommunicationTablespolish");
            // An empty stored list leaves the samples as the only boards.
            UserConfig.SaveCommunicationTables(new List<CommandView>());
            // Opens the screen, switches to the second sample board, leaves and opens again, which
            // tests both the one-time adding of the samples and the remembered board.
            AppFixture.Run("click Canvas/View_Menu/Communicator", "click " + Screen + "/SwitchRight",
                "click " + Screen + "/Back", "click Canvas/View_Menu/Communicator");
            // The reopened screen shows the board it was left on, not the first one.
            Assert.Contains("\"Rozmowa\"", Title());
            // Exactly the two samples are stored, so the second opening did not add them again.
            Assert.Equal(new[] { "Posiłek", "Rozmowa" }, Stored().Select(s => s.Split(':')[0]));
        }

        [Fact]
        public void WithNoBoardsStoredAndTheSamplesAddedTheBoardIsStandard()
        {
            // With the samples marked as added and nothing stored, the screen creates a board
            // named Standard with no commands and saves it.
            Open();
            Assert.Contains("\"Standard\"", Title());
            Assert.Equal(new[] { "Standard:" }, Stored());
        }

        [Fact]
        public void TappingACommandPlaysItsRecordingOrElseSpeaksItsPhrase()
        {
            // Command 3 has only a phrase; command 4 also has a recording made by Clip.
            Open(Board("Dom", new CommandPictogram(3, "Chcę jeść"), new CommandPictogram(4, "Chcę pić") { audioPath = Clip() }));
            // Counts the statistics entries of pictogram 3 whose source is 2, or returns 0 when it
            // has none yet, so the tap can be checked to log exactly one use.
            Func<int> uses = () => UserConfig.statistics.TryGetValue(3, out var used) ? used.Count(u => u.source == 2) : 0;
            int before = uses();
            // The console path hits the first cell, command 3, which has no recording and so is
            // spoken.
            Assert.Contains("[speech] Chcę jeść", AppFixture.Printed("click " + Screen + "/container/Scroll/content/PCommand(Clone)"));
            Assert.Equal(before + 1, uses());
            // The second cell is reached through Cell(1), and 0.2 s of waiting lets the playback
            // print before the output is taken.
            string second = AppFixture.Printed(() => { Start.CommandConsole.Click(Cell(1)); AppFixture.Run("wait 0.2"); });
            // Because this command has a recording, it is played and its phrase is not spoken.
            Assert.Contains("[sound] play", second);
            Assert.DoesNotContain("[speech]", second);
        }

        [Fact]
        public void TheBoardManagerMovesRenamesDeletesWithClipsAddsAndOpens()
        {
            string clip = Clip();
            // Board B's only command owns a recording, so deleting B must remove that file too.
            Open(Board("A"), Board("B", new CommandPictogram(3, "x") { audioPath = clip }));
            // SwitchView opens the board list; moving the first row (A) down puts it after B.
            AppFixture.Run("click " + Screen + "/SwitchView", "click " + Row + "/moveDownButton");
            Assert.Equal(new[] { "B:x", "A:" }, Stored());
            // The first row is now B; renaming it to C also shows the renamed board.
            AppFixture.Run("click " + Row + "/editButton", "type " + Input + " C", "click Canvas/PopUpText(Clone)/Accept");
            Assert.Contains("\"C\"", Title());
            // Deleting the first row (C) after confirming removes the board and, as checked below,
            // its command's clip.
            AppFixture.Run("click " + Screen + "/SwitchView", "click " + Row + "/deleteButton", "click Canvas/PopUpYesNo(Clone)/Yes");
            Assert.Equal(new[] { "A:" }, Stored());
            Assert.False(File.Exists(clip));
            // A board added from the list goes to the end of the stored list and is shown at once.
            AppFixture.Run("click " + Screen + "/SwitchView", "click Canvas/ListController(Clone)/addButton",
                "type " + Input + " D", "click Canvas/PopUpText(Clone)/Accept");
            Assert.Equal(new[] { "A:", "D:" }, Stored());
            Assert.Contains("\"D\"", Title());
            // Clicking a row opens that board; the first row is A.
            AppFixture.Run("click " + Screen + "/SwitchView", "click " + Row);
            Assert.Contains("\"A\"", Title());
        }

        [Fact]
        public void WithOneBoardSwitchingTellsToAddOneAndDeletingIsRefused()
        {
            Open(Board("Jedna"));
            // With only one board, switching shows just the hint to add another board.
            Assert.Contains("Dodaj kolejną tablicę, aby przełączać widoki", AppFixture.Run("click " + Screen + "/SwitchRight", "tree Canvas"));
            // Deleting the last board is refused with an information popup, and the board stays
            // stored.
            string refused = AppFixture.Run("click " + Screen + "/SwitchView", "click " + Row + "/deleteButton", "tree Canvas/Information(Clone)");
            Assert.Contains("Nie można usunąć ostatniej tablicy.", refused);
            Assert.Equal(new[] { "Jedna:" }, Stored());
        }

        [Fact]
        public void EditModeAddsACommandWithItsRecording()
        {
            Open(Board("Dom"));
            // Edit mode, a new command from the first pickable pictogram, the phrase, Yes to the
            // question that opens the microphone, then about 0.5 s of recording.
            AppFixture.Run("click Canvas/View_LeftMenu/editIcon", "click " + Screen + "/addNewSentenceButton",
                "click Canvas/View_PickElements/container/Scroll/content/PickElement(Clone)", "click Canvas/View_PickElements/Complete",
                "type " + Input + " Ja chcę", "click Canvas/PopUpText(Clone)/Accept", "click Canvas/PopUpYesNo(Clone)/Yes",
                "click Canvas/PopUpMicrophone(Clone)/recordGO", "wait 0.5", "click Canvas/PopUpMicrophone(Clone)/stopGO");
            // The stopped recorder stays open for its play button; the back button closes it and hands on the take.
            Assert.Contains("[sound] play", AppFixture.Printed("click Canvas/PopUpMicrophone(Clone)/playGO", "key Escape"));
            // Single throws unless the board holds exactly one command, the one just added.
            var command = UserConfig.GetCommunicationTables()[0].commands.Single();
            Assert.Equal("Ja chcę", command.command);
            // A WAV file begins with the ASCII bytes RIFF, so this checks that a real recording
            // was written at the command's audio path.
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(command.audioPath), 0, 4));
            Assert.Contains("\"Ja chcę\"", AppFixture.Run("tree " + Screen + "/container"));
        }

        [Fact]
        public void SelectedCommandsAreEditedMovedSwappedByDragAndDeletedWithTheirClips()
        {
            string clip = Clip();
            // Three commands a, b and c; only b has a recording.
            Open(Board("Dom", new CommandPictogram(3, "a"), new CommandPictogram(4, "b") { audioPath = clip }, new CommandPictogram(8, "c")));
            // Selects the first cell in edit mode and renames it to A; No to the following
            // question leaves it without a recording.
            AppFixture.Run("click Canvas/View_LeftMenu/editIcon", "click " + Screen + "/container/Scroll/content/PCommand(Clone)/checkPlace",
                "click " + Screen + "/editButton", "type " + Input + " A", "click Canvas/PopUpText(Clone)/Accept", "click Canvas/PopUpYesNo(Clone)/No");
            Assert.Equal(new[] { "Dom:A,b,c" }, Stored());

            // The third cell (c) is selected through Cell(2) because the console reaches only the
            // first checkPlace; since only c ends up moved, the rename left no other cell
            // selected.
            Start.CommandConsole.Click(Cell(2).transform.Find("checkPlace").gameObject);
            // Choosing the first place in the picker puts c in front: c,A,b.
            AppFixture.Run("click " + Screen + "/moveButton", "click Canvas/View_PlacePicker/container/Scroll/content/PCommand(Clone)(Clone)");
            Assert.Equal(new[] { "Dom:c,A,b" }, Stored());

            // Renaming the second cell (A) gives the drag target a path of its own; the first
            // PCommand(Clone) is then c.
            Cell(1).name = "target";
            // Dropping c on A swaps the two: A,c,b.
            AppFixture.Run("drag " + Screen + "/container/Scroll/content/PCommand(Clone) " + Screen + "/container/Scroll/content/target");
            Assert.Equal(new[] { "Dom:A,c,b" }, Stored());

            // Select all and delete empty the board and remove b's clip.
            AppFixture.Run("click " + Screen + "/editMenu/SelectAll", "click " + Screen + "/deleteButton", "click Canvas/PopUpYesNo(Clone)/Yes");
            Assert.Equal(new[] { "Dom:" }, Stored());
            Assert.False(File.Exists(clip));
        }

        [Fact]
        public void ABoardWhoseCommandsShareARecordingIsExportedAndImportedWithIt()
        {
            string clip = Clip(), package = Path.Combine(AppFixture.DataDir, "shared.gzip");
            Open(Board("A"));
            object imported = null;
            // The export's completion callback imports the same package, and the import's callback
            // records that it finished.
            Data.ExportCmdPackage(Board("Echo", new CommandPictogram(3, "a") { audioPath = clip }, new CommandPictogram(4, "b") { audioPath = clip }), package,
                o => Data.ImportCmdPackage(package, i => imported = i));
            // The export and import callbacks run while the app runs, so 2 s pass before the
            // checks.
            AppFixture.Run("wait 2");
            Assert.NotNull(imported);
            var echo = UserConfig.GetCommunicationTables().Single(v => v.name == "Echo").commands;
            // After the import, both commands still point at one file, and that file exists.
            Assert.Equal(echo[0].audioPath, echo[1].audioPath);
            Assert.True(File.Exists(echo[0].audioPath));
        }

        [Fact]
        public void ASelectionIsOfTheBoardShownSoDeletingKeepsAnotherBoardsCommandAndClip()
        {
            string clip = Clip();
            Open(Board("A", new CommandPictogram(3, "x") { audioPath = clip }), Board("B", new CommandPictogram(4, "y")));
            string check = Screen + "/container/Scroll/content/PCommand(Clone)/checkPlace";
            // Selects A's first cell, switches to B, selects B's first cell and deletes: the
            // selection belongs to the board that is shown.
            AppFixture.Run("click Canvas/View_LeftMenu/editIcon", "click " + check, "click " + Screen + "/SwitchRight", "click " + check,
                "click " + Screen + "/deleteButton", "click Canvas/PopUpYesNo(Clone)/Yes");
            // Only B's command is gone; A keeps x and its clip file.
            Assert.Equal(new[] { "A:x", "B:" }, Stored());
            Assert.True(File.Exists(clip));
        }

        [Fact]
        public void OtherPartsAddBoardsToTheStoredOnes()
        {
            Open(Board("A"));
            // Leaves the board screen; the calls below add boards without it being shown.
            AppFixture.Run("click " + Screen + "/Back");
            // Three entry points (from JSON, from outside, directly) each append a board after the
            // stored ones and save, in call order.
            View_Communicate.Instance.AddNewViewAndSave(Board("B", new CommandPictogram(3, "x")).GetJson());
            View_Communicate.Instance.AddTableExternaly(Board("C"));
            View_Communicate.Instance.AddView(Board("D"));
            Assert.Equal(new[] { "A:", "B:x", "C:", "D:" }, Stored());
        }
    }
}
