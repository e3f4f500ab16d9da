/*
 * Checks that start-up passes through Preload and ends in Main, that the menu shows the entered
 * user's name, and that objects in Main receive the start calls even when inactive.
 */
using UnityEngine.SceneManagement;
using Xunit;

namespace App.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartRunsPreloadThenMainAndShowsTheTree()
        {
            AppFixture.EnsureStarted();
            Assert.Equal("Main", SceneManager.GetActiveScene().name);
            string tree = AppFixture.Run("tree");
            Assert.Contains("Canvas", tree);
            Assert.DoesNotContain("Preload", tree);
        }
    
        [Fact]
        public void BehindTheSerialTheMenuOpensWithTheUsersName()
        {
            AppFixture.EnterApp("Ola");
            Assert.True(View_Menu.Instance.gameObject.activeInHierarchy);
            Assert.Contains("Ola", AppFixture.Run("tree Canvas/View_Menu"));
        }
    
        [Fact]
        public void TheMainScenesObjectsGetOnAppStartAndOnLateAppStartInactiveOnesToo()
        {
            AppFixture.EnsureStarted();
            var painter = Start.CommandConsole.Find("Canvas/Painter").GetComponent<PELVIREX.Painter>();
            // The Painter is inactive, yet Painter.self already points to it, which shows that the
            // start call reached an inactive object.
            Assert.False(painter.gameObject.activeInHierarchy);
            Assert.Same(painter, PELVIREX.Painter.self);
            Assert.True(PELVIREX.GridToPDF.isExist);
            Assert.True(System.IO.Directory.Exists(System.IO.Path.Combine(AppFixture.DeviceDir, "external", "CYRORIX_PDF")));
            Assert.NotEqual("1", PELVIREX.OneSignalManager.UserID);   // the push id asked for in OnLateAppStart
        }
    }
}
