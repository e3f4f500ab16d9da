/*
 * Checks the pictogram book and the pickers built on its grid by driving the running app through
 * console commands and reading results from Data, the shown grid and saved files. Names and Cell
 * read the grid's active Text components, so they see only what the current page or category
 * shows; Tap clicks and then waits, so spoken names reach the printed output. Tests that need
 * special grid settings write GridsConfig/bookGrid before opening the book and delete it
 * afterwards. Tests that add pictograms remove them again in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELVIREX;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace App.Tests
{
    /// <summary>Issue 6: pictogram data, the pictogram book, its grid and the pickers.</summary>
    public class BookTests
    {
        /// <summary>
        /// Console path of the book screen; its search field, edit buttons, grid and placeholder
        /// sit under it.
        /// </summary>
        const string Book = "Canvas/View_Book";

        /// <summary>The shown cell of a grid whose text is name.</summary>
        static GameObject Cell(GridContainer grid, string name)
        {
            // A cell is the parent of its label; First throws when no shown label has the name, so
            // a missing pictogram fails the test here.
            return grid.content.GetComponentsInChildren<Text>().First(t => t.text == name).transform.parent.gameObject;
        }

        static string[] Names(GridContainer grid)
        {
            // GetComponentsInChildren skips inactive labels by default, so hidden cells are not
            // listed.
            return grid.content.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
        }

        /// <summary>A tap on the object; returns what was printed, speech included.</summary>
        static string Tap(GameObject go)
        {
            // The 0.5 s wait lets speech started by the tap print before the output is collected.
            return AppFixture.Printed(() => { Start.CommandConsole.Click(go); AppFixture.Run("wait 0.5"); });
        }

        static void OpenBook()
        {
            AppFixture.EnterApp();
            AppFixture.Run("click Canvas/View_Menu/ShowBook", "wait 0.5");
        }

        [Fact]
        public void CustomPictogramIsSavedAndReadBackOnTheNextStart()
        {
            AppFixture.EnterApp();
            // Six hex digits of a Guid keep the name unique, so the search below finds only this
            // pictogram.
            string name = "kot" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // The returned id is the new entry's key in Data.pictograms and is used for naming,
            // checking and removing it.
            int id = Data.AddPictogram(0);
            try
            {
                Data.pictograms[id].SetName(name);
                Data.Save();
                // The file is read only after 1.5 s of app time, which gives the save time to
                // reach the disk.
                AppFixture.Run("wait 1.5");
                Assert.Contains(name, File.ReadAllText(Path.Combine(AppFixture.DataDir, "CustomAppStruct", "data")));

                // Reloading the scene reads the data again as on a new start.
                Config_CYRORIX.ReloadScene();
                AppFixture.Run("wait 2", "click Canvas/View_Menu/ShowBook", "wait 0.5", "type " + Book + "/searchInput " + name, "wait 0.5");
                // After the reload the id still names a custom pictogram, and searching its name
                // shows only that pictogram.
                Assert.True(Data.IsCustom(id));
                Assert.Equal(new[] { name }, Names(View_Book.Instance.container));
            }
            finally   // the own pictogram goes again: their number is limited for all tests
            {
                Data.RemovePictogram(id);
                // SaveNow writes the removal at once, so the file keeps no leftover pictogram for
                // later tests.
                Data.customData.SaveNow();
            }
        }

        [Fact]
        public void BookOpensCategoriesGoesBackAndReadsNamesInTheFlatList()
        {
            OpenBook();
            var grid = View_Book.Instance.container;
            // A search at the category level shows only the matching category.
            AppFixture.Run("type " + Book + "/searchInput pić", "wait 0.5");
            Assert.Equal(new[] { "pić" }, Names(grid));
            // Tapping a category opens it and shows its three pictograms in stored order.
            Tap(Cell(grid, "pić"));
            Assert.Equal(new[] { "woda", "sok", "mleko" }, Names(grid));
            // The back button returns to the top level, where other categories such as zwroty are
            // shown again.
            AppFixture.Run("click " + Book + "/container/backBtn", "wait 0.5");
            Assert.Contains("zwroty", Names(grid));

            Tap(Cell(grid, "ja"));   // a category without pictograms shows its placeholder
            Assert.Empty(Names(grid));
            // The placeholder shows the category's name in bold capitals.
            Assert.Contains("<b>JA</b>", AppFixture.Run("tree " + Book + "/containerPlaceholder"));

            // allButton switches to the flat list of all pictograms, where a tap speaks the
            // pictogram's name.
            AppFixture.Run("click " + Book + "/allButton", "type " + Book + "/searchInput mleko", "wait 0.5");
            Assert.Contains("[speech] mleko", Tap(Cell(grid, "mleko")));
        }

        [Fact]
        public void EditModeDuplicatesMovesAndDeletesOnlyCustomPictograms()
        {
            OpenBook();
            var grid = View_Book.Instance.container;
            // The count taken before must grow by exactly one, the duplicate.
            int before = Data.pictograms.Count;
            // Adds a duplicate of the built-in mleko by way of addNew, the Duplicate type, a
            // search in the picker and the first element found, then clicks the edit icon once
            // more.
            AppFixture.Run("click Canvas/View_LeftMenu/editIcon", "wait 0.5", "click " + Book + "/addNew", "wait 0.5",
                "click Canvas/View_NewPictogramType/Duplicate", "wait 0.5", "type Canvas/View_PickElements/searchInput mleko", "wait 0.5",
                "click Canvas/View_PickElements/container/Scroll/content/PickElement(Clone)", "click Canvas/View_PickElements/Complete", "wait 1",
                "click Canvas/View_LeftMenu/editIcon", "wait 0.5");
            // Single throws unless exactly one custom pictogram named mleko has 0 among its
            // parents, which picks out the copy.
            int copy = Data.pictograms.Keys.Single(k => Data.IsCustom(k) && Data.pictograms[k].GetName() == "mleko" && Data.pictograms[k].Parents.Contains(0));
            Assert.Equal(before + 1, Data.pictograms.Count);

            // move the copy into "pić": the place picker opens the folder, accept takes it
            Tap(Cell(grid, "mleko").transform.Find("checkPlace").gameObject);
            AppFixture.Run("click " + Book + "/moveButton", "wait 0.5");
            // Tapping a category in the place picker opens it rather than choosing it; Accept then
            // moves the selection into the open folder.
            Tap(Cell(View_PlacePicker.Instance.container, "pić"));
            AppFixture.Run("click Canvas/View_PlacePicker/acceptButton", "wait 0.5");
            int pic = Data.pictograms.Keys.First(k => Data.pictograms[k].GetName() == "pić");
            // The copy's parents are now exactly the pić category, so the move replaced its old
            // parent instead of adding one.
            Assert.Equal(new List<int> { pic }, Data.pictograms[copy].Parents);

            // delete the copy together with a built-in one: only the copy goes, with the warning
            Tap(Cell(grid, "pić"));
            Tap(Cell(grid, "woda").transform.Find("checkPlace").gameObject);
            Tap(grid.content.GetComponentsInChildren<Text>().Last(t => t.text == "mleko").transform.parent.Find("checkPlace").gameObject);
            // Deleting a built-in and a custom pictogram together removes only the custom one and
            // reports the skipped deletion in an information popup.
            string shown = AppFixture.Run("click " + Book + "/deleteButton", "wait 0.5", "click Canvas/PopUpYesNo(Clone)/Yes", "wait 0.5", "tree Canvas/Information(Clone)");
            Assert.Contains("Pominięto ich usunięcie", shown);
            Assert.False(Data.pictograms.ContainsKey(copy));
            // The category shows its three built-ins, as before the copy was added.
            Assert.Equal(new[] { "woda", "sok", "mleko" }, Names(grid));
        }

        [Fact]
        public void SelectAllInTheSearchedFlatListSelectsOnlyWhatItShows()
        {
            OpenBook();
            // Edit mode on the flat list with a search; SelectAll must take exactly the shown
            // cells, not every pictogram.
            AppFixture.Run("click " + Book + "/allButton", "wait 0.5", "click Canvas/View_LeftMenu/editIcon", "type " + Book + "/searchInput mleko", "wait 0.5",
                "click " + Book + "/SelectAll");
            Assert.Equal(Names(View_Book.Instance.container).Length, View_Book.Instance.selectedUnits.Count);
            // A second click on the edit icon ends the edit session started above.
            AppFixture.Run("click Canvas/View_LeftMenu/editIcon");
        }

        [Fact]
        public void MovingInTheFlatListOrWithNothingSelectedIsRefused()
        {
            OpenBook();
            AppFixture.Run("click Canvas/View_LeftMenu/editIcon", "wait 0.5");
            // MoveSelected is called directly; with nothing selected it only shows an information
            // popup.
            Assert.Contains("Musisz zaznaczyć", AppFixture.Run("call " + Book + " MoveSelected", "tree Canvas/Information(Clone)"));
            AppFixture.Run("click Canvas/Information(Clone)/Accept", "click " + Book + "/allButton", "wait 0.5");
            // In the flat list, moving is refused with a hint to use the categories tab.
            Assert.Contains("przejdź do zakłądki Kategorie", AppFixture.Run("call " + Book + " MoveSelected", "tree Canvas/Information(Clone)"));
            AppFixture.Run("click Canvas/Information(Clone)/Accept", "click Canvas/View_LeftMenu/editIcon");
        }

        [Fact]
        public void GridSettingsSortingIsSavedAndApplied()
        {
            OpenBook();
            // Opens the grid settings on the flat list and picks the first sorting row.
            AppFixture.Run("click " + Book + "/allButton", "wait 0.5", "click " + Book + "/container/settingsButton", "wait 0.5",
                "click Canvas/GridContainerSettings/sortingPanel", "wait 0.5",
                "click Canvas/ListController(Clone)/scroll/content/ListVerticalTextElement(Clone)",   // "A-Z"
                "click Canvas/GridContainerSettings/Accept", "wait 0.5");
            var names = Names(View_Book.Instance.container);
            // The shown names equal their own sorted order, so the grid was sorted after Accept.
            Assert.Equal(names.OrderBy(n => n), names);
            // The choice is saved as JSON in GridsConfig/bookGrid under the data folder.
            Assert.Contains("\"sorting\":\"A-Z\"", File.ReadAllText(Path.Combine(AppFixture.DataDir, "GridsConfig", "bookGrid")));
            AppFixture.Run("click " + Book + "/container/settingsButton", "click Canvas/GridContainerSettings/sortingPanel", "wait 0.5");
            // The brak row is found by its text instead of by path, because all rows share one
            // name; it saves sorting as none.
            Tap(UnityEngine.Object.FindObjectOfType<PELVIREX.UI.ListController>().GetComponentsInChildren<ListVerticalTextElement>().First(e => e.GetComponentInChildren<Text>().text == "brak").gameObject);
            AppFixture.Run("click Canvas/GridContainerSettings/Accept", "wait 0.5");
            Assert.Contains("\"sorting\":\"none\"", File.ReadAllText(Path.Combine(AppFixture.DataDir, "GridsConfig", "bookGrid")));
        }

        [Fact]
        public void PagedGridTurnsPagesWithNextAndNumberButtons()
        {
            AppFixture.EnterApp();
            string config = Path.Combine(AppFixture.DataDir, "GridsConfig", "bookGrid");
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            // One row of four columns gives four cells a page, so the flat list spans several
            // pages.
            File.WriteAllText(config, "{\"rowsNumber\":\"1\",\"colsNumber\":\"4\",\"style\":\"2\",\"sorting\":\"none\"}");   // pages with numbers
            try
            {
                AppFixture.Run("click Canvas/View_Menu/ShowBook", "wait 0.5", "click " + Book + "/allButton", "wait 0.5");
                var grid = View_Book.Instance.container;
                string first = Names(grid)[0];
                // CurrentPage counts from 1, so next moves from page 1 to page 2, which no longer
                // shows the first page's first name.
                Assert.True(grid.PagesQuantity > 1);
                AppFixture.Run("click " + Book + "/container/next", "wait 0.5");
                Assert.Equal(2, grid.CurrentPage);
                Assert.DoesNotContain(first, Names(grid));
                // The first number button leads back to page 1, which shows that name first again.
                AppFixture.Run("click " + Book + "/container/numbersParent/NumButton(Clone)", "wait 0.5");   // "1"
                Assert.Equal(first, Names(grid)[0]);
            }
            finally { File.Delete(config); }
        }

        /// <summary>The book grid with its settings file as given, opened, then the file removed.</summary>
        static void OpenBookWithGrid(string settings, Action shown)
        {
            AppFixture.EnterApp();
            string config = Path.Combine(AppFixture.DataDir, "GridsConfig", "bookGrid");
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            // Written before the book opens so the grid is built with these settings; finally
            // deletes the file even when shown throws, so later tests get the default grid.
            File.WriteAllText(config, settings);
            try { AppFixture.Run("click Canvas/View_Menu/ShowBook", "wait 0.5"); shown(); }
            finally { File.Delete(config); }
        }

        [Fact]
        public void OpeningACategoryFromALatePageShowsItsFirstPage()
        {
            // One row of two columns gives two cells a page.
            OpenBookWithGrid("{\"rowsNumber\":\"1\",\"colsNumber\":\"2\",\"style\":\"2\",\"sorting\":\"none\"}", () =>
            {
                var grid = View_Book.Instance.container;
                // Two clicks on next reach page 3.
                AppFixture.Run("click " + Book + "/container/next", "click " + Book + "/container/next", "wait 0.5");
                Assert.Equal(3, grid.CurrentPage);
                Tap(Cell(grid, "ludzie"));   // two pictograms beside the back button: two pages
                // Opening a category starts again at page 1; the back button takes a cell, so
                // three cells on two-cell pages make two pages.
                Assert.Equal(1, grid.CurrentPage);
                Assert.Equal(2, grid.PagesQuantity);
            });
        }

        [Fact]
        public void DeletingTheOnlyPictogramOfTheLastPageShowsThePageBefore()
        {
            OpenBookWithGrid("{\"rowsNumber\":\"1\",\"colsNumber\":\"2\",\"style\":\"2\",\"sorting\":\"none\"}", () =>
            {
                var grid = View_Book.Instance.container;
                Data.pictograms[Data.AddPictogram(0)].name = "nowy";   // a ninth pictogram, alone on the last page
                AppFixture.Run("click Canvas/View_LeftMenu/editIcon", "wait 0.5");
                while (grid.CurrentPage < grid.PagesQuantity) AppFixture.Run("click " + Book + "/container/next", "wait 0.2");
                Tap(Cell(grid, "nowy").transform.Find("checkPlace").gameObject);
                AppFixture.Run("click " + Book + "/deleteButton", "wait 0.5", "click Canvas/PopUpYesNo(Clone)/Yes", "wait 0.5");
                Assert.False(Data.pictograms.Values.Any(p => p.GetName() == "nowy"));
                // Nine cells on two-cell pages made five pages; without the new one, eight cells
                // make four, and the grid shows page 4, the new last page.
                Assert.Equal(grid.PagesQuantity, grid.CurrentPage);   // the page before, now the last
                // Ends the edit session started above.
                AppFixture.Run("click Canvas/View_LeftMenu/editIcon", "wait 0.5");
            });
        }

        [Fact]
        public void AcceptingUnchangedGridSettingsKeepsTheScrolledWindow()
        {
            // Style 5 with one row of four columns; on the flat list the grid builds cells for
            // only part of the list.
            OpenBookWithGrid("{\"rowsNumber\":\"1\",\"colsNumber\":\"4\",\"style\":\"5\",\"sorting\":\"none\"}", () =>
            {
                var grid = View_Book.Instance.container;
                AppFixture.Run("click " + Book + "/allButton", "wait 0.5");
                // Built cells are the non-null entries of Elements.
                int shown = grid.Elements.Count(e => e != null);
                Assert.True(shown < grid.initList.Count);
                AppFixture.Run("click " + Book + "/container/settingsButton", "wait 0.5", "click Canvas/GridContainerSettings/Accept", "wait 0.5");
                // Accepting settings that did not change leaves the same number of built cells.
                Assert.Equal(shown, grid.Elements.Count(e => e != null));
            });
        }

        [Fact]
        public void PickerReturnsTheChosenIdsUpToTheMaxAndDeclineReturnsNull()
        {
            AppFixture.EnterApp();
            // A non-null start value tells a declined pick (null) apart from a callback that never
            // ran.
            object result = "none";
            int ja = Data.pictograms.Keys.First(k => Data.pictograms[k].GetName() == "ja");
            var all = new List<PickerCategory> { new PickerCategory(Data.pictograms.Values.ToList(), "Piktogramy", Color.white) };
            // ja starts selected, and at most 2 ids may be chosen.
            View_PickElements.Instance.Enable(all, new List<int> { ja }, o => result = o, maxPictogramNumbers: 2);
            AppFixture.Run("wait 0.5");
            var grid = View_PickElements.Instance.container;
            Tap(Cell(grid, "sok"));
            // This third choice goes past the maximum of 2 and is ignored.
            Tap(Cell(grid, "woda"));   // over the max of 2
            AppFixture.Run("click Canvas/View_PickElements/Complete", "wait 0.5");
            // The result lists the preselected id first, then the picked sok; woda is absent.
            Assert.Equal(new List<int> { ja, Data.pictograms.Keys.First(k => Data.pictograms[k].GetName() == "sok") }, result);

            // opened again with other categories, it shows them (not the first opening's list)
            var tata = Data.pictograms.Values.Where(p => p.GetName() == "tata").ToList();
            // Reopened with a single category and no preselection.
            View_PickElements.Instance.Enable(new List<PickerCategory> { new PickerCategory(tata, "Ludzie", Color.white) }, null, o => result = o);
            AppFixture.Run("wait 0.5");
            Assert.Equal(new[] { "tata" }, Names(grid));
            AppFixture.Run("click Canvas/View_PickElements/Decline", "wait 0.5");
            // Decline calls back with null.
            Assert.Null(result);
        }
    }
}
