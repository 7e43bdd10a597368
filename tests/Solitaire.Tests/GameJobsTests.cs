using System.IO;
using System.Linq;
using GameServerStub;
using Xunit;

namespace Solitaire.Tests
{
    /// <summary>The game jobs (issue 14): tournaments and the Solitaire game, driven from the program's start.</summary>
    [Collection("Player")]
    public class GameJobsTests
    {
        /// <summary>A user the server has taken through onboarding, back on the home screen after a restart.</summary>
        private static User ReturningUser(TestGame game)
        {
            game.WaitFor("SignUpPopupController/view/applyButton");
            game.Do("click SignUpPopupController/view/applyButton");
            game.Player.WaitUntil(() => game.Server.State.Users.Count == 1, 15);
            User user = game.Server.State.Users.Values.Single();
            user.SolitaireOnboardingDone = true;
            game.Restart();
            game.WaitFor("SolitaireHomeScreenController/view/bottomNavController/view/homeButton");
            return user;
        }

        [Fact]
        public void Scratch()
        {
            using var game = new TestGame();
            ReturningUser(game);
            game.Do("wait 5");
            File.WriteAllText("/tmp/jobsGame-scratch/home.txt", game.Screen());
        }
    }
}
