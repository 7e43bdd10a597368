using System.IO;
using UnityEngine;
using Xunit;

namespace Solitaire.Tests
{
    /// <summary>One engine per process: every test that runs the player belongs to this collection.</summary>
    [CollectionDefinition("Player", DisableParallelization = true)]
    public class PlayerCollection
    {
    }

    [Collection("Player")]
    public class StartTests
    {
        [Fact]
        public void NewUserSeesLoadingThenLandingWithSignUpPopup()
        {
            Application.SetPersistentDataPath(Path.Combine(Path.GetTempPath(), "solitaire-tests", Path.GetRandomFileName()));
            Player player = new Player { RealTime = false, Output = TextWriter.Null };
            try
            {
                player.Start(() => Start.Scene.Build("Solitaire"));
                Assert.Contains("SolitaireLoadingScreenController/view/", player.Screen());
                Assert.True(player.WaitUntil(() => player.Screen().Contains("SignUpPopupController/view/applyButton"), 10));
                Assert.True(player.Find("SolitaireLandingScreenController/view").activeInHierarchy);
                Assert.Contains("SignUpPopupController/view/nameInputField: [input:", player.Screen());
            }
            finally
            {
                player.Quit();
                player.Shutdown();
                Player.Reset();
            }
        }
    }
}
