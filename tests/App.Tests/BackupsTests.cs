/*
 * Tests backups of user data and the clearing of data by driving the backups screen through
 * AppFixture commands and reading files and PlayerPrefs directly. Backups are kept under Root, in
 * one subfolder per user id. Passport writes a minimal passport whose description serves as a
 * marker: a test writes one marker, backs up or exports, writes another, then restores and checks
 * which marker is in the file. Each test enters the app with its own user id so the backup folders
 * do not mix. Tests that change Root or the password settings undo this in finally blocks.
 */
using System.IO;
using PELVIREX;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace App.Tests
{
    /// <summary>Issue 15: backups in external storage, the demo hand-over and clearing the data.</summary>
    public class BackupsTests
    {
        const string Screen = "Canvas/View_Backups";
        const string Row = Screen + "/container/BackupElement(Clone)";
        /// <summary>
        /// User backups go to Root/&lt;user id&gt;, as the tests read Root/1501 and so on. The demo
        /// export lands directly in Root.
        /// </summary>
        static readonly string Root = Path.Combine(AppFixture.DeviceDir, "external", "CYRORIX_Be.Safe_Backups");

        static void Passport(string description)
        {
            // The description is written unescaped, so it must contain no quote or backslash. The
            // two pictogram lists stay null.
            File.WriteAllText(UserConfig.passportPath, "{\"description\":\"" + description + "\",\"pictogramsLike\":null,\"pictogramsNotLike\":null}");
        }

        static string CreateBackup()
        {
            // The 1.5 s wait lets CreateNew finish before the tree is taken, so the returned text
            // lists the new row.
            return AppFixture.Run("call " + Screen + " OpenSelf", "call " + Screen + " CreateNew", "wait 1.5", "tree " + Screen);
        }

        static void ClearRoot()
        {
            // Only files directly in Root are deleted. The per-user subfolders and their backups
            // stay.
            foreach (var file in Directory.GetFiles(Root)) File.Delete(file);
        }

        [Fact]
        public void ABackupIsCreatedListedRestoredAfterTheQuestionAndDeleted()
        {
            AppFixture.EnterApp("Ola", 1501);
            Passport("przed");
            // The row title shows the first ten characters of the file name followed by "...".
            Assert.Contains("titleTxt \"User_backu...\"", CreateBackup());
            string file = Assert.Single(Directory.GetFiles(Path.Combine(Root, "1501")));
            Assert.Matches(@"User_backup_\d\d-\d\d-\d{4}_\d\d-\d\d-\d\d\.gzip$", file);

            // The passport is changed after the backup, so the restore can be seen to bring
            // "przed" back.
            Passport("po");
            AppFixture.Run("call " + Row + " Load");
            Assert.Contains("Czy wczytać kopię zapasową?", AppFixture.Run("tree Canvas/PopUpYesNo(Clone)"));
            AppFixture.Run("click Canvas/PopUpYesNo(Clone)/Yes", "wait 3");
            Assert.Contains("\"przed\"", File.ReadAllText(UserConfig.passportPath));   // what the next start reads
            Assert.Contains("description [input \"przed\"]", AppFixture.Run("click Canvas/View_Menu/GoToPassport", "tree Canvas/View_Passport"));

            // Delete asks first, and only Yes removes both the file and the row.
            AppFixture.Run("click Canvas/View_LeftMenu/GoHome", "call " + Screen + " OpenSelf", "call " + Row + " Delete");
            Assert.Contains("Czy usunąć kopię zapasową?", AppFixture.Run("tree Canvas/PopUpYesNo(Clone)"));
            AppFixture.Run("click Canvas/PopUpYesNo(Clone)/Yes");
            Assert.False(File.Exists(file));
            Assert.DoesNotContain("BackupElement", AppFixture.Run("tree " + Screen));
        }

        [Fact]
        public void RestoringKeepsTheCurrentPassword()
        {
            AppFixture.EnterApp("Ola", 1502);
            try
            {
                // The backup is made with authorization 1 and password "stare", then the password
                // is changed to "nowe". The asserts show that the restore keeps "nowe" and
                // authorization 1.
                Settings.GetVariantsObj("authorization").current = 1;
                Settings.GetInputFieldObj("password").SetValue("stare");
                Settings.Save();
                CreateBackup();
                Settings.GetInputFieldObj("password").SetValue("nowe");
                Settings.Save();
                AppFixture.Run("wait 0.5", "call " + Row + " Load", "click Canvas/PopUpYesNo(Clone)/Yes", "wait 3");
                Assert.Equal("nowe", Settings.GetInputFieldObj("password").GetValue());
                Assert.Equal(1, PlayerPrefs.GetInt("authorization"));
            }
            finally
            {
                // Turns authorization off in both Settings and PlayerPrefs and clears the
                // password, so later tests do not start with a password set.
                Settings.GetVariantsObj("authorization").current = 0;
                Settings.GetInputFieldObj("password").SetValue("");
                PlayerPrefs.SetInt("authorization", 0);
                Settings.Save();
                AppFixture.Run("wait 0.5");
            }
        }

        [Fact]
        public void ABackupOfAnotherUserIsRefused()
        {
            AppFixture.EnterApp("Ola", 1503);
            CreateBackup();
            string theirs = Assert.Single(Directory.GetFiles(Path.Combine(Root, "1503")));
            // The backup of user 1503 is copied into the folder of 1504, so it is listed there.
            // Loading it shows the error message, USER_ID stays 1504 and the passport keeps
            // "moje".
            Directory.CreateDirectory(Path.Combine(Root, "1504"));
            File.Copy(theirs, Path.Combine(Root, "1504", Path.GetFileName(theirs)));
            AppFixture.EnterApp("Ola", 1504);
            Passport("moje");
            string shown = AppFixture.Run("call " + Screen + " OpenSelf", "call " + Row + " Load", "click Canvas/PopUpYesNo(Clone)/Yes", "wait 1", "tree Canvas");
            Assert.Contains("Nie udało się wczytać pliku.", shown);
            Assert.Equal("1504", PlayerPrefs.GetString("USER_ID"));
            Assert.Contains("\"moje\"", File.ReadAllText(UserConfig.passportPath));   // the user's own data stays
        }

        [Fact]
        public void TheDemoExportIsOfferedToTheFullVersionAndImportedOnYes()
        {
            AppFixture.EnterApp("Ola", 1505);
            ClearRoot();
            try
            {
                Passport("z demo");
                // The demo flag is on only around ExportDemo and is reset in an inner finally, so
                // a failed export does not leave the app in demo mode.
                CyrorixDemo.Instance.demo = true;
                try { Assert.Contains("Eksport został zakończony.", AppFixture.Run("call " + Screen + " ExportDemo", "wait 1.5", "tree Canvas")); }
                finally { CyrorixDemo.Instance.demo = false; }
                // ClearRoot emptied Root first, so the export is the only file directly in it.
                Assert.EndsWith(".gzip", Assert.Single(Directory.GetFiles(Root)));

                Passport("pełna");
                // Deleting DemoImported and resetting demoLoadAsked lets the reloaded scene offer
                // the import again. Yes then sets DemoImported to 1 and brings back the "z demo"
                // passport.
                PlayerPrefs.DeleteKey("DemoImported");
                View_Login.demoLoadAsked = false;
                Config_CYRORIX.ReloadScene();
                Assert.Contains("Czy wykonać import danych z wersji demonstracyjnej?", AppFixture.Run("wait 1", "tree Canvas/PopUpYesNo(Clone)"));
                AppFixture.Run("click Canvas/PopUpYesNo(Clone)/Yes", "wait 3");
                Assert.Equal(1, PlayerPrefs.GetInt("DemoImported"));
                Assert.Contains("\"z demo\"", File.ReadAllText(UserConfig.passportPath));
            }
            finally { ClearRoot(); }
        }

        [Fact]
        public void DontAskAgainStopsTheDemoImportOffer()
        {
            AppFixture.EnterApp("Ola", 1506);
            ClearRoot();
            // An empty Demo.gzip in Root is enough for the offer to appear. This test declines it,
            // so the file is never imported.
            File.WriteAllText(Path.Combine(Root, "Demo.gzip"), "");
            try
            {
                PlayerPrefs.DeleteKey("DemoImported");
                View_Login.demoLoadAsked = false;
                Config_CYRORIX.ReloadScene();
                // No leads to a second question. Answering Yes goes on to the menu and stores
                // DemoImported as 0, which differs from a missing key (the -1 default). The next
                // reload then shows no pop-up.
                AppFixture.Run("wait 1", "click Canvas/PopUpYesNo(Clone)/No");
                Assert.Contains("Nie pytać ponownie?", AppFixture.Run("tree Canvas/PopUpYesNo(Clone)"));
                AppFixture.Run("click Canvas/PopUpYesNo(Clone)/Yes", "wait 1");
                Assert.True(View_Menu.Instance.gameObject.activeInHierarchy);
                Assert.Equal(0, PlayerPrefs.GetInt("DemoImported", -1));

                View_Login.demoLoadAsked = false;
                Config_CYRORIX.ReloadScene();
                Assert.DoesNotContain("PopUpYesNo", AppFixture.Run("wait 1", "tree Canvas"));
            }
            finally { ClearRoot(); }
        }

        [Fact]
        public void ClearingRemovesTheDataAndPreferencesAndTheNextStartIsAFirstLaunch()
        {
            AppFixture.EnterApp("Ola", 1507);
            // A file under Images shows which clear keeps images: ClearAllWithoutImages leaves it,
            // and ClearAllData removes it.
            string image = Path.Combine(AppFixture.DataDir, "Images", "kept.png");
            File.WriteAllText(image, "");
            Passport("x");

            string shown = AppFixture.Run("call Config_CYRORIX ClearAllWithoutImages", "wait 2", "tree Canvas");
            Assert.True(File.Exists(image));
            Assert.Equal("", File.ReadAllText(UserConfig.passportPath));   // made anew, empty, at the start
            Assert.False(PlayerPrefs.HasKey("USER_ID"));
            Assert.Contains("RegisterSerial", shown);   // the serial is asked for again

            AppFixture.Run("call Config_CYRORIX ClearAllData", "wait 2");
            Assert.False(File.Exists(image));
            Assert.False(PlayerPrefs.HasKey("besafepack"));

            SceneManager.LoadScene("Preload");   // the next start unpacks the bundled archives again
            AppFixture.Run("wait 3");
            // The Preload run sets besafepack to "TIKON" and unpacks the bundled images again,
            // which the restored Images/150/P0001.png shows.
            Assert.Equal("TIKON", PlayerPrefs.GetString("besafepack"));
            Assert.True(File.Exists(Path.Combine(AppFixture.DataDir, "Images", "150", "P0001.png")));
            AppFixture.EnterApp();
        }

        [Fact]
        public void TheBackupsOutliveAClearOfTheData()
        {
            AppFixture.EnterApp("Ola", 1508);
            CreateBackup();
            // Backups live in external storage, so they survive ClearAllData and a fresh Preload.
            // Entering again as user 1508 lists the earlier backup.
            AppFixture.Run("call Config_CYRORIX ClearAllData", "wait 2");
            SceneManager.LoadScene("Preload");
            AppFixture.Run("wait 3");
            AppFixture.EnterApp("Ola", 1508);
            Assert.Contains("titleTxt \"User_backu...\"", AppFixture.Run("call " + Screen + " OpenSelf", "tree " + Screen));
        }
    }
}
