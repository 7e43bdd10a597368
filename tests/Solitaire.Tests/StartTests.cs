/*
 * Start-up tests that build a named scene through the start's own code, drive the Player by screen
 * text and clicks, then tear the engine down; the Player collection keeps them from running in
 * parallel.
 */
using System;
using System.IO;
using IxbeLor.Managers;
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
        /// <summary>Builds the scene with the start's own code on a fresh device (no stored user), runs the check, then quits.</summary>
        private static void Run(string scene, Action<Player> check)
        {
            // A random folder under the temp path gives each run empty persistent data, so no user
            // stored by an earlier run is found.
            Application.SetPersistentDataPath(Path.Combine(Path.GetTempPath(), "solitaire-tests", Path.GetRandomFileName()));
            Player player = new Player { RealTime = false, Output = TextWriter.Null };
            try
            {
                player.Start(() => Start.Scene.Build(scene));
                check(player);
            }
            finally
            {
                // These calls sit in finally so the next test starts a fresh engine even after a
                // failed assertion.
                player.Quit();
                player.Shutdown();
                Player.Reset();
            }
        }

        [Fact]
        public void NewUserSeesLoadingThenLandingWithSignUpPopup() => Run("Solitaire", player =>
        {
            Assert.Contains("SolitaireLoadingScreenController/view/", player.Screen());
            // The sign-up popup appears only after loading, so frames run for up to 10 seconds;
            // the assertion fails if it never shows.
            Assert.True(player.WaitUntil(() => player.Screen().Contains("SignUpPopupController/view/applyButton"), 10));
            Assert.True(player.Find("SolitaireLandingScreenController/view").activeInHierarchy);
            Assert.Contains("SignUpPopupController/view/nameInputField: [input:", player.Screen());
            Assert.Equal(16, GameServiceManager.Instance.SDKConfiguration.AppLaunchConfigurationObject.configurationData.AppLaunchNodes.Count);
        });

        [Fact]
        public void NorriTroShowsTheDebugScreen() => Run("NorriTro", player =>
        {
            Assert.True(player.WaitUntil(() => player.Screen().Contains("DebugScreenController/view/SignUpButton: [button]"), 10));
            player.Click("DebugScreenController/view/SignUpButton");
            Assert.Contains("SignUpPopupController/view/closeButton: [button]", player.Screen());
        });
    }
}
