using System.IO;
using System.Linq;
using GameServerStub;
using Xunit;

namespace Solitaire.Tests
{
    /// <summary>The deposit jobs (issue 16): deposits, offers and the currency animation, billing unpaid.</summary>
    [Collection("Player")]
    public class DepositJobsTests
    {
        /// <summary>A user past onboarding (registered when asked), back on the home screen after a restart.</summary>
        private static User ReturningUser(TestGame game, bool registered = true)
        {
            game.WaitFor("SignUpPopupController/view/applyButton");
            game.Do("click SignUpPopupController/view/applyButton");
            game.Player.WaitUntil(() => game.Server.State.Users.Count == 1, 15);
            User user = game.Server.State.Users.Values.Single();
            user.SolitaireOnboardingDone = true;
            user.IsRegistered = registered;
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
            File.WriteAllText("/tmp/jobsDeposits-scratch/home.txt", game.Screen());
            game.Do("click storeButton");
            game.Do("wait 3");
            File.WriteAllText("/tmp/jobsDeposits-scratch/store.txt", game.Screen());
            game.Do("click depositPackage2/depositButton");
            game.Do("wait 3");
            File.WriteAllText("/tmp/jobsDeposits-scratch/info.txt", game.Screen());
        }
    }
}
