/*
 * Tests the sentence board. Tapping pictograms builds an inflected sentence that can be read
 * aloud, and board settings change repeats, catalogs and reading on tap. It also covers
 * suggestions learned from pairs, deleting and dragging cards, favourites, text and search input,
 * edit mode, books and their categories, the side panel, word-type panels, and the voice settings.
 * Each test starts from OpenBoard, which enters the app and clears the bar. The helpers tap cells
 * by their visible text through the command console, so tests do not depend on cell positions. Any
 * change a test makes to settings or books is undone in a finally block, because the app state
 * carries over to the next test.
 */
using System;
using System.IO;
using System.Linq;
using PELVIREX;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace App.Tests
{
    /// <summary>Issue 7: the sentence board, suggestions and speech.</summary>
    public class SentenceTests
    {
        /// <summary>
        /// Scene path of the sentence bar; its AddToFavourites and container children are appended
        /// to it.
        /// </summary>
        const string Bar = "Canvas/View_Main/sentenceBar";

        /// <summary>A tap on the board's cell named name; returns what was printed.</summary>
        static string Tap(string name)
        {
            // Takes the first Text on the board whose text equals name and clicks its parent,
            // which is the cell itself.
            var cell = View_Main.Instance.container.content.GetComponentsInChildren<Text>().First(t => t.text == name).transform.parent.gameObject;
            // The half-second wait lets the tap's effects, such as speech or a catalog opening,
            // finish before the printed output is returned.
            return AppFixture.Printed(() => { Start.CommandConsole.Click(cell); AppFixture.Run("wait 0.5"); });
        }

        static string Sentence()
        {
            // Trimmed, so comparisons ignore the spacing the bar adds around words.
            return View_Main.Instance.sentenceBar.currentSentence.text.Trim();
        }

        static void OpenBoard()
        {
            AppFixture.EnterApp();
            // Clear empties the bar, because the previous test's sentence may still be on it.
            AppFixture.Run("click Canvas/View_Menu/SentenceMaker", "wait 0.5", "call " + Bar + " Clear");
        }

        [Fact]
        public void TappedPictogramsMakeAnInflectedSentenceThatReadSpeaks()
        {
            OpenBoard();
            Tap("ja");
            Tap("chcieć");
            // pić is a catalog: tapping it opens its content instead of only adding to the
            // sentence, which is why woda is then on the board.
            Tap("pić");   // a catalog opens
            Assert.Contains("woda", View_Main.Instance.container.content.GetComponentsInChildren<Text>().Select(t => t.text));
            Tap("woda");
            // chcieć is inflected after ja to chcę, while woda stays as written.
            Assert.Equal("ja chcę woda", Sentence());   // catalogs are not added (add_catalogs_to_sentence "no")
            Assert.Contains("[speech]", AppFixture.Printed("click Canvas/View_Main/readBtnSmall", "wait 0.5"));
        }
        static void SetVariant(string name, int value)
        {
            // The null-conditional skips a setting that has no registered change listener.
            PELVIREX.Settings.GetVariantsObj(name).Set(value);
            PELVIREX.Settings.GetChangedEventListener(name)?.Invoke();   // as the settings screen does on a change
        }

        [Fact]
        public void BoardSettingsDecideRepeatsCatalogsInTheSentenceAndReadingOnTap()
        {
            OpenBoard();
            Tap("ja");
            // The second tap of the same pictogram is dropped, so the bar holds one card.
            Tap("ja");   // block_multiadding "yes": a repeat is ignored
            Assert.Single(View_Main.Instance.sentenceBar.content);
            try
            {
                // With repeats allowed, catalogs added, and reading on tap for both catalogs and
                // pictograms, the next taps both add and speak. The finally restores the defaults
                // for the later tests.
                SetVariant("block_multiadding", 0);
                SetVariant("add_catalogs_to_sentence", 1);
                SetVariant("cClick", 1);
                SetVariant("pClick", 1);
                Tap("ja");
                Assert.Equal(2, View_Main.Instance.sentenceBar.content.Count);
                Assert.Contains("[speech] ja", Tap("ja"));
                Assert.Contains("[speech] pić", Tap("pić"));
                // The catalog pić is now added to the sentence as the last card.
                Assert.Equal("pić", View_Main.Instance.sentenceBar.content.Last().name);
            }
            finally
            {
                SetVariant("block_multiadding", 1);
                SetVariant("add_catalogs_to_sentence", 0);
                SetVariant("cClick", 0);
                SetVariant("pClick", 0);
            }
        }

        [Fact]
        public void WithHintsOffTheSuggestionStripStaysEmpty()
        {
            OpenBoard();
            // Tapping ja and then lubić teaches the pair, which would make lubić a suggestion
            // after ja.
            Tap("ja");
            Tap("lubić");
            AppFixture.Run("call " + Bar + " Clear");
            SetVariant("show_hints", 0);
            try { Tap("ja"); }
            finally { SetVariant("show_hints", 1); }
            // With show_hints at 0, even the learned pair produces no suggestion.
            Assert.Empty(SuggestionsController.Instance.content);
        }

        [Fact]
        public void ALearnedPairIsSuggestedAndATappedSuggestionIsAddedAndSpoken()
        {
            OpenBoard();
            Tap("ja");
            Tap("lubić");
            AppFixture.Run("call " + Bar + " Clear");
            Tap("ja");
            // Single requires exactly one suggestion for lubić after ja.
            var hint = SuggestionsController.Instance.content.Single(g => g.GetComponent<ContainerElement>().pictogram.GetName() == "lubić");
            Assert.Contains("[speech] lubić", AppFixture.Printed(() => { Start.CommandConsole.Click(hint); AppFixture.Run("wait 0.5"); }));
            // The tapped suggestion is added and inflected after ja, which gives ja lubię.
            Assert.Equal("ja lubię", Sentence());
            AppFixture.Run("click Canvas/View_Main/Back", "wait 0.5");   // leaving the board saves the pairs
            Assert.True(File.Exists(Path.Combine(AppFixture.DataDir, "CONFIG", "suggestions.cfg")));
        }

        [Fact]
        public void DeleteButtonRemovesTheLastCardAndHoldingItClearsTheSentence()
        {
            OpenBoard();
            Tap("ja");
            Tap("chcieć");
            // A click on the delete button removes only the last card: ja chcę becomes ja.
            AppFixture.Run("click Canvas/View_Main/sentencePanel/deleteButton", "wait 0.2");
            Assert.Equal("ja", Sentence());
            Tap("chcieć");
            Tap("lubić");
            AppFixture.Run("call " + Bar + " RemoveLast");   // the bar's own RemoveLast shows what is left too
            Assert.Equal("ja chcę", Sentence());
            // Down, a one-second wait, then Up is a hold, and a hold clears the whole sentence.
            AppFixture.Run("call Canvas/View_Main/sentencePanel/deleteButton Down", "wait 1", "call Canvas/View_Main/sentencePanel/deleteButton Up");
            Assert.Empty(View_Main.Instance.sentenceBar.content);
        }

        [Fact]
        public void FavouritesTakeANewSentenceOnceAndRefuseAnEmptyOne()
        {
            OpenBoard();
            // Adding an empty sentence to favourites is refused with a message.
            Assert.Contains("Brak", AppFixture.Run("click " + Bar + "/AddToFavourites", "tree Canvas/Information(Clone)"));
            AppFixture.Run("click Canvas/Information(Clone)/Accept");
            Tap("zwroty");
            Tap("tak");
            Tap("dziękuję");
            Assert.Contains("Dodano do ulubionych!", AppFixture.Run("click " + Bar + "/AddToFavourites", "tree Canvas/Information(Clone)"));
            AppFixture.Run("click Canvas/Information(Clone)/Accept");
            // The same sentence a second time is reported as already existing.
            Assert.Contains("już istnieje", AppFixture.Run("click " + Bar + "/AddToFavourites", "tree Canvas/Information(Clone)"));
            AppFixture.Run("click Canvas/Information(Clone)/Accept");
            // After the scene reloads, the favourites count must equal the count of distinct
            // contents, so no sentence was read twice.
            Config_CYRORIX.ReloadScene();
            AppFixture.Run("wait 3");
            Assert.Equal(UserConfig.favourites.Count, UserConfig.favourites.Select(f => f.GetContent()).Distinct().Count());   // read once per start
        }

        [Fact]
        public void ACardDraggedOntoAnotherTakesItsPlace()
        {
            OpenBoard();
            Tap("ja");
            Tap("chcieć");
            Tap("lubić");
            // Dragging lubić onto ja puts lubić in ja's place and shifts the rest: ja chcieć lubić
            // becomes lubić ja chcieć.
            AppFixture.Run("drag " + Bar + "/container/lubić " + Bar + "/container/ja", "wait 0.5");
            Assert.Equal(new[] { "lubić", "ja", "chcieć" }, View_Main.Instance.sentenceBar.content.Select(g => g.name));
        }

        [Fact]
        public void CardDroppedOnTheTrashLeavesTheSentence()
        {
            OpenBoard();
            Tap("ja");
            Tap("lubić");
            // The trash removes ja and leaves lubić alone in the sentence.
            AppFixture.Run("drag " + Bar + "/container/ja Canvas/View_Main/sentencePanel/trash", "wait 0.5");
            Assert.Equal("lubić", Sentence());   // without its subject the verb stays in the infinitive
        }

        [Fact]
        public void TextAndSearchPutPictogramsIntoTheSentence()
        {
            OpenBoard();
            AppFixture.Run("click Canvas/View_Main/SentenceMaker", "wait 0.5", "type Canvas/PopUpText(Clone)/iField ja chcę pić sok",
                "click Canvas/PopUpText(Clone)/Accept", "wait 0.5");
            Assert.Equal("chcę piję sok", Sentence());   // "ja" is below the word length; forms match their pictograms
            // Search mode picks the first result for mama, which is added at the end of the
            // sentence.
            AppFixture.Run("click Canvas/View_Main/button_Search", "wait 0.5", "type Canvas/View_PickElements/searchInput mama", "wait 0.5",
                "click Canvas/View_PickElements/container/Scroll/content/PickElement(Clone)", "click Canvas/View_PickElements/Complete", "wait 0.5");
            Assert.EndsWith("mama", Sentence());
        }

        [Fact]
        public void BoardEditModeAddsAPickedReference()
        {
            OpenBoard();
            // The count is read from the current view's references, so the assertions track the
            // book rather than the board.
            int before = Data.GetCurrentView().references.Count;
            // Turns edit mode on, adds tata through the picker, and turns edit mode off, which
            // must add one reference.
            AppFixture.Run("click Canvas/View_LeftMenu/editIcon", "wait 0.5", "click Canvas/View_Main/addButton", "wait 0.5",
                "type Canvas/View_PickElements/searchInput tata", "wait 0.5",
                "click Canvas/View_PickElements/container/Scroll/content/PickElement(Clone)", "click Canvas/View_PickElements/Complete", "wait 0.5",
                "click Canvas/View_LeftMenu/editIcon", "wait 0.5");
            Assert.Equal(before + 1, Data.GetCurrentView().references.Count);
            Assert.Contains("tata", View_Main.Instance.container.content.GetComponentsInChildren<Text>().Select(t => t.text));

            AppFixture.Run("click Canvas/View_LeftMenu/editIcon", "wait 0.5");   // select it and delete it
            // Last takes the latest tata cell, so a tata already on the board is not the one
            // deleted.
            var tata = View_Main.Instance.container.content.GetComponentsInChildren<Text>().Last(t => t.text == "tata").transform.parent;
            // Ticks the cell's checkPlace to select it. The delete is confirmed and edit mode is
            // left, which brings the count back.
            Start.CommandConsole.Click(tata.Find("checkPlace").gameObject);
            AppFixture.Run("click Canvas/View_Main/referenceDeleteButton", "wait 0.5", "click Canvas/PopUpYesNo(Clone)/Yes", "wait 0.5",
                "click Canvas/View_LeftMenu/editIcon", "wait 0.5");
            Assert.Equal(before, Data.GetCurrentView().references.Count);
        }

        [Fact]
        public void TheOnlyBookCannotBeDeletedAndSwitchingSaysToAddAnother()
        {
            OpenBoard();
            // Only one book exists here, which the messages below depend on.
            Assert.Single(Data.GetViewsIDs());
            // With a single book, moving right cannot switch books and asks for another book to be
            // added instead.
            AppFixture.Run("click Canvas/View_Main/MoveRight", "wait 0.2");
            Assert.Contains("Dodaj kolejną książkę", AppFixture.Run("tree Canvas"));
            AppFixture.Run("click Canvas/View_Main/ChooseViewCategory", "wait 0.5");
            TapRow("Views");
            // The Views category lists exactly one book row, whose delete button must be refused.
            var row = UnityEngine.Object.FindObjectOfType<PELVIREX.UI.ListController>().GetComponentsInChildren<ListVerticalTextElement>().Single();
            Start.CommandConsole.Click(row.deleteButton.gameObject);
            Assert.Contains("Nie można usunąć ostatniego widoku.", AppFixture.Run("wait 0.5", "tree Canvas/Information(Clone)"));
            AppFixture.Run("click Canvas/Information(Clone)/Accept", "click Canvas/ListController(Clone)/Close");
        }

        /// <summary>Taps the open list's row whose texts include title.</summary>
        static void TapRow(string title)
        {
            // Finds the open ListController in the scene. The assertions after a choice rely on it
            // being gone afterwards.
            var list = UnityEngine.Object.FindObjectOfType<PELVIREX.UI.ListController>();
            // GetComponentInParent climbs from the matching text to the Button that owns it, which
            // is the row to click.
            var row = list.GetComponentsInChildren<Text>().First(t => t.text == title).GetComponentInParent<Button>().gameObject;
            Start.CommandConsole.Click(row);
            AppFixture.Run("wait 0.5");
        }

        [Fact]
        public void SidePanelShowsTheChosenBookAndIsRemembered()
        {
            OpenBoard();
            // TickCount modulo 10000 gives a name unlikely to clash with books from earlier runs.
            // The finally removes the book again.
            var other = Data.AddView("Druga " + Environment.TickCount % 10000);   // the category's second book
            try
            {
                AppFixture.Run("click Canvas/View_Main/helpContainer/OpenClose", "wait 0.5");
                TapRow("Widoki");
                Assert.Contains(other.Name, UnityEngine.Object.FindObjectOfType<PELVIREX.UI.ListController>().GetComponentsInChildren<Text>().Select(t => t.text));
                // Choosing the current book shows its content in the side panel, which must
                // include chcieć.
                TapRow(Data.GetCurrentView().Name);
                Assert.Null(UnityEngine.Object.FindObjectOfType<PELVIREX.UI.ListController>());   // the choice closes the list
                var side = AdditionalContMW.Instance.additionalContainer;
                Assert.True(side.gameObject.activeInHierarchy);
                Assert.Contains("chcieć", side.content.GetComponentsInChildren<Text>().Select(t => t.text));
                // The choice is written to the additionalContainer config file as the view's id,
                // and closing the panel removes it.
                Assert.Contains(Data.CurrentView, File.ReadAllText(Path.Combine(AppFixture.DataDir, "Config", "additionalContainer")));
                AppFixture.Run("click Canvas/View_Main/helpContainer/OpenClose", "wait 0.5");   // closing forgets the choice
                Assert.False(side.gameObject.activeInHierarchy);
                Assert.DoesNotContain(Data.CurrentView, File.ReadAllText(Path.Combine(AppFixture.DataDir, "Config", "additionalContainer")));
            }
            finally { Data.RemoveView(other.StructID); }
        }

        [Fact]
        public void WordTypePanelsAddToTheSentenceAndRememberWhichAreHidden()
        {
            OpenBoard();
            var cascade = View_Main.Instance.cascadeContainers;
            AppFixture.Run("click Canvas/View_Main/cascadeContainers/OpenClose", "wait 1");
            // mama is tapped in the word-type panels, and it lands in the sentence as on the
            // board.
            var mama = cascade.GetComponentsInChildren<Text>().First(t => t.text == "mama").transform.parent.gameObject;
            Start.CommandConsole.Click(mama);
            AppFixture.Run("wait 0.5");
            Assert.Equal("mama", Sentence());
            // Finds the panel button whose text is ludzie. The null check skips buttons without a
            // text child.
            var people = cascade.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<Text>() != null && b.GetComponentInChildren<Text>().text == "ludzie");
            Start.CommandConsole.Click(people.gameObject);
            AppFixture.Run("wait 0.5", "click Canvas/View_Main/cascadeContainers/OpenClose", "wait 0.5");
            // The hidden state is saved in a file whose name ends with the current colour code,
            // with people set to false.
            Assert.Contains("\"people\":false", File.ReadAllText(Path.Combine(AppFixture.DataDir, "Config", "cascade_container" + ColorsController.Instance.ColorCode)));
            Start.CommandConsole.Click(people.gameObject);   // shown again for the other tests
        }

        [Fact]
        public void LongPressOpensTheElementWhichReadsItAndAddsItToTheSentence()
        {
            OpenBoard();
            // OnPointerDown followed by a one-second wait counts as a long press. It speaks ja and
            // opens the element view, which shows the name in capitals.
            string heard = AppFixture.Printed("call Canvas/View_Main/container/Scroll/content/View_MainElement(Clone) OnPointerDown", "wait 1");
            Assert.Contains("[speech] ja", heard);
            Assert.Contains("\"JA\"", AppFixture.Run("tree Canvas/View_OneElement"));
            // AddToExpression in the element view adds ja to the sentence.
            AppFixture.Run("click Canvas/View_OneElement/AddToExpression", "wait 0.5");
            Assert.Equal("ja", Sentence());
        }

        [Fact]
        public void SpeechHasThePolishVoiceAndTellsWhenThereIsNothingOrNoSound()
        {
            OpenBoard();
            Assert.Contains("(pl-PL)", PELVIREX.Settings.GetVariantsObj("voices").GetCurrentVariant());
            // Reading an empty string shows the no-text message instead of speaking.
            SpeakerController.Read("");
            Assert.Contains("Brak tekstu do przeczytania.", AppFixture.Run("tree Canvas"));
            var audio = PELVIREX.Settings.GetVariantsObj("audio");
            // audio at 0 turns the reader off. The message is looked for in both the printed
            // output and the information popup. The finally turns audio back on and dismisses the
            // popup.
            audio.current = 0;
            try { Assert.Contains("Lektor wyłączony", AppFixture.Printed(() => SpeakerController.Read("tak")) + AppFixture.Run("tree Canvas/Information(Clone)")); }
            finally { audio.current = 1; AppFixture.Run("click Canvas/Information(Clone)/Accept"); }
        }

        [Fact]
        public void VolumeAndTempoSettingsSetTheVoice()
        {
            OpenBoard();
            var speaker = UnityEngine.Object.FindObjectOfType<SpeakerController>();
            // The speaking time at the current tempo is the baseline for the slow setting below.
            float normal = SpeakerController.GetSpeakTime("dzień dobry mamo");
            try
            {
                // Volume variant 0 sets the speaker volume to 0.3, and tempo variant 0 makes the
                // same text take longer. The finally restores variants 2 and 1.
                SetVariant("volume", 0);
                SetVariant("readingTempo", 0);
                Assert.Equal(0.3f, speaker.speakerSettings.volume);
                Assert.True(SpeakerController.GetSpeakTime("dzień dobry mamo") > normal);   // slow reading takes longer
            }
            finally
            {
                SetVariant("volume", 2);
                SetVariant("readingTempo", 1);
            }
        }

        /// <summary>A tap on the cell named name in the grid under parent (the board or the place picker).</summary>
        static void TapIn(Transform parent, string name, string part = null)
        {
            // The first Text matching name identifies the cell. part, when given, names a child of
            // the cell, such as checkPlace or editButton, to click instead of the cell.
            var cell = parent.GetComponentsInChildren<Text>().First(t => t.text == name).transform.parent;
            Start.CommandConsole.Click(part == null ? cell.gameObject : cell.Find(part).gameObject);
            AppFixture.Run("wait 0.5");
        }

        static string[] BoardNames()
        {
            // Texts in board order, so Take and FirstOrDefault refer to the leading cells.
            return View_Main.Instance.container.content.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
        }

        /// <summary>The title and the first cell (or the empty-book placeholder) are those of the current book.</summary>
        static void AssertBoardShowsTheCurrentBook()
        {
            // The expected first cell is the first visible entry of the view's catalog 0. It is
            // null for an empty book, and then the board must show no cell and the placeholder
            // must be active.
            var view = Data.GetCurrentView();
            var first = view.ChangeCatalogWithVisibles(0).Cast<PictogramReference>().Select(r => r.GetPictogram().GetName()).FirstOrDefault();
            Assert.Equal(view.Name, View_Main.Instance.viewName.text);
            Assert.Equal(first, BoardNames().FirstOrDefault());
            Assert.Equal(first == null, View_Main.Instance.container.placeholder.activeSelf);
        }

        [Fact]
        public void EditModeSelectsAllAndMovesOrPutsReferencesBeforeAnother()
        {
            OpenBoard();
            var view = Data.GetCurrentView();
            // references[0] is taken as the root whose children are the board. Its list and the
            // food catalog's list are copied so the finally can restore them.
            var root = view.references[0];
            int food = root.Children.First(id => view.references[id].GetPictogram().GetName() == "jeść");
            var savedRoot = root.Children.ToList();
            var savedFood = view.references[food].Children.ToList();
            var board = View_Main.Instance.container.content;
            try
            {
                AppFixture.Run("click Canvas/View_LeftMenu/editIcon", "wait 0.5", "click Canvas/View_Main/SelectAll", "wait 0.2");
                // The edit menu's title shows how many items are selected, so Select all gives the
                // root's child count.
                Assert.Equal(root.Children.Count.ToString(), View_Main.Instance.editMenu.title.text);
                AppFixture.Run("click Canvas/View_Main/SelectAll", "wait 0.2");   // everything selected: a second tap clears
                Assert.Equal("0", View_Main.Instance.editMenu.title.text);

                // Selects ja, moves it, and accepts the jeść catalog as the target. ja leaves the
                // board and becomes the last child of jeść.
                TapIn(board, "ja", "checkPlace");   // move "ja" into the catalog "jeść"
                AppFixture.Run("click Canvas/View_Main/referenceMoveButton", "wait 0.5");
                TapIn(View_PlacePicker.Instance.container.content, "jeść");
                AppFixture.Run("click Canvas/View_PlacePicker/acceptButton", "wait 0.5");
                Assert.DoesNotContain("ja", BoardNames());
                Assert.Equal("ja", view.references[view.references[food].Children.Last()].GetPictogram().GetName());

                // Ordering picks chcieć as the place to put the selected zwroty before, so the
                // board starts with zwroty chcieć.
                TapIn(board, "zwroty", "checkPlace");   // put "zwroty" before "chcieć"
                AppFixture.Run("click Canvas/View_Main/referenceOrderButton", "wait 0.5");
                TapIn(View_PlacePicker.Instance.container.content, "chcieć");
                Assert.Equal(new[] { "zwroty", "chcieć" }, BoardNames().Take(2));
                AppFixture.Run("click Canvas/View_LeftMenu/editIcon", "wait 0.5");
            }
            finally
            {
                // The saved children are put back in place instead of new lists being assigned, so
                // any other holder of these lists sees the restored order.
                root.Children.Clear();
                root.Children.AddRange(savedRoot);
                view.references[food].Children.Clear();
                view.references[food].Children.AddRange(savedFood);
                view.SaveNow();   // at once: the next test reloads the scene, which reads the book from its file
            }
        }

        [Fact]
        public void BooksAreAddedInACategorySwitchedRenamedAndDeleted()
        {
            OpenBoard();
            // The current book is remembered so the finally can switch back. id stays null until
            // the new book exists, which is what guards the cleanup.
            string first = Data.CurrentView, name = "Książka " + Environment.TickCount % 10000, id = null;
            try
            {
                AppFixture.Run("click Canvas/View_Main/ChooseViewCategory", "wait 0.5");
                TapRow("Kontrakty");
                AppFixture.Run("click Canvas/ListController(Clone)/addButton", "wait 0.5", "type Canvas/PopUpText(Clone)/iField " + name,
                    "click Canvas/PopUpText(Clone)/Accept", "wait 0.5");
                // The new book is found by its unique name, and its id must be listed under the
                // Kontrakty category.
                id = Data.GetViewsIDs().Single(v => Data.GetView(v).Name == name);
                Assert.Contains(id, Data.customData.viewsCategories["Kontrakty"]);
                // Adding a book with the same name again is refused as already existing.
                Assert.Contains("już istnieje", AppFixture.Run("click Canvas/ListController(Clone)/addButton", "wait 0.5",
                    "type Canvas/PopUpText(Clone)/iField " + name, "click Canvas/PopUpText(Clone)/Accept", "wait 0.5", "tree Canvas/Information(Clone)"));
                AppFixture.Run("click Canvas/Information(Clone)/Accept");

                TapRow(name);   // the new, empty book is shown; the arrows go to another one and back
                Assert.Equal(id, Data.CurrentView);
                AssertBoardShowsTheCurrentBook();
                // MoveRight switches to another book and MoveLeft returns. Each time the title and
                // first cell must belong to the book now current.
                AppFixture.Run("click Canvas/View_Main/MoveRight", "wait 0.5");
                Assert.NotEqual(id, Data.CurrentView);
                AssertBoardShowsTheCurrentBook();
                AppFixture.Run("click Canvas/View_Main/MoveLeft", "wait 0.5");
                Assert.Equal(id, Data.CurrentView);

                AppFixture.Run("click Canvas/View_Main/ChooseViewCategory", "wait 0.5");
                TapRow("Kontrakty");
                // editButton on the book's row opens the rename popup. The new name appears as the
                // board title and in the book's file.
                TapIn(UnityEngine.Object.FindObjectOfType<PELVIREX.UI.ListController>().transform, name, "editButton");
                AppFixture.Run("type Canvas/PopUpText(Clone)/iField Nowa " + name, "click Canvas/PopUpText(Clone)/Accept", "wait 1.5");
                Assert.Equal("Nowa " + name, View_Main.Instance.viewName.text);
                Assert.Contains("Nowa " + name, File.ReadAllText(Data.GetView(id).StructPath));

                AppFixture.Run("click Canvas/View_Main/ChooseViewCategory", "wait 0.5");   // deleting the book shown, with several left
                TapRow("Kontrakty");
                TapIn(UnityEngine.Object.FindObjectOfType<PELVIREX.UI.ListController>().transform, "Nowa " + name, "deleteButton");
                // The path is read before the deletion, because GetView has nothing to give once
                // the book is removed.
                string path = Data.GetView(id).StructPath;
                AppFixture.Run("click Canvas/PopUpYesNo(Clone)/Yes", "wait 0.5");
                Assert.False(Data.ContainsView(id) || File.Exists(path));
                AssertBoardShowsTheCurrentBook();
            }
            finally
            {
                // Removes the book only if the test stopped before deleting it, then restores the
                // book that was current at the start.
                if (id != null && Data.ContainsView(id)) Data.RemoveView(id);
                Data.SetView(first);
            }
        }
    }
}
