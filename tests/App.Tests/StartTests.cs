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
            AppFixture.Run("wait 2");
            Assert.Equal("Main", SceneManager.GetActiveScene().name);
            string tree = AppFixture.Run("tree");
            Assert.Contains("Canvas", tree);
            Assert.DoesNotContain("Preload", tree);
        }
    }
}
