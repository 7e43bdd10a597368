using System.IO;
using System.Linq;
using GameServerStub;
using Xunit;

namespace Solitaire.Tests
{
    /// <summary>The account jobs (issue 13) driven from the program's start as a new user drives them.</summary>
    [Collection("Player")]
    public class AccountJobsTests
    {
        private const string SignUp = "SignUpPopupController/view/";

        /// <summary>A new user signs up as a guest with the name given; returns the server's user.</summary>
        private static User SignUpGuest(TestGame game, string name)
        {
            game.WaitFor(SignUp + "applyButton");
            game.Do($"type {SignUp}nameInputField {name}");
            game.Do($"click {SignUp}applyButton");
            game.Player.WaitUntil(() => game.Server.State.Users.Values.Any(u => u.UserName == name), 15);
            return game.Server.State.Users.Values.Single();
        }

        [Fact]
        public void StartShowsLandingThenHomeAfterRestart()
        {
            using var game = new TestGame();
            Assert.Contains("progressTextField: \"100%\"", game.WaitFor(SignUp + "applyButton"));
            SignUpGuest(game, "Restarter");
            game.Restart();
            string screen = game.WaitFor("SolitaireHomeScreenController/view/bottomNavController/view/profileButton");
            Assert.DoesNotContain(SignUp, screen);
        }

        [Fact]
        public void GuestSignUpKeepsNameAndPresetAvatarOnServer()
        {
            using var game = new TestGame();
            string first = game.WaitFor(SignUp + "applyButton");
            game.Do($"click {SignUp}refreshNameButton");
            game.Player.WaitUntil(() => game.Screen() != first, 5);
            Assert.DoesNotContain(first.Split('\n').First(l => l.Contains("nameInputField")), game.Screen());
            game.Do($"click {SignUp}changeAvatarButton");
            game.Do("click ChooseAvatarPopupController/view/avatar_3");
            game.Do("click ChooseAvatarPopupController/view/continueButton");
            User user = SignUpGuest(game, "Ann Guest");
            Assert.True(user.OnboardingStarted);
            Assert.Equal("avatar_3", user.AvatarId);
            game.Do("click profileButton");
            File.WriteAllText("/tmp/jobsAccount-screen.txt", game.Screen());
            game.WaitFor("Ann Guest");
        }
    }
}
