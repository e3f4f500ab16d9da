/*
 * Drives the running app through AppFixture.Run console commands and Start.CommandConsole clicks
 * to check how settings are kept, how the access password is set and asked for, how a newer
 * settings file and newer language files are merged on start, how number settings show as sliders,
 * and how categories react to added and removed settings. Shown, Tap and Choose find rows by their
 * visible text. StoredVariant and StoredPassword read Config/settings on disk, so each check can
 * tell what Save wrote apart from what Settings holds in memory. All tests share one app, so each
 * puts back what it changed in a finally block.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELVIREX;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace App.Tests
{
    /// <summary>Settings, the access password and languages (issue 4).</summary>
    public class SettingsTests
    {
        /// <summary>The active object under root that shows text (its Text's object).</summary>
        static GameObject Shown(string text, string root = "Canvas")
        {
            // First throws if no enabled Text under root has this exact text, so a label that is
            // missing or hidden fails the calling test at once. The Text's own object is returned,
            // and Choose relies on its parent being the settings row.
            return Start.CommandConsole.Find(root).GetComponentsInChildren<Text>().First(t => t.text == text && t.enabled).gameObject;
        }

        /// <summary>A tap on the object showing text (the console's click).</summary>
        static void Tap(string text, string root = "Canvas")
        {
            Start.CommandConsole.Click(Shown(text, root));
            // The 0.3 s wait lets the screen react before the next command reads or clicks it.
            AppFixture.Run("wait 0.3");
        }

        /// <summary>The settings row labelled label: its list opened and variant chosen.</summary>
        static void Choose(string label, string variant)
        {
            // The row's "OpenList" child opens the variant list, which appears as
            // Canvas/ListController(Clone). The variant is looked up only under that list, so a
            // label with the same text elsewhere on the Canvas is never tapped.
            Start.CommandConsole.Click(Shown(label).transform.parent.Find("OpenList").gameObject);
            AppFixture.Run("wait 0.3");
            Tap(variant, "Canvas/ListController(Clone)");
        }

        /// <summary>
        /// Reads the variant's "current" index from the settings file, not from Settings. The JSON
        /// number comes back as a float (.f) and is cast to int. First throws if no variant has
        /// this name.
        /// </summary>
        static int StoredVariant(string name)
        {
            var json = new JSONObject(File.ReadAllText(Path.Combine(AppFixture.DataDir, "Config", "settings")));
            return (int)json["Variants"].list.First(v => v["name"].str == name)["current"].f;
        }

        /// <summary>
        /// Returns the password entry's stored "value" string as written in the file. The caller
        /// compares it only with an earlier reading, never with the typed password.
        /// </summary>
        static string StoredPassword()
        {
            var json = new JSONObject(File.ReadAllText(Path.Combine(AppFixture.DataDir, "Config", "settings")));
            return json["InputFields"].list.First(v => v["name"].str == "password")["value"].str;
        }

        /// <summary>
        /// Trace for volume: "cicho" is chosen and Accept saves index 0 to the file. "średnio" is
        /// then chosen, but Decline drops it both in memory and on disk, so 0 stays. After
        /// ReloadScene the settings screen still reads 0 and shows "cicho".
        /// </summary>
        [Fact]
        public void SettingsAreKeptOnSaveDroppedOnCancelAndReadBackOnTheNextStart()
        {
            AppFixture.EnterApp();
            try
            {
                AppFixture.Run("click Canvas/View_Menu/GoToSettings", "wait 0.5");
                Tap("Głos");
                Choose("Głośność", "cicho");
                // The row's buttonText in the tree shows that the choice reached the screen before
                // Accept.
                Assert.Contains("buttonText \"cicho\"", AppFixture.Run("tree Canvas/View_Settings"));
                AppFixture.Run("click Canvas/View_Settings/Accept", "wait 0.5");
                Assert.Equal(0, StoredVariant("volume"));

                AppFixture.Run("click Canvas/View_Menu/GoToSettings", "wait 0.5");
                Tap("Głos");
                Choose("Głośność", "średnio");
                AppFixture.Run("click Canvas/View_Settings/Decline", "wait 0.5");
                Assert.True(View_Menu.Instance.gameObject.activeSelf);
                Assert.Equal(0, Settings.GetVariantsObj("volume").current);
                Assert.Equal(0, StoredVariant("volume"));

                // The 3 s wait gives the reloaded scene time to start before the menu is clicked.
                Config_CYRORIX.ReloadScene();
                AppFixture.Run("wait 3", "click Canvas/View_Menu/GoToSettings", "wait 0.5");
                Tap("Głos");
                Assert.Equal(0, Settings.GetVariantsObj("volume").current);
                Assert.Contains("buttonText \"cicho\"", AppFixture.Run("tree Canvas/View_Settings"));
            }
            finally
            {
                // Runs even when an assert fails: volume goes back to 2 in memory and in the file,
                // so later tests start from the same value.
                Settings.GetVariantsObj("volume").current = 2;
                Settings.Save();
            }
        }

        /// <summary>Access password off, as on a fresh device.</summary>
        static void PasswordOff()
        {
            // Replaces the authorization variant in the "access" category with index 0 ("no") and
            // saves. PlayerPrefs "authorization" is set to match, because the password test shows
            // that key following the setting after Accept. The password field itself is left in
            // place.
            Settings.AddVariantsObj(new VariantsObj("authorization", new List<string> { "no", "yes" }, 0), "access", true);
            Settings.Save();
            PlayerPrefs.SetInt("authorization", 0);
        }

        /// <summary>Types into the access row's password field, then answers the confirmation (null: goes back).</summary>
        static string SetPassword(string password, string confirmation)
        {
            // Typing into the access row's password field brings up the confirmation popup, whose
            // prompt is checked first. A null confirmation clicks Back; otherwise the second entry
            // is typed and accepted. Both paths end in an Information notice. Its tree is
            // returned, and the notice is dismissed so the next call finds the screen clear.
            string asked = AppFixture.Run("type Canvas/View_Settings/settingsPanel/categoriesParent/CatPanel(Clone)/listPanel/InputFieldSet(Clone)/inputField " + password,
                "tree Canvas/PopUpText(Clone)");
            Assert.Contains("Potwierdź hasło", asked);
            if (confirmation == null) AppFixture.Run("click Canvas/PopUpText(Clone)/Back");
            else AppFixture.Run("type Canvas/PopUpText(Clone)/iField " + confirmation, "click Canvas/PopUpText(Clone)/Accept");
            string answer = AppFixture.Run("tree Canvas/Information(Clone)");
            AppFixture.Run("click Canvas/Information(Clone)/Accept");
            return answer;
        }

        /// <summary>
        /// The "Hasło" row is absent until protection is set to "tak". After that, Back and a
        /// mismatched confirmation each leave the password empty, and only a matching pair changes
        /// it. Accept then stores "4321" and sets PlayerPrefs authorization to 1. Last, Decline
        /// with no edits must leave the stored value as it was.
        /// </summary>
        [Fact]
        public void TurningThePasswordOnAsksForItAgain()
        {
            AppFixture.EnterApp();
            try
            {
                AppFixture.Run("click Canvas/View_Menu/GoToSettings", "wait 0.5");
                Tap("Dostęp");
                Assert.DoesNotContain("\"Hasło\"", AppFixture.Run("tree Canvas/View_Settings"));
                // Printed captures console output while the row list is rebuilt, so any "[error]"
                // logged while the password row appears fails the test.
                Assert.DoesNotContain("[error]", AppFixture.Printed(() => Choose("Ochrona hasłem", "tak")));
                Assert.Contains("\"Hasło\"", AppFixture.Run("tree Canvas/View_Settings"));

                Assert.Contains("Hasło nie zostało zmienione.", SetPassword("4321", null));
                Assert.Contains("Podane hasła nie są takie same. Hasło nie zostało zmienione.", SetPassword("4321", "1234"));
                // After one cancelled attempt and one mismatched attempt, the value is still the
                // empty string.
                Assert.Equal("", Settings.GetInputFieldObj("password").GetValue());
                Assert.Contains("Hasło zostało zmienione.", SetPassword("4321", "4321"));
                AppFixture.Run("click Canvas/View_Settings/Accept", "wait 0.5");
                Assert.Equal("4321", Settings.GetInputFieldObj("password").GetValue());
                Assert.Equal(1, PlayerPrefs.GetInt("authorization"));

                string stored = StoredPassword();   // declining with no edit keeps it
                Assert.NotEqual("", stored);
                AppFixture.Run("click Canvas/View_Menu/GoToSettings", "wait 0.5", "click Canvas/View_Settings/Decline", "wait 0.5");
                Assert.Equal(stored, StoredPassword());
                Assert.Equal("4321", Settings.GetInputFieldObj("password").GetValue());
            }
            finally { PasswordOff(); }
        }

        /// <summary>
        /// Shared by both book tests: a long press on the first pictogram of the book's scroll
        /// list.
        /// </summary>
        const string HoldPictogram = "hold Canvas/View_Book/container/Scroll/content/BookElement(Clone) 1";   // a long press on a pictogram

        [Fact]
        public void WithThePasswordOnBookEditModeAsksForIt()
        {
            AppFixture.EnterApp();
            // Protection is switched on in code with index 1, the password "2468" is set and
            // saved, and PlayerPrefs is mirrored, all without the settings screen.
            Settings.AddVariantsObj(new VariantsObj("authorization", new List<string> { "no", "yes" }, 1), "access", true);
            Settings.AddInputFieldObj(new InputFieldObj("password", "2468", InputFieldObj.InputFieldType.Password, "", "authorization", "yes"), "access", true);
            Settings.Save();
            PlayerPrefs.SetInt("authorization", 1);
            try
            {
                AppFixture.Run("click Canvas/View_Menu/ShowBook", "wait 1");
                Assert.Contains("Podaj hasło", AppFixture.Run(HoldPictogram, "tree Canvas/PopUpText(Clone)"));
                // A wrong entry gives the "Błędne hasło." notice and edit mode stays off. The same
                // hold with "2468" then turns edit mode on.
                string wrong = AppFixture.Run("type Canvas/PopUpText(Clone)/iField 1111", "click Canvas/PopUpText(Clone)/Accept", "tree Canvas/Information(Clone)");
                Assert.Contains("Błędne hasło.", wrong);
                AppFixture.Run("click Canvas/Information(Clone)/Accept");
                Assert.False(View_Book.Instance.inEditMode);

                AppFixture.Run(HoldPictogram, "type Canvas/PopUpText(Clone)/iField 2468", "click Canvas/PopUpText(Clone)/Accept");
                Assert.True(View_Book.Instance.inEditMode);
            }
            finally { PasswordOff(); }
        }

        [Fact]
        public void ThePasswordTurnedOnWithoutOneLeavesBookEditModeOpen()
        {
            AppFixture.EnterApp();
            try
            {
                AppFixture.Run("click Canvas/View_Menu/GoToSettings", "wait 0.5");
                Tap("Dostęp");
                Choose("Ochrona hasłem", "tak");
                AppFixture.Run("click Canvas/View_Settings/Accept", "wait 0.5", "click Canvas/View_Menu/ShowBook", "wait 1");
                Assert.Equal(0, Settings.GetVariantsObj("authorization").current);
                AppFixture.Run(HoldPictogram);
                Assert.True(View_Book.Instance.inEditMode);
                // Edit mode is closed and the menu reopened, so later tests start from the menu.
                AppFixture.Run("click Canvas/View_LeftMenu/editIcon", "click Canvas/View_LeftMenu/GoHome", "wait 0.5");
            }
            finally { PasswordOff(); }
        }

        [Fact]
        public void ANewerSettingsFileKeepsTheUsersValues()
        {
            AppFixture.EnterApp();
            Settings.GetVariantsObj("readingTempo").current = 0;
            Settings.GetVariantsObj("volume").current = 7;   // more than the bundled variants
            Settings.Save();
            PlayerPrefs.SetInt("SettingsVersion", 0);
            try
            {
                AppFixture.Run("wait 0.5");
                Config_CYRORIX.ReloadScene();
                AppFixture.Run("wait 3");
                Assert.Equal(1, PlayerPrefs.GetInt("SettingsVersion"));
                Assert.Equal(0, StoredVariant("readingTempo"));
                Assert.Equal(2, StoredVariant("volume"));
                Assert.True(View_Menu.Instance.gameObject.activeSelf);   // the serial and name are kept
            }
            finally
            {
                // Puts readingTempo back to 1 and saves.
                Settings.GetVariantsObj("readingTempo").current = 1;
                Settings.Save();
            }
        }

        [Fact]
        public void NumberSettingsShowAsSlidersAndMoveTheirValue()
        {
            AppFixture.EnterApp();
            AppFixture.Run("click Canvas/View_Menu/GoToSettings", "wait 0.5");
            Settings.AddUnitObj(new UnitObj("testDelay", 0f, 5f, 2f, "0.0", "s"), "voiceSettings");
            try
            {
                Tap("Głos");
                var slider = Shown("testDelay").transform.parent.GetComponentInChildren<Slider>();
                Assert.Contains("[slider 2]", AppFixture.Run("tree Canvas/View_Settings"));
                // Moving the slider writes 3.5 into Settings at once. Decline then puts the value
                // back to 2.
                slider.value = 3.5f;
                Assert.Equal(3.5f, Settings.GetUnitObj("testDelay").value);
                AppFixture.Run("click Canvas/View_Settings/Decline");
                Assert.Equal(2f, Settings.GetUnitObj("testDelay").value);
            }
            finally
            {
                // The row is removed and the file saved whether or not the asserts passed.
                Settings.RemoveObj("testDelay");
                Settings.Save();
            }
        }

        [Fact]
        public void AnEmptiedCategoryGivesWayAndComesBackWithANewSetting_AndSetRefusesAMissingVariant()
        {
            AppFixture.EnterApp();
            AppFixture.Run("click Canvas/View_Menu/GoToSettings", "wait 0.5");
            Settings.AddVariantsObj(new VariantsObj("testPick", new List<string> { "no", "yes" }, 0), "testCat");
            try
            {
                Settings.self.Set("testPick 5");
                Assert.Equal(0, Settings.GetVariantsObj("testPick").current);
                Settings.ShowCategory("testCat");
                Settings.RemoveObj("testPick");
                AppFixture.Run("wait 0.3");
                Assert.NotEmpty(StandIn.RootObjects().SelectMany(r => r.GetComponentsInChildren<CatPanel>()));   // another category is shown
                Settings.AddVariantsObj(new VariantsObj("testPick", new List<string> { "no", "yes" }, 0), "testCat");
                Settings.ShowCategory("testCat");
                AppFixture.Run("wait 0.3");
                Assert.NotNull(Shown("testPick"));
            }
            finally
            {
                Settings.RemoveObj("testPick");
                Settings.Save();
                // Declining closes the settings screen so the next test starts from the menu.
                AppFixture.Run("click Canvas/View_Settings/Decline", "wait 0.5");
            }
        }

        [Fact]
        public void LanguageFilesComeFromTheResourceOnFirstStartOrANewerVersion()
        {
            AppFixture.EnterApp();
            string file = Path.Combine(AppFixture.DataDir, "Languages", "Polish");
            Assert.True(File.Exists(file));
            Assert.Equal("Informacja", "information".LangGet());
            Assert.Equal("INFORMACJA", Lang.Get("information", Lang.CaseType.UPPERCASE));
            Assert.Contains("text \"Głos\"", AppFixture.Run("click Canvas/View_Menu/GoToSettings", "wait 0.5", "tree Canvas/View_Settings"));
            AppFixture.Run("click Canvas/View_Settings/Accept");

            File.WriteAllText(file, File.ReadAllText(file).Replace("\"Informacja\"", "\"Informacja (kopia)\""));
            Config_CYRORIX.ReloadScene();
            AppFixture.Run("wait 3");
            Assert.Equal("Informacja (kopia)", "information".LangGet());   // the disk copy while its version is current

            PlayerPrefs.SetInt("LangVersion", 0);
            Config_CYRORIX.ReloadScene();
            AppFixture.Run("wait 3");
            Assert.Equal("Informacja", "information".LangGet());
            Assert.Equal(1, PlayerPrefs.GetInt("LangVersion"));
        }
    }
}
