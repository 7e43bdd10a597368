using System.Linq;
using GameServerStub;
using UnityEngine;
using Xunit;

namespace Solitaire.Tests
{
    /// <summary>The SDK's test game (scene NorriTro): its debug screen, and the test gameplay display a tournament opens.</summary>
    [Collection("Player")]
    public class NorriTroJobsTests
    {
        private const string Debug = "DebugScreenController/view/";

        private static TestGame Start()
        {
            TestGame game = new TestGame("NorriTro");
            game.WaitFor(Debug + "SignUpButton");
            return game;
        }

        private static void SignUp(TestGame game)
        {
            game.Do("click " + Debug + "SignUpButton");
            game.Do("click SignUpPopupController/view/applyButton");
            Assert.True(game.Player.WaitUntil(() => !game.Screen().Contains("SignUpPopupController"), 15), game.Screen());
        }

        [Fact]
        public void SignUpThenSignOutFromTheDebugScreen()
        {
            using TestGame game = Start();
            SignUp(game);
            User user = Assert.Single(game.Server.State.Users.Values);
            Assert.False(user.IsRegistered);
            Assert.True(IxbeLor.Auth.Managers.AuthManager.Instance.IsUserAuthorized);

            game.Do("click " + Debug + "SignOutButton");
            game.Do("click SignOutPopupController/view/yesButton");
            game.WaitFor(Debug + "SignUpButton");
            Assert.False(IxbeLor.Auth.Managers.AuthManager.Instance.IsUserAuthorized);
            game.Do("click " + Debug + "HomeButton");
            Assert.Contains("You should authorize first", game.Screen());
            Assert.DoesNotContain("HomeScreenController", game.Screen());
        }

        [Fact]
        public void RegisterAndHomeAskASignedOutUserToAuthorizeFirst()
        {
            using TestGame game = Start();
            game.Do("click " + Debug + "RegisterButton");
            Assert.Contains("You should authorize first[this is a test error", game.Screen());
            game.Do("click AlertPopupController/view/acceptButton");
            Assert.DoesNotContain("RegistrationPopupController", game.Screen());

            SignUp(game);
            game.Do("click " + Debug + "RegisterButton");
            game.WaitFor("RegistrationPopupController/view/sendCodeButton");
            game.Do("click RegistrationPopupController/view/closeButton");
            Assert.DoesNotContain("RegistrationPopupController", game.Screen());
        }

        [Fact]
        public void RateUsOpensTheRateUsPopup()
        {
            using TestGame game = Start();
            SignUp(game);
            game.Do("click " + Debug + "RateUsButton");
            game.WaitFor("RateUsPopupController/view/");
        }

        [Fact]
        public void CrashEndsTheProgramAsTheEngineWould()
        {
            using TestGame game = Start();
            game.Do("click " + Debug + "CrashAppButton");
            Assert.True(Application.QuitRequested);
            Assert.Equal(134, Application.ExitCode);
        }

        [Fact]
        public void ApplyPointsTheRequestsAtTheTypedAddressesAndResetPointsThemBack()
        {
            using TestGame game = Start();
            GameServer other = GameServer.Create("http://127.0.0.1:0");
            other.StartAsync().GetAwaiter().GetResult();
            try
            {
                void Apply(string url)
                {
                    game.Do("type " + Debug + "gatewayInputField " + url);
                    game.Do("type " + Debug + "identityInputField " + url);
                    game.Do("click " + Debug + "ApplyButton");
                }

                Apply(other.Url);
                game.Do("click " + Debug + "ResetButton");
                Assert.Contains(Debug + "gatewayInputField: [input: ]", game.Screen());
                game.Restart();
                game.WaitFor(Debug + "SignUpButton");
                SignUp(game);
                Assert.Single(game.Server.State.Users.Values);
                Assert.Empty(other.State.Users.Values);

                game.Do("click " + Debug + "SignOutButton");
                game.Do("click SignOutPopupController/view/yesButton");
                Apply(other.Url);
                game.Restart();
                game.WaitFor(Debug + "SignUpButton");
                SignUp(game);
                Assert.Single(other.State.Users.Values);
                Assert.Single(game.Server.State.Users.Values);
            }
            finally
            {
                other.StopAsync().GetAwaiter().GetResult();
            }
        }
    }
}
