using System;
using System.IO;
using System.Linq;
using GameServerStub;
using Xunit;

namespace Solitaire.Tests
{
    /// <summary>The home screen jobs (issue 15): top bar, tabs and swipe, gifts, store, results, app-launch and out-of-cash sequences, remote settings.</summary>
    [Collection("Player")]
    public class HomeJobsTests
    {
        private const string Home = "SolitaireHomeScreenController/view/";

        /// <summary>A user who signed up and finished the game's onboarding on the server starts the program again.</summary>
        private static TestGame Returning(Action<User> onServer = null)
        {
            TestGame game = new TestGame();
            game.WaitFor("SignUpPopupController/view/applyButton");
            game.Do("wait 3");
            game.Do("click SignUpPopupController/view/applyButton");
            game.WaitFor("onboardingSkipButton");
            User user = game.Server.State.Users.Values.Single();
            user.SolitaireOnboardingDone = true;
            onServer?.Invoke(user);
            game.Restart();
            game.WaitFor(Home + "bottomNavController/view/homeButton");
            return game;
        }

        [Fact]
        public void Explore()
        {
            using TestGame game = Returning();
            File.WriteAllText("/tmp/jh-s1.txt", game.Screen());
            game.Do("wait 30");
            File.WriteAllText("/tmp/jh-s2.txt", game.Screen());
        }
    }
}
