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
    }
}
