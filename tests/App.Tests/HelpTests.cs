using System;
using System.Collections.Generic;
using System.IO;
using PELVIREX;
using UnityEngine;
using Xunit;

namespace App.Tests
{
    /// <summary>Help, tutorials, the battery indicator and the small components (issue 20).</summary>
    public class HelpTests
    {
        /// <summary>What the stand-ins print to stdout (video, speech, settings pages) while the commands run.</summary>
        static string Printed(params string[] commands)
        {
            var old = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try { return AppFixture.Run(commands) + printed; }
            finally { Console.SetOut(old); }
        }

        [Fact]
        public void TutorialsListTheClipsPlayTheChosenOneAndCloseToTheMenu()
        {
            AppFixture.EnterApp();
            var list = AppFixture.Run("click Canvas/View_Menu/Help", "wait 0.5", "tree Canvas/ListController(Clone)");
            Assert.Contains("Wybierz poradnik", list);
            Assert.Contains("Książka symboli", list);
            Assert.Contains("[video] Tutorials/book.mp4", Printed("click Canvas/ListController(Clone)/scroll/content/ListVerticalTextElement(Clone)[1]", "wait 0.3"));
            AppFixture.Run("click Canvas/ListController(Clone)/Close", "wait 0.5");
            Assert.True(View_Menu.Instance.gameObject.activeSelf);
            Assert.False(Tutorial.Instance.gameObject.activeSelf);
        }

        [Fact]
        public void HelpPopUpShowsChaptersAndSubChaptersAndReadsTheText()
        {
            AppFixture.EnterApp();
            var sub = new GameObject("sub", typeof(TutorialList)).GetComponent<TutorialList>();
            sub.viewTutorial.Add(new TutorialStep { title = "Usuwanie", text = "Przytrzymaj symbol." });
            var steps = new List<TutorialStep> { new TutorialStep { title = "Zdania", text = "Dotknij symbolu, by dodać go do zdania.", subMenu = sub } };
            try
            {
                Tutorial_PopUp.Instance.Enable(steps);
                var shown = AppFixture.Run("wait 0.3", "tree Canvas/Tutorial_PopUp");
                Assert.Contains("Pomoc dla:", shown);
                Assert.Contains(" -  Usuwanie", shown);
                Assert.Contains("Dotknij symbolu, by dodać go do zdania.", shown);
                Assert.Contains("[speech] Dotknij symbolu", Printed("call Canvas/Tutorial_PopUp Read", "wait 0.3"));
            }
            finally { Tutorial_PopUp.Instance.Disable(); UnityEngine.Object.Destroy(sub.gameObject); }
        }

        [Fact]
        public void BatteryShowsTheLevelAndWarnsOnceWhenLow()
        {
            AppFixture.EnterApp();
            var old = StandIn.BatteryLevel;
            try
            {
                StandIn.BatteryLevel = 0.8f;
                Assert.Contains("text \"80 %\"", AppFixture.Run("wait 1.2", "tree Canvas/View_LeftMenu/Battery"));
                StandIn.BatteryLevel = 0.05f;
                var low = AppFixture.Run("wait 2.2", "tree Canvas");
                Assert.Contains("text \"5 %\"", low);
                Assert.Single(System.Text.RegularExpressions.Regex.Matches(low, "Niski poziom baterii"));   // once, not every second
            }
            finally { StandIn.BatteryLevel = old; AppFixture.Run("wait 1.2"); }
        }

        [Fact]
        public void AccessibilitySettingsOpenAfterTheQuestion()
        {
            AppFixture.EnterApp();
            AppFixture.Run("click Canvas/View_Menu/GoToSettings", "wait 0.5", "click Canvas/View_Settings/AccessibilitySettings", "wait 0.3");
            Assert.Contains("Otworzyć ustawienia dostępności Androida?", AppFixture.Run("tree Canvas/PopUpYesNo(Clone)"));
            Assert.Contains("[open settings] android.settings.ACCESSIBILITY_SETTINGS", Printed("click Canvas/PopUpYesNo(Clone)/Yes", "wait 0.3"));
            AppFixture.Run("click Canvas/View_Settings/Decline", "wait 0.5");
        }
    
        [Fact]
        public void ProductSiteOpensAfterTheQuestion()
        {
            AppFixture.EnterApp();
            AppFixture.Run("call Config_CYRORIX EnterTIMWWW", "wait 0.3");
            Assert.Contains("Przejść na stronę WWW aplikacji CYRORIX?", AppFixture.Run("tree Canvas/PopUpYesNo(Clone)"));
            Assert.Contains("[open url] https://www.product-site.example", Printed("click Canvas/PopUpYesNo(Clone)/Yes", "wait 0.3"));
        }
    }
}
