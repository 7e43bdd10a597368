/*
 * Drives the NorriTro scene's debug screen in the player, checking the player's screen dump, the
 * auth state and the game server stub's records. Start opens the scene and waits for the debug
 * screen. SignUp creates a guest. Join goes home and plays a named tournament, returning the
 * server's run so tests can watch its score, pause and submit fields. Each test that calls Join
 * calls SignUp first.
 */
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

        private const string Display = "GameManager/testGameplayDisplayController/";

        private static TestGame Start()
        {
            // Waiting for the sign-up button makes sure the debug screen is up before any test
            // clicks.
            TestGame game = new TestGame("NorriTro");
            game.WaitFor(Debug + "SignUpButton");
            return game;
        }

        private static void SignUp(TestGame game)
        {
            game.Do("click " + Debug + "SignUpButton");
            game.Do("click SignUpPopupController/view/applyButton");
            // Sign-up is done once its popup leaves the screen, with a limit of 15.
            Assert.True(game.Player.WaitUntil(() => !game.Screen().Contains("SignUpPopupController"), 15), game.Screen());
        }

        /// <summary>Home from the debug screen, then "play" on the tournament named so: the test gameplay display opens.</summary>
        private static TournamentRun Join(TestGame game, string tournament = "Free Roll")
        {
            game.Do("click " + Debug + "HomeButton");
            // Gathers the tournament name lines in screen order, once the wanted name has
            // appeared.
            string[] names = game.WaitFor("tournamentNameText: \"" + tournament + "\"").Split('\n').Where(l => l.Contains("/tournamentNameText: ")).ToArray();
            // The 1-based position gives the card's "#n" index. If "Free Roll" is the second name,
            // item is 2 and the click goes to "TournamentItemController(Clone)#2/playButton".
            int item = System.Array.FindIndex(names, l => l.EndsWith("\"" + tournament + "\"")) + 1;
            game.Do($"click TournamentItemController(Clone)#{item}/playButton");
            game.WaitFor(Display + "timerText");
            // Asserts that exactly one user and one run exist, and returns that run.
            return Assert.Single(Assert.Single(game.Server.State.Users.Values).Tournaments);
        }

        [Fact]
        public void SignUpThenSignOutFromTheDebugScreen()
        {
            using TestGame game = Start();
            SignUp(game);
            // Sign-up makes a single server user who is authorized but not registered.
            User user = Assert.Single(game.Server.State.Users.Values);
            Assert.False(user.IsRegistered);
            Assert.True(IxbeLor.Auth.Managers.AuthManager.Instance.IsUserAuthorized);

            game.Do("click " + Debug + "SignOutButton");
            game.Do("click SignOutPopupController/view/yesButton");
            game.WaitFor(Debug + "SignUpButton");
            Assert.False(IxbeLor.Auth.Managers.AuthManager.Instance.IsUserAuthorized);
            game.Do("click " + Debug + "HomeButton");
            // With the user signed out, Home only shows the authorize error and the home screen
            // does not open.
            Assert.Contains("You should authorize first", game.Screen());
            Assert.DoesNotContain("HomeScreenController", game.Screen());
        }

        [Fact]
        public void RegisterAsksASignedOutUserToAuthorizeFirstThenRegistersTheGuest()
        {
            using TestGame game = Start();
            game.Do("click " + Debug + "RegisterButton");
            // Register on a signed-out user raises the authorize error, and no registration popup
            // follows.
            Assert.Contains("You should authorize first[this is a test error", game.Screen());
            game.Do("click AlertPopupController/view/acceptButton");
            Assert.DoesNotContain("RegistrationPopupController", game.Screen());

            SignUp(game);
            game.Do("click " + Debug + "RegisterButton");
            const string Reg = "RegistrationPopupController/view/";
            game.WaitFor(Reg + "sendCodeButton");
            // Each pair names an input: "firstName" gives "firstNameInputField".
            foreach ((string field, string text) in new[] { ("firstName", "Nora"), ("lastName", "Tro"), ("email", "nora@example.com"), ("phone", "2025550190"), ("zipCode", "10001") })
            {
                game.Do($"type {Reg}{field}InputField {text}");
            }
            game.Do($"select {Reg}yearDropDown 30");
            game.Do($"select {Reg}monthDropDown 2");
            game.Do($"select {Reg}dayDropDown 9");
            game.Do($"click {Reg}sendCodeButton");
            // The SMS code is stored under "+1" plus the typed phone number.
            Assert.True(game.Player.WaitUntil(() => game.Server.State.SmsCodes.ContainsKey("+12025550190"), 5), game.Screen());
            game.Do($"type {Reg}codeInputField {game.Server.State.SmsCodes["+12025550190"]}");
            Assert.True(game.Player.WaitUntil(() => !game.Screen().Contains(Reg), 10), game.Screen());
            User user = Assert.Single(game.Server.State.Users.Values);
            Assert.True(user.IsRegistered);
            // The registered user keeps the typed first name and the phone in "+1" form.
            Assert.Equal(("Nora", "+12025550190"), (user.FirstName, user.Phone));
        }

        [Fact]
        public void ATournamentJoinedFromHomeOpensTheTestDisplayWhoseScoreReachesTheServer()
        {
            using TestGame game = Start();
            SignUp(game);
            TournamentRun run = Join(game);
            Assert.Contains(Display + "currentScoreText: \"0\"", game.Screen());

            // A typed score alone is not sent yet. Only the added point reaches the server, as the
            // score of 1 below shows.
            game.Do("type " + Display + "scoreAmountInputField 57");
            game.Do("click " + Display + "AddOnePointButton");
            Assert.True(game.Player.WaitUntil(() => run.Score == 1, 5));
            // the app goes to the background: the typed score and the pause reach the server; back, the paused popup resumes the game
            game.Do("pause");
            // On pause, the typed 57 replaces the score and a pause time is recorded.
            Assert.True(game.Player.WaitUntil(() => run.Score == 57 && run.PausedAt != null, 5));
            game.Do("resume");
            game.WaitFor("PausedGameplayPopupController/view/resumeButton");
            game.Do("click PausedGameplayPopupController/view/resumeButton");
            // Resuming from the popup clears the pause time on the server.
            Assert.True(game.Player.WaitUntil(() => run.PausedAt == null, 5));
            game.Do("click " + Display + "SubmitButton");
            game.WaitFor("LeaderboardPopupController/view/currentUserItem/scoreText: \"57\"");
            Assert.True(run.Submitted);
            Assert.Equal(57, run.Score);
            Assert.Contains("LeaderboardPopupController/view/eventTitle: \"Free Roll\"", game.Screen());
            // Submitting closes the test display and opens the tournament's leaderboard.
            Assert.DoesNotContain(Display, game.Screen());
        }

        [Fact]
        public void SubmitWithoutATypedScoreSubmitsNothingAndTheTimerRunningOutSubmitsTheTypedOne()
        {
            using TestGame game = Start();
            SignUp(game);
            TournamentRun run = Join(game);
            game.Do("click " + Display + "SubmitButton");
            game.Do("wait 2");
            // With no typed score, Submit leaves the run unsubmitted and the display open.
            Assert.False(run.Submitted);
            Assert.Contains(Display + "SubmitButton", game.Screen());
            Assert.DoesNotContain("LeaderboardPopupController", game.Screen());

            // the display's countdown ends a second or two after the server's (here the player's clock runs fast): its final score is taken
            game.Do("type " + Display + "scoreAmountInputField 44");
            // Waits up to 310 for the display's countdown to reach 2.
            game.WaitFor(Display + "timerText: \"2\"", 310);
            // Moves the join time back by the template's duration plus one second, so the run's
            // time is over on the server. With a 300-second template, JoinedAt becomes 301 seconds
            // ago.
            run.JoinedAt = System.DateTime.UtcNow.AddSeconds(-run.Template.Duration - 1);
            game.WaitFor("LeaderboardPopupController/view/currentUserItem/scoreText: \"44\"");
            Assert.Equal((true, 44), (run.Submitted, run.Score));
        }

        [Fact]
        public void AGameLeftOpenIsRestoredAtStartInTheTestDisplay()
        {
            using TestGame game = Start();
            SignUp(game);
            TournamentRun run = Join(game);
            game.Do("click " + Display + "AddOnePointButton");
            Assert.True(game.Player.WaitUntil(() => run.Score == 1, 5));

            // After the restart, the open run comes back in the test display with its score of 1,
            // not on the debug screen.
            game.Restart();
            string screen = game.WaitFor(Display + "timerText");
            Assert.Contains(Display + "currentScoreText: \"1\"", screen);
            Assert.DoesNotContain("DebugScreenController/view", screen);
            game.Do("type " + Display + "scoreAmountInputField 30");
            game.Do("click " + Display + "SubmitButton");
            game.WaitFor("LeaderboardPopupController/view/currentUserItem/scoreText: \"30\"");
            Assert.True(run.Submitted);
            Assert.Equal(30, run.Score);
            // Submitting the restored game adds no second run.
            Assert.Single(Assert.Single(game.Server.State.Users.Values).Tournaments);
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
            // The crash button sets both the crash and quit flags.
            Assert.True(Application.Crashed);
            Assert.True(Application.QuitRequested);
            // Shutting the player down returns exit code 134.
            Assert.Equal(134, game.Player.Shutdown());
        }

        [Fact]
        public void ApplyPointsTheRequestsAtTheTypedAddressesAndResetPointsThemBack()
        {
            using TestGame game = Start();
            // A second server at port 0 takes a port the system assigns, and its Url is what gets
            // typed.
            GameServer other = GameServer.Create("http://127.0.0.1:0");
            // The async start is run on the thread pool and waited on synchronously.
            System.Threading.Tasks.Task.Run(() => other.StartAsync()).GetAwaiter().GetResult();
            try
            {
                // The same address goes into both the gateway and the identity fields before
                // Apply.
                void Apply(string url)
                {
                    game.Do("type " + Debug + "gatewayInputField " + url);
                    game.Do("type " + Debug + "identityInputField " + url);
                    game.Do("click " + Debug + "ApplyButton");
                }

                Apply(other.Url);
                // Reset empties the gateway field, so after the restart sign-up reaches the
                // default server and the other server gets no users.
                game.Do("click " + Debug + "ResetButton");
                Assert.Contains(Debug + "gatewayInputField: [input: ]", game.Screen());
                game.Restart();
                game.WaitFor(Debug + "SignUpButton");
                SignUp(game);
                Assert.Single(game.Server.State.Users.Values);
                Assert.Empty(other.State.Users.Values);

                game.Do("click " + Debug + "SignOutButton");
                game.Do("click SignOutPopupController/view/yesButton");
                // Applied without a reset, the address takes effect after the restart: the new
                // guest is created on the other server, and the default server keeps only its
                // earlier user.
                Apply(other.Url);
                game.Restart();
                game.WaitFor(Debug + "SignUpButton");
                SignUp(game);
                Assert.Single(other.State.Users.Values);
                Assert.Single(game.Server.State.Users.Values);
            }
            finally
            {
                // The other server is stopped even when an assertion fails.
                System.Threading.Tasks.Task.Run(() => other.StopAsync()).GetAwaiter().GetResult();
            }
        }
    }
}
