using System;
using System.Linq;
using GameServerStub;
using Xunit;

namespace Solitaire.Tests
{
    /// <summary>The meta features (VIP, quests, challenges, stamps, streaks, levels, daily reward, gifts, invites, trophy royale).</summary>
    [Collection("Player")]
    public class MetaJobsTests
    {
        /// <summary>A user who signed up and finished the game's onboarding on the server comes back: the home screen and its app-launch sequence.</summary>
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
            return game;
        }

        [Fact]
        public void Explore()
        {
            using TestGame game = Returning(u => { u.OnboardingStarted = true; u.LiveOpsUnlocked = true; });
            game.Do("wait 20");
            Console.Error.WriteLine("SCREEN:\n" + game.Screen());
        }
    }
}
