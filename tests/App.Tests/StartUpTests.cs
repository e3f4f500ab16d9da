/*
 * Covers what start-up does: unpacking archives only for a new pack version, keeping a view file
 * that cannot be read, the key screen and user form, demo mode, login by name, the menu screens
 * and Escape, exit, the serial deadline checks, the demo's fourteen-day limit and the limit on
 * custom symbols. Helpers restart the app without chosen settings (StartWithout), cut it off from
 * the server replacement (Offline), and record quit requests (Quits). Tests that change shared
 * data restore it and call EnterApp in finally blocks.
 */
using System;
using System.IO;
using PELVIREX;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace App.Tests
{
    /// <summary>Start-up: first launch, the session set-up, the menus, exit and the trial checks (issue 5).</summary>
    public class StartUpTests
    {
        /// <summary>Runs action and tells whether it asked the program to end (Application.Quit).</summary>
        static bool Quits(Action action)
        {
            // The handler is attached only while action runs and is removed in finally, so a
            // throwing action leaves no handler behind for later tests.
            bool quit = false;
            Action onQuit = () => quit = true;
            StandIn.QuitRequested += onQuit;
            try { action(); }
            finally { StandIn.QuitRequested -= onQuit; }
            return quit;
        }

        [Fact]
        public void FirstLaunchUnpacksTheArchivesAndALaterStartSkipsThem()
        {
            // On the first launch Images/50/P0001.png is unpacked, PlayerPrefs "besafepack" holds
            // "TIKON", and the archive is gone. With the image deleted and the same version
            // stored, a new Preload skips unpacking. Storing "OLD" makes the next Preload unpack
            // again and store "TIKON" once more.
            AppFixture.EnsureStarted();
            string image = Path.Combine(AppFixture.DataDir, "Images", "50", "P0001.png");
            Assert.True(File.Exists(image));
            Assert.Equal("TIKON", PlayerPrefs.GetString("besafepack"));
            Assert.False(File.Exists(Path.Combine(AppFixture.DataDir, "besafepack.gzip")));

            File.Delete(image);
            SceneManager.LoadScene("Preload");
            AppFixture.Run("wait 2");
            Assert.Equal("Main", SceneManager.GetActiveScene().name);
            Assert.False(File.Exists(image));   // the same version: not unpacked again

            PlayerPrefs.SetString("besafepack", "OLD");
            SceneManager.LoadScene("Preload");
            AppFixture.Run("wait 3");
            Assert.Equal("Main", SceneManager.GetActiveScene().name);
            Assert.True(File.Exists(image));
            Assert.Equal("TIKON", PlayerPrefs.GetString("besafepack"));
        }

        [Fact]
        public void AnUnreadableViewFileIsSavedEmptyAndTheStartGoesOn()
        {
            AppFixture.EnterApp();
            string file = Path.Combine(Data.customData.viewsPath, "zepsuty");
            // A truncated JSON view file must still appear in Data.customData.views after a
            // restart, and within 1.5 s it is written back with a "Counter" key. The finally block
            // deletes it and restarts, so later tests never load it.
            File.WriteAllText(file, "{\"Counter\":");
            try
            {
                AppFixture.EnterApp();
                Assert.True(Data.customData.views.ContainsKey("zepsuty"));
                AppFixture.Run("wait 1.5");
                Assert.Contains("\"Counter\"", File.ReadAllText(file));
            }
            finally { File.Delete(file); AppFixture.EnterApp(); }
        }

        /// <summary>Starts anew with a stored registration (AppFixture.EnterApp) less the named settings.</summary>
        static void StartWithout(params string[] settings)
        {
            // Settings are removed and saved before the reload, so start-up finds them missing.
            // Without "serial" it shows the key screen; without only "name" it shows the user
            // form.
            AppFixture.EnterApp();
            foreach (var name in settings) Settings.RemoveObj(name);
            Settings.Save();
            AppFixture.Run("wait 0.5");
            Config_CYRORIX.ReloadScene();
        }

        /// <summary>The key screen's Accept, and the screen once the answer's notice is shown.</summary>
        static string AcceptKey()
        {
            // Polls up to ten times, 0.5 s apart (5 s at most), until an Information notice is on
            // the Canvas. The tree with the notice is returned, and the notice is then dismissed.
            string seen = AppFixture.Run("click Canvas/RegisterSerial/Accept");
            for (int i = 0; i < 10 && !seen.Contains("Information(Clone)"); i++) seen = AppFixture.Run("wait 0.5", "tree Canvas");
            AppFixture.Run("click Canvas/Information(Clone)/Accept");
            return seen;
        }

        [Fact]
        public void ATypedKeyIsRefusedOnTheKeyScreenAndBehindItTheUserFormLeadsToTheMenu()
        {
            // The typed key is refused by the server replacement, and when offline the
            // no-connection notice appears instead. Both times the key stays in the field and no
            // serial is stored.
            StartWithout("serial", "name");
            Assert.Contains("serialField", AppFixture.Run("wait 2", "tree Canvas/RegisterSerial"));
            AppFixture.Run("type Canvas/RegisterSerial/serialField KEY-5-77");
            string refused = AcceptKey();
            Assert.Contains("Klucz produktu nie został przyjęty.", refused);
            Assert.Contains("serialField [input \"KEY-5-77\"]", refused);   // the key screen stays
            string offline = null;
            Offline(() => offline = AcceptKey());
            Assert.Contains("Brak połączenia z internetem.", offline);
            Assert.Contains("serialField [input \"KEY-5-77\"]", offline);
            Assert.Null(Settings.GetInputFieldObj("serial"));

            StartWithout("name");
            Assert.Contains("nameField", AppFixture.Run("wait 2", "tree Canvas/UserForm"));
            // An 8x8 avatar is written at avatarPath plus the stored USER_ID plus ".png" before
            // the form is accepted, so the menu shows it as "[image 8x8]".
            var avatar = new Texture2D(8, 8);
            File.WriteAllBytes(UserConfig.avatarPath + PlayerPrefs.GetString("USER_ID") + ".png", avatar.EncodeToPNG());
            AppFixture.Run("type Canvas/UserForm/nameField Kuba", "click Canvas/UserForm/Accept", "wait 2");

            string menu = AppFixture.Run("tree Canvas/View_Menu");
            Assert.Contains("loginAs \"Kuba\"", menu);
            Assert.Contains("taskCount \"", menu);
            Assert.Contains("avatar [image 8x8]", menu);
            string stored = File.ReadAllText(Path.Combine(AppFixture.DataDir, "Config", "settings"));
            Assert.Contains("Kuba", stored);
            Assert.DoesNotContain("TEST-SERIAL", stored);   // the serial is kept encrypted
        }

        [Fact]
        public void TheDemoVariantStartsAsTheDemoUserWithoutTheSerial()
        {
            // With the serial removed and demo on, View_Login starts the app as USER_ID -1, keeps
            // the name and skips the key screen. The finally block turns demo off and restarts.
            AppFixture.EnterApp("Zosia");
            Settings.RemoveObj("serial");
            CyrorixDemo.Instance.demo = true;
            try
            {
                View_Login.Instance.Enable();
                AppFixture.Run("wait 2");
                Assert.Equal(-1, UserConfig.USER_ID);
                Assert.Contains("loginAs \"Zosia\"", AppFixture.Run("tree Canvas/View_Menu"));
                Assert.False(RegisterSerial.Instance.gameObject.activeSelf);
            }
            finally
            {
                CyrorixDemo.Instance.demo = false;
                AppFixture.EnterApp();
            }
        }

        [Fact]
        public void MenuButtonsOpenTheirScreensAndTheSideMenuFollows()
        {
            AppFixture.EnterApp();
            // Each entry pairs a menu button with the screen it must open and that screen's title.
            // The two-space match "\n  " + screen looks for the screen at the first level under
            // Canvas in the tree output. Escape must bring the menu back every time.
            var screens = new (string button, string screen, string title)[]
            {
                ("SentenceMaker", "View_Main", "Układanie zdań"), ("ShowBook", "View_Book", "Książka symboli"),
                ("Communicator", "View_Communicate", "Tablice komunikacyjne"), ("ShowTasks", "View_TaskManager", "Plan dnia"),
                ("GoToPassport", "View_Passport", "Paszport"), ("GoToEnterteinment", "View_Entertaiment", "Rozrywka"),
                ("GoToSettings", "View_Settings", "Ustawienia"),
            };
            foreach (var (button, screen, title) in screens)
            {
                string tree = AppFixture.Run("click Canvas/View_Menu/" + button, "wait 0.5", "tree Canvas");
                Assert.Contains("\n  " + screen, tree);
                Assert.Contains("titleText \"" + title + "\"", tree);
                Assert.Contains("iconImage [image", tree);
                AppFixture.Run("key Escape", "wait 0.5");
                Assert.True(View_Menu.Instance.gameObject.activeSelf, "Escape from " + screen);
            }

            // On the book screen, editIcon toggles edit mode and shows a notice, infoIcon prints
            // an open-url line, and GoHome returns to the menu.
            AppFixture.Run("click Canvas/View_Menu/ShowBook", "wait 0.5");
            Assert.Contains("Włączono tryb edycji", AppFixture.Run("click Canvas/View_LeftMenu/editIcon", "tree Canvas"));
            Assert.True(View_Book.Instance.inEditMode);
            AppFixture.Run("click Canvas/View_LeftMenu/editIcon");
            Assert.Contains("[open url] https://www.help.example/view_book", AppFixture.Printed("click Canvas/View_LeftMenu/infoIcon"));
            AppFixture.Run("click Canvas/View_LeftMenu/GoHome", "wait 0.5");
            Assert.True(View_Menu.Instance.gameObject.activeSelf);
        }

        [Fact]
        public void EscapeRunsTheScreensReturnActionOnceThenGoesHome()
        {
            AppFixture.EnterApp();
            // The first Escape closes only the pictogram-type screen and returns to the book. The
            // second goes home.
            AppFixture.Run("click Canvas/View_Menu/ShowBook", "wait 0.5", "click Canvas/View_LeftMenu/editIcon", "click Canvas/View_Book/addNew", "wait 0.5");
            Assert.True(View_NewPictogramType.Instance.gameObject.activeSelf);
            AppFixture.Run("key Escape", "wait 0.5");
            Assert.False(View_NewPictogramType.Instance.gameObject.activeSelf);
            Assert.True(View_Book.Instance.gameObject.activeSelf);
            AppFixture.Run("key Escape", "wait 0.5");
            Assert.True(View_Menu.Instance.gameObject.activeSelf);
        }

        [Fact]
        public void ExitAsksAndOnlyYesEndsTheProgram()
        {
            AppFixture.EnterApp();
            // No must not quit and must close the question. Only Yes quits.
            Assert.False(Quits(() => AppFixture.Run("click Canvas/View_Menu/Exit", "click Canvas/PopUpYesNo(Clone)/No")));
            Assert.DoesNotContain("Zamknąć aplikację?", AppFixture.Run("tree Canvas"));
            string question = AppFixture.Run("click Canvas/View_Menu/Exit", "tree Canvas");
            Assert.Contains("Zamknąć aplikację?", question);
            Assert.True(Quits(() => AppFixture.Run("click Canvas/PopUpYesNo(Clone)/Yes")));
        }

        /// <summary>Runs action with the app cut off from the server replacement.</summary>
        static void Offline(Action action)
        {
            // Clears AAC_SERVER while action runs and restores the earlier value in finally, even
            // if action throws.
            string server = Environment.GetEnvironmentVariable("AAC_SERVER");
            Environment.SetEnvironmentVariable("AAC_SERVER", null);
            try { action(); }
            finally { Environment.SetEnvironmentVariable("AAC_SERVER", server); }
        }

        /// <summary>The login view's login button (shown while the app starts): asks the login and sends it.</summary>
        static string Login(string login)
        {
            // Polls the Canvas up to ten times, with no wait, for any "(Clone)" popup as the
            // answer's notice. A tree taken 1.5 s later is appended, so both the notice and the
            // screen after it are returned.
            View_Login.Instance.Show();
            string seen = AppFixture.Run("click Canvas/View_Login/loginBtn", "type Canvas/PopUpText(Clone)/iField " + login,
                "click Canvas/PopUpText(Clone)/Accept");
            for (int i = 0; i < 10 && !seen.Contains("(Clone)"); i++) seen += AppFixture.Run("tree Canvas");   // the answer's notice
            return seen + AppFixture.Run("wait 1.5", "tree Canvas");
        }

        [Fact]
        public void LoginByNameSetsAKnownUserShowsTheServersMessageOrGoesOnOffline()
        {
            // A known login greets the server's user by name and sets USER_ID to the server's id.
            // An unknown one shows the database error. Offline, the app goes on as "NAME" with the
            // USER_ID kept in PlayerPrefs. EnterApp at the end restores the stored registration.
            var user = CloudServerFixture.Server.AddUser("ala5", "Ala Kot");
            AppFixture.EnterApp();
            string known = Login("ala5");
            Assert.Contains("Witaj Ala Kot", known);
            Assert.Contains("loginAs \"Ala Kot\"", known);
            Assert.Equal(user.Id, UserConfig.USER_ID);

            string unknown = Login("nikt5");
            Assert.Contains("Błąd bazy!", unknown);
            Assert.Contains("Nie znaleziono użytkownika nikt5.", unknown);
            AppFixture.Run("click Canvas/Information(Clone)/Accept");

            string offline = null;
            Offline(() => offline = Login("ala5"));
            Assert.Contains("loginAs \"NAME\"", offline);
            Assert.Equal(int.Parse(PlayerPrefs.GetString("USER_ID")), UserConfig.USER_ID);
            AppFixture.EnterApp();
        }

        /// <summary>A serial check as the inspector lists it: the stored serial with a deadline.</summary>
        static SerialDeadline ListStoredSerial(string deadline)
        {
            // The new component lists the stored serial with a deadline string in day/month/year
            // form. OnConnectionProblem is given an empty event so it is not null. Callers wait 1
            // s for the check to run and destroy the object in finally.
            var check = new GameObject("SerialDeadline (test)").AddComponent<SerialDeadline>();
            check.OnConnectionProblem = new UnityEngine.Events.UnityEvent<string>();
            check.deadlineSerials.Add(Settings.GetInputFieldObj("serial").GetValue());
            check.deadlineString = deadline;
            return check;
        }

        [Fact]
        public void AListedSerialPastItsDeadlineEndsTheApp()
        {
            var server = CloudServerFixture.Server;
            AppFixture.EnterApp();
            // With a deadline far ahead no notice appears. With one already past, the trial-ended
            // notice shows, and accepting it quits.
            var inTime = ListStoredSerial("31/12/2999");
            try { Assert.DoesNotContain("Information(Clone)", AppFixture.Run("wait 1", "tree Canvas")); }
            finally { UnityEngine.Object.Destroy(inTime.gameObject); }

            var late = ListStoredSerial("01/01/2020");
            try
            {
                Assert.Contains("Twój czas testowania aplikacji dobiegł końca.", AppFixture.Run("wait 1", "tree Canvas"));
                Assert.True(Quits(() => AppFixture.Run("click Canvas/Information(Clone)/Accept")));
            }
            finally { UnityEngine.Object.Destroy(late.gameObject); }
        }

        [Fact]
        public void AListedSerialWithoutConnectionEndsTheApp()
        {
            AppFixture.EnterApp();
            // While offline, even a deadline far ahead brings up a notice, and accepting it quits.
            Offline(() =>
            {
                var check = ListStoredSerial("31/12/2999");
                try
                {
                    Assert.Contains("Information(Clone)", AppFixture.Run("wait 1", "tree Canvas"));
                    Assert.True(Quits(() => AppFixture.Run("click Canvas/Information(Clone)/Accept")));
                }
                finally { UnityEngine.Object.Destroy(check.gameObject); }
            });
        }

        [Fact]
        public void TheDemoEndsAfterFourteenDaysOfUse()
        {
            AppFixture.EnterApp();
            CyrorixDemo.Instance.demo = true;
            try
            {
                // Each ApplicationPause(false) makes the demo read localTimer. At 0 nothing is
                // shown. At 14 × 24 × 3600 = 1,209,600 seconds, fourteen days, the trial-over
                // notice appears, and accepting it both quits and prints an open-url line.
                PlayerPrefs.SetFloat("localTimer", 0);
                StandIn.ApplicationPause(false);
                Assert.DoesNotContain("Okres próbny aplikacji minął", AppFixture.Run("tree Canvas"));

                PlayerPrefs.SetFloat("localTimer", 14 * 24 * 3600);
                StandIn.ApplicationPause(false);
                Assert.Contains("Okres próbny aplikacji minął", AppFixture.Run("tree Canvas"));
                string printed = null;
                Assert.True(Quits(() => printed = AppFixture.Printed("click Canvas/Information(Clone)/Accept")));
                Assert.Contains("[open url] https://www.shop.example", printed);
            }
            finally
            {
                CyrorixDemo.Instance.demo = false;
                // Demo is turned off and the timer key deleted, so other tests see neither.
                PlayerPrefs.DeleteKey("localTimer");
            }
        }

        [Fact]
        public void DemoConditionedButtonWorksOnlyWithoutCustomSymbols()
        {
            AppFixture.EnterApp();
            // A test button is added whose condition is DemoCustomsCondition and whose index is
            // the last in conditionedButtons. With no custom pictograms, InvokeID presses it. With
            // one custom at -616, the press is blocked and the description shows in a yes/no
            // popup, which No closes. The custom pictograms are copied first and put back in
            // finally.
            var demo = CyrorixDemo.Instance;
            bool pressed = false;
            var button = new GameObject("conditioned (test)").AddComponent<UnityEngine.UI.Button>();
            button.onClick.AddListener(() => pressed = true);
            var entry = new PELVIREX.DemoLock.ConditionedButton { description = "Tylko w pełnej wersji.", button = button, condition = new PELVIREX.DemoLock.LockEvent() };
            entry.condition.AddListener(demo.DemoCustomsCondition);
            demo.conditionedButtons.Add(entry);
            var customs = Data.customData.customPictograms;
            var saved = new System.Collections.Generic.Dictionary<int, Pictogram>(customs);
            try
            {
                customs.Clear();
                demo.InvokeID(demo.conditionedButtons.Count - 1);
                Assert.True(pressed);

                pressed = false;
                customs[-616] = System.Linq.Enumerable.First(Data.pictograms.Values);
                demo.InvokeID(demo.conditionedButtons.Count - 1);
                Assert.False(pressed);
                Assert.Contains("Tylko w pełnej wersji.", AppFixture.Run("tree Canvas"));
                AppFixture.Run("click Canvas/PopUpYesNo(Clone)/No");
            }
            finally
            {
                customs.Clear();
                foreach (var pair in saved) customs[pair.Key] = pair.Value;
                demo.conditionedButtons.Remove(entry);
                UnityEngine.Object.Destroy(button.gameObject);
            }
        }

        [Fact]
        public void NewSymbolsAreRefusedAtTenCustomSymbols()
        {
            AppFixture.EnterApp();
            var customs = Data.customData.customPictograms;
            var saved = new System.Collections.Generic.Dictionary<int, Pictogram>(customs);
            var any = System.Linq.Enumerable.First(Data.pictograms.Values);
            try
            {
                customs.Clear();
                // Ids -616 down to -624 give nine customs. The one at -5 does not count, so adding
                // a pictogram still opens its form. Adding -625 makes ten, and the limit notice
                // appears instead.
                for (int id = -616; id > -625; id--) customs[id] = any;
                customs[-5] = any;   // only ids from -616 down count
                AppFixture.Run("click Canvas/View_Menu/ShowBook", "wait 0.5", "click Canvas/View_LeftMenu/editIcon", "click Canvas/View_Book/addNew", "wait 0.5");
                Assert.Contains("Dodaj nowy piktogram:", AppFixture.Run("click Canvas/View_NewPictogramType/AddMyPictogram", "tree Canvas"));
                AppFixture.Run("click Canvas/PopUpText(Clone)/Back");

                customs[-625] = any;
                Assert.Contains("Osigąnięto limit własnych symboli.", AppFixture.Run("click Canvas/View_NewPictogramType/AddMyPictogram", "tree Canvas"));
                AppFixture.Run("click Canvas/Information(Clone)/Accept");
            }
            finally
            {
                customs.Clear();
                foreach (var pair in saved) customs[pair.Key] = pair.Value;
                AppFixture.EnterApp();
            }
        }
    }
}
