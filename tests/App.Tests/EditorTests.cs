/*
 * Tests of making and editing own pictograms: the new-pictogram choices, the image files stored
 * for each size, the word editor, the layer composer, the painter and the colour mode. Most tests
 * open the book in edit mode, pick a choice and name the new pictogram. They then check Data, the
 * files under the app's data folder, or the tree text returned by AppFixture.Run. The constructor
 * records the existing custom pictogram ids and empties the fake device's gallery and camera
 * folders, so a test's planted picture is the only one there. Dispose deletes whatever pictograms
 * the test added, because the limit on own symbols counts across all tests. The painter tests call
 * its sheet handlers directly while moving a virtual mouse, and they read pixels from its texture.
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
    /// <summary>Creating and editing pictograms: the new-pictogram choices, the editor, the image files, composer and painter.</summary>
    public class EditorTests : IDisposable
    {
        /// <summary>
        /// Custom pictogram ids present before the test, compared against in Dispose and in the
        /// assertions.
        /// </summary>
        readonly HashSet<int> customBefore;

        /// <summary>
        /// xUnit creates a new instance for every test, so this setup and Dispose run around each
        /// one.
        /// </summary>
        public EditorTests()
        {
            AppFixture.EnterApp();
            customBefore = new HashSet<int>(Data.customData.customPictograms.Keys);
            foreach (var folder in new[] { "gallery", "camera" })
            {
                string dir = Path.Combine(AppFixture.DeviceDir, folder);
                // Old pictures are deleted, so the picture a test writes with DevicePicture is the
                // only and newest one in the folder.
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        /// <summary>The pictograms a test made are removed again (the limit of own symbols is shared by all tests).</summary>
        public void Dispose()
        {
            // ToList copies the new ids first, because removing pictograms changes the dictionary
            // being enumerated.
            foreach (int id in Data.customData.customPictograms.Keys.Except(customBefore).ToList())
                Data.RemovePictogram(id);
            Data.customData.SaveNow();
        }

        static Pictogram Made(string name)
        {
            // Single throws when no pictogram or several have the name, so the tests add a
            // tick-based suffix to the names they create.
            return Data.pictograms.Values.Single(p => p.GetName() == name);
        }

        /// <summary>A picture of w x h in the device's gallery or camera folder (the newest one there).</summary>
        static void DevicePicture(string folder, int w, int h)
        {
            string dir = Path.Combine(AppFixture.DeviceDir, folder);
            Directory.CreateDirectory(dir);
            var tex = new Texture2D(w, h);
            // Every pixel gets the same opaque colour; only the size matters to the tests that
            // read it back.
            var pixels = Enumerable.Repeat(new Color32(200, 30, 30, 255), w * h).ToArray();
            tex.SetPixels32(pixels);
            // A GUID file name keeps two pictures in the same folder from overwriting each other.
            File.WriteAllBytes(Path.Combine(dir, Guid.NewGuid().ToString("N") + ".png"), tex.EncodeToPNG());
        }

        /// <summary>The book in edit mode with the new-pictogram choices open.</summary>
        static void OpenNewPictogram()
        {
            string seen = AppFixture.Run("click Canvas/View_Menu/ShowBook", "wait 1", "click Canvas/View_LeftMenu/editIcon", "wait 0.5",
                "click Canvas/View_Book/addNew", "wait 0.5");
            // The output is checked for errors, so a failed step fails the test here and not at a
            // later, less clear assertion.
            Assert.DoesNotContain("error:", seen);
        }

        static string NameIt(string choice, string name)
        {
            // Picks a choice, types the name into the text pop-up and accepts it, then waits two
            // seconds for the pictogram to be made; the output is returned for tests that check
            // messages.
            return AppFixture.Run("click Canvas/View_NewPictogramType/" + choice, "wait 0.5",
                "type Canvas/PopUpText(Clone)/iField " + name, "click Canvas/PopUpText(Clone)/Accept", "wait 2");
        }

        /// <summary>A tap on the row of an open list (rows share one object name) by its title.</summary>
        static void ClickRow(string title)
        {
            // Rows of all root objects are searched, and Last takes the final row with that title
            // in root and hierarchy order.
            var row = StandIn.RootObjects().SelectMany(r => r.GetComponentsInChildren<ListVerticalTextElement>())
                .Last(e => e.title.text == title);
            // The row is clicked through the command console with its object, since a path cannot
            // tell rows with the same name apart.
            Start.CommandConsole.Click(row.gameObject);
            AppFixture.Run("wait 0.5");
        }

        static string[] ImageFiles(Pictogram p)
        {
            // Only files that exist are returned, so a missing size shows up as a shorter array.
            return ImageUtility.ImageSizesPaths.Select(size => Path.Combine(AppFixture.DataDir, "CustomImages", size, p.image))
                .Where(File.Exists).ToArray();
        }

        [Fact]
        public void ANewPictogramFromTheGalleryIsStoredAtEverySizeAndShownInTheBook()
        {
            DevicePicture("gallery", 1200, 900);
            OpenNewPictogram();
            // The suffix is TickCount modulo 10000, so the name is most likely unique among
            // pictograms made earlier in the run.
            string name = "kot" + Environment.TickCount % 10000;
            NameIt("AddFromGallery", name);
            var made = Made(name);
            string[] files = ImageFiles(made);
            // One stored image must exist for every size folder.
            Assert.Equal(ImageUtility.ImageSizesPaths.Length, files.Length);
            var jpeg = File.ReadAllBytes(files[0]);
            // FF D8 is the JPEG start-of-image marker, so the stored files are JPEG even though
            // the source is a PNG.
            Assert.True(jpeg[0] == 0xFF && jpeg[1] == 0xD8);
            var tex = new Texture2D(2, 2);
            tex.LoadImage(File.ReadAllBytes(files.Single(f => f.Contains("/400/"))));
            // The 1200 by 900 source is scaled to 400 by 300 in the 400 folder, keeping its 4:3
            // proportions.
            Assert.Equal(new[] { 400, 300 }, new[] { tex.width, tex.height });
            Assert.Contains("\"" + name + "\"", AppFixture.Run("tree Canvas/View_Book/container"));
        }

        [Fact]
        public void DuplicatingAPickedPictogramAddsItsCopyToTheBook()
        {
            OpenNewPictogram();
            // The second pick element is chosen, and Complete makes the duplicate.
            string tree = AppFixture.Run("click Canvas/View_NewPictogramType/Duplicate", "wait 0.5",
                "click Canvas/View_PickElements/container/Scroll/content/PickElement(Clone)[1]", "click Canvas/View_PickElements/Complete", "wait 1",
                "tree Canvas/View_Book/container");
            // Single checks that duplicating adds exactly one custom pictogram.
            var copy = Assert.Single(Data.customData.customPictograms.Keys.Except(customBefore));
            Assert.Equal("chcieć", Data.pictograms[copy].GetName());
            // Splitting on the quoted name gives one more part than it has occurrences, so 2 means
            // the original and its copy are both in the book.
            Assert.Equal(2, tree.Split("\"chcieć\"").Length - 1);
        }

        [Fact]
        public void PickedSuggestionsAreSaved()
        {
            OpenNewPictogram();
            string name = "pic" + Environment.TickCount % 10000;
            NameIt("AddMyPictogram", name);
            AppFixture.Run("click Canvas/View_EditElement/AddSugestions", "wait 0.5",
                "click Canvas/View_PickElements/container/Scroll/content/PickElement(Clone)[1]", "click Canvas/View_PickElements/Complete", "wait 0.5");
            // The saved suggestions file must contain an entry with the new pictogram's id.
            Assert.Contains("\"ID\":" + Made(name).id + ",", File.ReadAllText(Path.Combine(AppFixture.DataDir, "CONFIG", "suggestions.cfg")));
        }

        [Fact]
        public void TheChildrenListOffersNoDelete()
        {
            string children = AppFixture.Run("click Canvas/View_Menu/ShowBook", "wait 1", "click Canvas/View_LeftMenu/editIcon", "wait 0.5",
                "click Canvas/View_Book/container/Scroll/content/BookElement(Clone)[3]/checkPlace", "click Canvas/View_Book/editButton", "wait 0.5",
                "click Canvas/View_EditElement/ShowChildrens", "wait 0.5", "tree Canvas/ListController(Clone)");   // "jeść"
            Assert.Contains("\"jabłko\"", children);
            // The list of children must show no delete button.
            Assert.DoesNotContain("deleteButton", children);
        }

        [Fact]
        public void ACancelledDuplicatePickLeavesTheBackButtonClosingTheChoices()
        {
            OpenNewPictogram();
            // The pick is declined, and then Escape is pressed with the choices still showing.
            AppFixture.Run("click Canvas/View_NewPictogramType/Duplicate", "wait 0.5", "click Canvas/View_PickElements/Decline", "wait 0.5", "key Escape", "wait 0.5");
            // Escape must close the choices and leave the book showing.
            Assert.False(View_NewPictogramType.Instance.gameObject.activeSelf);
            Assert.True(View_Book.Instance.gameObject.activeSelf);
        }

        [Fact]
        public void ACancelledPickRemovesThePlaceholderPictogram()
        {
            OpenNewPictogram();
            // The camera folder was emptied in the constructor, so loading the picture fails and
            // the name's output is joined with the full canvas tree.
            string tree = NameIt("AddFromCamera", "pusty") + AppFixture.Run("tree Canvas");
            Assert.Contains("Nie udało się wczytać obrazu.", tree);
            Assert.DoesNotContain(Data.pictograms.Values, p => p.GetName() == "pusty");
            // Cancelling removes the placeholder, so the count of custom pictograms is back to
            // what it was before the test.
            Assert.Equal(customBefore.Count, Data.customData.customPictograms.Count);
        }

        [Fact]
        public void TheEleventhOwnPictogramIsRefused()
        {
            while (Data.CanCreate()) Data.AddPictogram(0);
            // The loop fills the own-symbol limit directly through Data; Dispose removes those
            // pictograms again.
            OpenNewPictogram();
            foreach (var choice in new[] { "AddFromGallery", "AddFromCamera", "AddMyPictogram", "Duplicate" })
            {
                // Every choice must show the limit message instead of the text pop-up for a name.
                string tree = AppFixture.Run("click Canvas/View_NewPictogramType/" + choice, "wait 0.5", "tree Canvas");
                Assert.Contains("Osigąnięto limit własnych symboli.", tree);
                Assert.DoesNotContain("PopUpText(Clone)", tree);
                // The information pop-up is dismissed so the next choice can be clicked.
                AppFixture.Run("click Canvas/Information(Clone)/Accept", "wait 0.5");
            }
        }

        [Fact]
        public void TheEditorSavesTheWordTypeFormsSynonymsAndDuplicates()
        {
            OpenNewPictogram();
            string name = "biec" + Environment.TickCount % 10000;
            NameIt("AddMyPictogram", name);
            AppFixture.Run("click Canvas/View_EditElement/EnableEditor", "wait 0.5", "click Canvas/View_EditElement/editorGO/editor/ChangePictogramType", "wait 0.5");
            // Picking this row changes the word type; the test later expects type 2.
            ClickRow("Czasownik");
            AppFixture.Run("type Canvas/View_EditElement/editorGO/editor/verbPanel/verb1 biegnę",
                "type Canvas/View_EditElement/editorGO/editor/verbPanel/verb2 biegniesz", "click Canvas/View_EditElement/editorGO/editor/SaveVerbs",
                "click Canvas/View_EditElement/AddSynonym", "wait 0.5", "click Canvas/ListController(Clone)/addButton", "wait 0.5",
                "type Canvas/PopUpText(Clone)/iField pędzić", "click Canvas/PopUpText(Clone)/Accept", "wait 0.5");
            // The synonym count label must show the one added synonym.
            Assert.Contains("synonimsText \"1 Synonimy\"", AppFixture.Run("tree Canvas/View_EditElement"));
            // EditDuplicate makes a copy named "Nowy " plus the name; the assertions below expect
            // the copy to keep the forms.
            AppFixture.Run("click Canvas/ListController(Clone)/Close", "click Canvas/View_EditElement/EditDuplicate", "wait 1");

            AppFixture.EnterApp();   // read back after a reload
            var word = Made(name);
            // After EnterApp reloads, the type, both verb forms and the synonym are read back from
            // the saved data.
            Assert.Equal(2, word.type);
            Assert.Equal("biegnę", word.GetConjugation(1));
            Assert.Equal("biegniesz", word.GetConjugation(2));
            Assert.Equal(new List<string> { "pędzić" }, word.GetSynonyms());
            var copy = Made("Nowy " + name);
            Assert.Equal("biegnę", copy.GetConjugation(1));
        }
            /// <summary>
            /// Path prefix of the composer's objects; the names after it are its buttons and
            /// fields.
            /// </summary>
            const string Composer = "Canvas/PictogramComposer/";

        static int[] LayerWidths()
        {
            // Width of each layer's sprite texture, in layer order, which tells the layers apart
            // by their source picture.
            return PictogramComposer.self.layers.Select(l => l.GetComponent<UnityEngine.UI.Image>().sprite.texture.width).ToArray();
        }

        [Fact]
        public void ASynonymAddedToABuiltInPictogramCanBeRemovedAgain()
        {
            // The first built-in pictogram is taken: positive id and not custom.
            var word = Data.pictograms.Values.First(p => p.id > 0 && !p.IsCustom());
            word.AddSynonym("zapas");
            Assert.True(word.RemoveSynonym("zapas"));
            // The && short-circuit avoids indexing changes when there is no change entry; either
            // no entry or an entry without the synonym passes.
            Assert.False(Data.customData.changes.ContainsKey(word.id) && Data.customData.changes[word.id].Synonyms.Contains("zapas"));
        }

        [Fact]
        public void ClosingTheNewPictogramChoicesOrTheEditorReturnsToTheBook()
        {
            OpenNewPictogram();
            AppFixture.Run("click Canvas/View_NewPictogramType/Close", "wait 0.5");
            Assert.True(View_Book.Instance.gameObject.activeSelf);
            // The book goes back into edit mode and its first element is marked and edited, which
            // hides the book.
            AppFixture.Run("click Canvas/View_LeftMenu/editIcon", "wait 0.5",
                "click Canvas/View_Book/container/Scroll/content/BookElement(Clone)[1]/checkPlace", "click Canvas/View_Book/editButton", "wait 0.5");
            Assert.False(View_Book.Instance.gameObject.activeSelf);
            AppFixture.Run("click Canvas/View_EditElement/Close", "wait 0.5");
            Assert.True(View_Book.Instance.gameObject.activeSelf && View_Book.Instance.inEditMode);   // back as it was left
        }

        [Fact]
        public void TheComposerLayersPicturesAndStoresTheMergedImageUnderItsNewName()
        {
            DevicePicture("gallery", 600, 400);
            DevicePicture("camera", 64, 48);
            OpenNewPictogram();
            string name = "dom" + Environment.TickCount % 10000;
            NameIt("AddMyPictogram", name);
            AppFixture.Run("click " + Composer + "GetImageFromGallery", "wait 0.5", "click Canvas/PictogramCrop/Accept", "wait 0.5",
                "click " + Composer + "GetImageFromCamera", "wait 0.5", "click Canvas/PictogramCrop/Accept", "wait 0.5");
            // The gallery picture is 600 wide and the camera picture 64, so the widths show the
            // layer order.
            Assert.Equal(new[] { 600, 64 }, LayerWidths());
            AppFixture.Run("click " + Composer + "layerListContent/layerListElementPrefab(Clone)/downBtn", "wait 0.5");   // the top row: the camera's
            // Moving the row down swaps the two layers.
            Assert.Equal(new[] { 64, 600 }, LayerWidths());
            AppFixture.Run("click " + Composer + "layerListContent/layerListElementPrefab(Clone)/Delete", "wait 0.5",
                "click Canvas/PopUpYesNo(Clone)/Yes", "wait 0.5");
            // Deleting asks for confirmation; after Yes only the 64-wide layer is left, so the
            // first row addressed by the path was the 600-wide layer's.
            Assert.Equal(new[] { 64 }, LayerWidths());
            AppFixture.Run("call Canvas/PictogramComposer Rotate true", "call Canvas/PictogramComposer Flip false",
                "click " + Composer + "RenderCurrent", "wait 1");
            // Rendering merges the rotated and flipped layer into the picture and clears the layer
            // list.
            Assert.Empty(PictogramComposer.self.layers);
            // Changing the name field and accepting asks for confirmation before the change is
            // stored.
            string question = AppFixture.Run("type " + Composer + "nameField " + name + "x", "click " + Composer + "Accept", "wait 0.5", "tree Canvas/PopUpYesNo(Clone)");
            Assert.Contains("Czy zatwierdzić zmiany?", question);
            AppFixture.Run("click Canvas/PopUpYesNo(Clone)/Yes", "wait 2");
            Assert.False(PictogramComposer.self.gameObject.activeSelf);
            // The merged image is stored at every size under the new name with its "x" suffix.
            Assert.Equal(ImageUtility.ImageSizesPaths.Length, ImageFiles(Made(name + "x")).Length);
        }

        [Fact]
        public void CancellingAChangedCompositionAsksFirstAndKeepsThePictogramWithoutImage()
        {
            DevicePicture("gallery", 300, 300);
            OpenNewPictogram();
            string name = "las" + Environment.TickCount % 10000;
            NameIt("AddMyPictogram", name);
            AppFixture.Run("click " + Composer + "GetImageFromGallery", "wait 0.5", "click Canvas/PictogramCrop/Accept", "wait 0.5");
            // Answering No to the cancel question keeps the composer open with its changes.
            AppFixture.Run("click " + Composer + "Cancel", "wait 0.5", "click Canvas/PopUpYesNo(Clone)/No", "wait 0.5");
            Assert.True(PictogramComposer.self.gameObject.activeSelf);
            AppFixture.Run("click " + Composer + "Cancel", "wait 0.5", "click Canvas/PopUpYesNo(Clone)/Yes", "wait 1");
            Assert.False(PictogramComposer.self.gameObject.activeSelf);
            // After Yes the composer closes and the new pictogram keeps no image.
            Assert.True(string.IsNullOrEmpty(Made(name).image));
        }

        /// <summary>A stroke over the painter's sheet as its EventTrigger passes it on: down at from, drag to to, up.</summary>
        static void Stroke(Vector2 from, Vector2 to)
        {
            var sheet = Painter.self.painterSheet;
            VirtualMouse.Position = from;
            // Tools are enabled and the virtual mouse is moved before each handler, because the
            // handlers read the pointer position.
            sheet.EnableTools();
            sheet.OnMouseDown();
            VirtualMouse.Position = to;
            sheet.OnMouseDrag();
            sheet.OnMouseUp();
            // A short wait gives the app a frame to process the stroke before pixels are read.
            AppFixture.Run("wait 0.2");
        }

        /// <summary>The screen point at (fx, fy) of the painter's sheet (0..1 from its lower-left corner).</summary>
        static Vector2 OnSheet(float fx, float fy)
        {
            var corners = new Vector3[4];
            Painter.self.sheet.GetComponent<RectTransform>().GetWorldCorners(corners);
            // GetWorldCorners lists bottom-left first and top-right third, so fx and fy
            // interpolate between them; for example (0.5, 0.9) is halfway across and nine tenths
            // of the way up.
            return new Vector2(Mathf.Lerp(corners[0].x, corners[2].x, fx), Mathf.Lerp(corners[0].y, corners[2].y, fy));
        }

        [Fact]
        public void ThePainterDrawsInThePickedColourFillsUndoesAndHandsBackThePicture()
        {
            Texture2D result = null;
            // The callback stores the texture that Accept hands back, so the test can read its
            // pixels at the end.
            Painter.Open(100, 100, t => result = t);
            AppFixture.Run("wait 0.5", "click Canvas/Painter/root/brushSize", "wait 0.5");
            ClickRow("Gruby 25px");
            // The row shows 25 px as the brush size, and then the pen tool is chosen.
            Assert.Contains("sizeTxt \"25 px\"", AppFixture.Run("click Canvas/Painter/root/Pen", "tree Canvas/Painter"));
            AppFixture.Run("click Canvas/Painter/root/ColorChange", "wait 0.5", "type Canvas/ColorPicker(Clone)/rField 255",
                "type Canvas/ColorPicker(Clone)/gField 0", "type Canvas/ColorPicker(Clone)/bField 0", "click Canvas/ColorPicker(Clone)/Done", "wait 0.5");
            Stroke(OnSheet(0f, 0.5f), OnSheet(0.999f, 0.5f));   // a line across the whole sheet
            Func<int, int, Color> at = (x, y) => Painter.self.tex.GetPixel(x, y);
            // On a 100 by 100 texture the horizontal line at half height covers pixel (50, 50).
            Assert.Equal(Color.red, at(50, 50));
            AppFixture.Run("click Canvas/Painter/root/Undo");
            // Undo clears the line back to the white background.
            Assert.Equal(Color.white, at(50, 50));
            // Redo restores the line before Fill is chosen, so the fill has a border to stop at.
            AppFixture.Run("click Canvas/Painter/root/Redo", "click Canvas/Painter/root/Fill");
            Stroke(OnSheet(0.5f, 0.9f), OnSheet(0.5f, 0.9f));   // fills the upper half, bounded by the line
            AppFixture.Run("wait 1");   // the fill runs in the background
            Assert.Equal(Color.red, at(50, 90));
            Assert.Equal(Color.white, at(50, 10));
            AppFixture.Run("click Canvas/Painter/root/Accept", "wait 0.5");
            Assert.NotNull(result);
            Assert.Equal(Color.red, result.GetPixel(50, 90));
            Assert.False(Painter.self.root.activeSelf);
        }

        [Fact]
        public void ADrawnLineWaitsOnTheSheetUntilAcceptedAndIsThenMergedIntoThePicture()
        {
            Texture2D result = null;
            Painter.Open(100, 100, t => result = t);
            const string Sheet = "Canvas/Painter/root/workspace/sheet";
            // Printed collects the printed output, which is checked for errors at the end; the
            // line is dragged from the sheet to its ShRU child.
            string printed = AppFixture.Printed("wait 0.5", "click Canvas/Painter/root/Line", "drag " + Sheet + " " + Sheet + "/ShRU", "wait 0.5");
            var line = Painter.self.sheet.GetComponentsInChildren<PainterLine>().Single();   // the drawn copy; the tool's own is hidden
            var sheet = Painter.self.sheet.transform;
            // The line's width must equal the distance between the two drag points.
            Assert.Equal(Vector2.Distance(sheet.position, sheet.Find("ShRU").position), line.obj.sizeDelta.x, 0);
            Assert.True(Painter.self.layerAcceptBtn.activeSelf);
            printed += AppFixture.Printed("click Canvas/Painter/root/layerAcceptBtn", "wait 0.5", "click Canvas/Painter/root/Accept", "wait 0.5");
            // After the layer is accepted the drawn line is merged into the picture, so only the
            // tool's own line object remains.
            Assert.Empty(Painter.self.sheet.GetComponentsInChildren<PainterLine>(true).Where(l => l != Painter.self.line));
            Assert.NotNull(result);
            Assert.DoesNotContain("error", printed);
        }

        [Fact]
        public void EveryFillComesBackWithItsColour()
        {
            // A small 20 by 20 texture keeps each fill quick.
            Painter.Open(20, 20, t => { });
            AppFixture.Run("wait 0.5", "click Canvas/Painter/root/Fill");
            for (int i = 0; i < 5; i++)   // the worker's end comes back in a later frame, never before the fill's callback is stored
            {
                AppFixture.Run("click Canvas/Painter/root/workspace/sheet");
                // Polls at most 30 times at a tenth of a second each for the corner pixel to turn
                // black; the assertion after it fails if it never does.
                for (int w = 0; w < 30 && Painter.self.tex.GetPixel(0, 0) != Color.black; w++) AppFixture.Run("wait 0.1");
                Assert.Equal(Color.black, Painter.self.tex.GetPixel(0, 0));
                // Undo clears the fill, so the next round fills a white sheet again.
                AppFixture.Run("click Canvas/Painter/root/Undo");
            }
            AppFixture.Run("click Canvas/Painter/root/Accept", "wait 0.5");
        }

        [Fact]
        public void TheColourPickerOpensWithItsMarkerOnTheCurrentColour()
        {
            Painter.Open(20, 20, t => { });
            const string Picker = "Canvas/ColorPicker(Clone)/";
            AppFixture.Run("wait 0.5", "click Canvas/Painter/root/ColorChange", "wait 0.5", "type " + Picker + "rField 0",
                "type " + Picker + "gField 255", "type " + Picker + "bField 0", "click " + Picker + "Done", "wait 0.5",
                "click Canvas/Painter/root/ColorChange", "wait 0.5");
            var point = UnityEngine.Object.FindObjectOfType<ColorPicker>().point;
            // With the colour set to pure green, the marker's x position is read when the picker
            // is opened again.
            Assert.True(point.anchoredPosition.x > 0);   // green lies a third across the plane, not at its corner
            AppFixture.Run("click " + Picker + "Done", "wait 0.5");
            Painter.Close();
        }

            static void ChoosePictogramColours(string variant)
        {
            // The settings are reached from the home menu, and the colour setting's list is opened
            // through its OpenList child.
            AppFixture.Run("click Canvas/View_LeftMenu/GoHome", "wait 0.5", "click Canvas/View_Menu/GoToSettings", "wait 1");
            // The dropdown is found by its label text, because several settings share the same
            // component.
            var set = StandIn.RootObjects().SelectMany(r => r.GetComponentsInChildren<DropdownSet>())
                .First(d => d.nameText.text == "Kolory piktogramów");
            Start.CommandConsole.Click(set.transform.Find("OpenList").gameObject);
            AppFixture.Run("wait 0.5");
            ClickRow(variant);
            AppFixture.Run("click Canvas/View_LeftMenu/GoHome", "wait 0.5");
        }

        [Fact]
        public void TheBlackAndWhiteModeReMaterialsTheServerPictogramsOfTheCells()
        {
            try
            {
                // Black-and-white must set ImageOverrideMode.Black35White, which the next
                // assertion checks.
                ChoosePictogramColours("czarno-białe");
                Assert.Equal(ImageOverrideMode.Black35White, ImageUtility.GetColorMode());
                AppFixture.Run("click Canvas/View_Menu/SentenceMaker", "wait 1");
                // Each cell's child named "image" is collected; Single throws if a cell has more
                // than one.
                var images = StandIn.RootObjects().SelectMany(r => r.GetComponentsInChildren<View_MainElement>())
                    .Select(e => e.GetComponentsInChildren<UnityEngine.UI.Image>().Single(i => i.name == "image")).ToList();
                Assert.NotEmpty(images);
                Assert.All(images, i => Assert.Equal(Color.black, i.color));
                Assert.All(images, i => Assert.NotNull(i.GetComponent<UnityEngine.UI.Outline>()));
            }
            finally { ChoosePictogramColours("normalne"); }
            // Inactive cells are included too, so no outline is left behind on any cell after
            // switching back.
            Assert.All(StandIn.RootObjects().SelectMany(r => r.GetComponentsInChildren<View_MainElement>(true)),
                e => Assert.Null(e.GetComponentInChildren<UnityEngine.UI.Outline>()));
        }
    }
}
