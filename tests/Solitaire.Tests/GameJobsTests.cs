using System.IO;
using System.Linq;
using Features.Gameplay.Data;
using GameServerStub;
using IxbeLor.UserWallet.Data;
using Xunit;

namespace Solitaire.Tests
{
    /// <summary>The game jobs (issue 14): tournaments and the Solitaire game, driven from the program's start.</summary>
    [Collection("Player")]
    public class GameJobsTests
    {
        private const string Item = "HomeTabController/view/dynamicVerticalScrollRect/scrollRect/Content/TournamentItemController(Clone)#";
        private const string Game = "SolitaireGameplayScreenController/view/";

        /// <summary>A new user signs up as a guest with the name the popup offers.</summary>
        private static User SignUp(TestGame game)
        {
            game.WaitFor("SignUpPopupController/view/applyButton");
            for (int i = 0; i < 3 && game.Server.State.Users.Count == 0; i++)
            {
                game.Do("wait 3");
                game.Do("click SignUpPopupController/view/applyButton");
                game.Player.WaitUntil(() => game.Server.State.Users.Count == 1, 10);
            }
            return game.Server.State.Users.Values.Single();
        }

        /// <summary>A user the server has taken through onboarding, back on the home screen after a restart.</summary>
        private static User ReturningUser(TestGame game)
        {
            User user = SignUp(game);
            user.SolitaireOnboardingDone = true;
            game.Restart();
            game.WaitFor("SolitaireHomeScreenController/view/bottomNavController/view/homeButton");
            game.Do("wait 5");
            if (game.Screen().Contains("LevelUpPopupController/view/collectButton"))
            {
                game.Do("click LevelUpPopupController/view/collectButton");
                game.Do("wait 3");
            }
            return user;
        }

        /// <summary>Joins the N-th tournament of the lobby with its Play button and waits for the dealt board.</summary>
        private static TournamentRun Join(TestGame game, User user, int item)
        {
            game.Do($"click {Item}{item}/playButton");
            game.WaitFor(Game + "submitButton", 30);
            return user.Tournaments.Single();
        }

        /// <summary>The face of the top card of each column, as the screen shows it.</summary>
        private static string[] ColumnTops(TestGame game) => Enumerable.Range(1, 7).Select(i => game.Screen().Split('\n')
            .Where(l => l.Contains($"columnsView/Column_{i}/cardsObject/") && l.Contains("[image: ")).Select(l => l.Substring(l.IndexOf("[image: ") + 8).TrimEnd(']')).LastOrDefault()).ToArray();

        /// <summary>The path of the card showing FACE ("Ace of Diamonds") on the screen.</summary>
        private static string Card(TestGame game, string face)
        {
            string line = game.Screen().Split('\n').Single(l => l.EndsWith($"[image: {face}]"));
            return line.Substring(0, line.IndexOf(": ")) + "/button";
        }

        private static string Score(TestGame game) => game.Screen().Split('\n').Single(l => l.Contains(Game + "scoreBalanceController")).Split('"')[1];

        [Fact]
        public void LobbyListsServerTournamentsWithFeesPrizesAndInfo()
        {
            using var game = new TestGame();
            ReturningUser(game);
            string lobby = game.Screen();
            foreach (string text in new[] { "\"Practice Duel\"", "entryFeeAmountText: \"20\"", "prizePoolAmountText: \"36\"", "\"Cash Duel\"", "entryFeeAmountText: \"$1\"", "prizePoolAmountText: \"$1.8\"" })
            {
                Assert.Contains(text, lobby);
            }
            game.Do($"click {Item}1/tournamentItemButton");
            string info = game.WaitFor("TournamentPlayInfoPopupController/view/titleText: \"Practice Duel\"");
            Assert.Contains("howToPlaySecondStep: \"2. You have 300sec to win as\"", info);
            Assert.Contains("firstPlace/amountText: \"36\"", info);
            game.Do("click TournamentPlayInfoPopupController/view/closeButton");
            Assert.DoesNotContain("TournamentPlayInfoPopupController/view/titleText", game.Screen());
        }

        [Fact]
        public void JoinTakesEntryFeeOnServerAndDealsTheServersBoard()
        {
            using var game = new TestGame();
            User user = ReturningUser(game);
            TournamentRun run = Join(game, user, 1);
            game.Do("wait 3");
            Assert.Equal(80, user.Balance(CurrencyType.VirtualCurrency));
            var columns = run.Game.ColumnCards;
            var dealt = new[] { columns.Column1, columns.Column2, columns.Column3, columns.Column4, columns.Column5, columns.Column6, columns.Column7 };
            Assert.Equal(dealt.Select(c => c.Last().Value + " of " + c.Last().Type), ColumnTops(game));
            Assert.Equal(28, game.Screen().Split('\n').Count(l => l.Contains("columnsView/Column_") && l.Contains("[image: ")));
        }

        [Fact]
        public void TutorialBoardPlaysByTheRulesWithPointsAndUndo()
        {
            using var game = new TestGame();
            SignUp(game);
            game.WaitFor("onboardingGO/onboardingSkipButton", 30);
            game.Do("wait 3");
            game.Do("click " + Card(game, "Ace of Diamonds"));
            game.Do("wait 2");
            Assert.Contains("foundationView/Foundation_1/cardsObject/cardViewPrefab(Clone): [draggable] [image: Ace of Diamonds]", game.Screen());
            Assert.Equal("100", Score(game));
            string before = game.Screen();
            game.Do("click " + Card(game, "Queen of Diamonds"));
            game.Do($"drag {Card(game, "Queen of Diamonds")} {Card(game, "King of Hearts")}");
            game.Do($"drag {Card(game, "Queen of Spades")} foundationView/Foundation_2");
            game.Do("wait 2");
            Assert.Equal(before, game.Screen());
            game.Do($"drag {Card(game, "King of Hearts")} columnsView/Column_1");
            game.Do("wait 2");
            Assert.Contains("Column_1/cardsObject/cardViewPrefab(Clone): [draggable] [image: King of Hearts]", game.Screen());
            Assert.Contains("[image: Three of Hearts]", game.Screen());
            Assert.Equal("120", Score(game));
            game.Do("click " + Game + "undoButton");
            game.Do("wait 2");
            Assert.Contains("Column_3/cardsObject/cardViewPrefab(Clone)/cardViewPrefab(Clone)/cardViewPrefab(Clone): [draggable] [image: King of Hearts]", game.Screen());
            Assert.DoesNotContain("[image: Three of Hearts]", game.Screen());
            Assert.Equal("100", Score(game));
            Assert.Contains(Game + "undoButton: [button (not interactable)]", game.Screen());
        }

        private static string Line(TestGame game, string path) => game.Screen().Split('\n').First(l => l.Contains(path));

        [Fact]
        public void ARestartedProgramRestoresTheServersBoardWhichPlaysOnAndIsSavedEvery30Seconds()
        {
            using var game = new TestGame();
            User user = ReturningUser(game);
            var saved = Join(game, user, 1).Game;
            var piles = new[] { saved.DeckCards, saved.ColumnCards.Column2, saved.ColumnCards.Column3, saved.ColumnCards.Column4, saved.ColumnCards.Column5, saved.ColumnCards.Column6, saved.ColumnCards.Column7, saved.ColumnCards.Column1 };
            var pile = piles.First(p => p.Any(c => c.Type == CardType.Spades && c.Value == CardValue.Ace));
            int at = pile.FindIndex(c => c.Type == CardType.Spades && c.Value == CardValue.Ace);
            (pile[at], saved.ColumnCards.Column1[0]) = (saved.ColumnCards.Column1[0], pile[at]);
            pile[at].IsOpened = pile != saved.DeckCards && at == pile.Count - 1;
            saved.ColumnCards.Column1[0].IsOpened = true;
            game.Restart();
            game.WaitFor(Game + "submitButton", 30);
            game.Do("wait 3");
            string timer = Line(game, Game + "timerView/timerText");
            game.Do("click deckView/deckCardPlacement/button");
            game.Do("click " + Card(game, "Ace of Spades"));
            game.Do("wait 2");
            Assert.Matches("deckView/Hand_3/cardsObject/.*\\[image: (?!backSprite)", game.Screen());
            Assert.Contains("Foundation_1/cardsObject/cardViewPrefab(Clone): [draggable] [image: Ace of Spades]", game.Screen());
            Assert.Equal("100", Score(game));
            TournamentRun run = user.Tournaments.Single();
            Assert.Empty(run.Game.FoundationCards.Foundation1);
            game.Do("wait 31");
            Assert.NotEqual(timer, Line(game, Game + "timerView/timerText"));
            Assert.Equal(100, run.Score);
            Assert.Equal(CardValue.Ace, run.Game.FoundationCards.Foundation1.Single().Value);
            Assert.Equal(3, run.Game.HandCards.Hand1.Count + run.Game.HandCards.Hand2.Count + run.Game.HandCards.Hand3.Count);
        }

        [Fact]
        public void SubmitEarlyShowsFinalScoreSubmitsAndTheLeaderboardPrizeReachesTheWallet()
        {
            using var game = new TestGame();
            User user = ReturningUser(game);
            TournamentRun run = Join(game, user, 1);
            run.Opponents.ForEach(o => o.Score = -1);
            game.Do("click " + Game + "submitButton");
            game.Do("wait 1");
            game.Do("click GameplaySubmitPopupController/view/submitButton");
            Assert.Contains("totalScoreAmountText: \"0\"", game.WaitFor("GameplayFinalScorePopupController/view/continueButton"));
            game.Do("click GameplayFinalScorePopupController/view/continueButton");
            string board = game.WaitFor("SolitaireLeaderboardPopupController/view/eventTitle: \"Practice Duel\"");
            Assert.True(run.Submitted && run.GameSubmitted);
            Assert.Equal(1, run.Rank);
            Assert.Contains("placeText: \"1\"", board);
            Assert.Contains("nameText: \"You\"", board);
            game.Do("click SolitaireLeaderboardPopupController/view/collectButton");
            game.Do("wait 5");
            Assert.Equal(116, user.Balance(CurrencyType.VirtualCurrency));
            Assert.DoesNotContain(Game + "submitButton", game.Screen());
        }

        [Fact]
        public void SettingsHowToPlayPagesThenEndNowEndTheGameWithTheFinalScore()
        {
            using var game = new TestGame();
            User user = ReturningUser(game);
            TournamentRun run = Join(game, user, 1);
            game.Do("click " + Game + "settingsButton");
            game.Do("wait 1");
            game.Do("click GameplaySettingsPopupViewController/view/howToPlayButton");
            game.WaitFor("GamePlayHowToPlayPopupViewController/view/nextButtonText: \"Next\"");
            for (int page = 2; page <= 4; page++)
            {
                game.Do("click GamePlayHowToPlayPopupViewController/view/nextButton");
            }
            Assert.Contains("nextButtonText: \"Play now\"", game.Screen());
            game.Do("click GamePlayHowToPlayPopupViewController/view/nextButton");
            game.Do("wait 1");
            Assert.DoesNotContain("GameplaySettingsPopupViewController/view/endNowButton", game.Screen());
            game.Do("click " + Game + "settingsButton");
            game.Do("wait 1");
            game.Do("click GameplaySettingsPopupViewController/view/endNowButton");
            game.WaitFor("GameplayFinalScorePopupController/view/continueButton");
            Assert.True(game.Player.WaitUntil(() => run.GameSubmitted, 10));
        }

        [Fact]
        public void TheTimerRunningOutEndsTheGameAndSubmitsIt()
        {
            using var game = new TestGame();
            User user = ReturningUser(game);
            TournamentRun run = Join(game, user, 1);
            game.Do("wait 302");
            game.WaitFor("GameplayFinalScorePopupController/view/continueButton");
            Assert.True(game.Player.WaitUntil(() => run.GameSubmitted, 10));
        }

        [Fact]
        public void BackgroundPausesOnTheServerWithThePausedPopupAndARestartRestoresTheBoard()
        {
            using var game = new TestGame();
            User user = ReturningUser(game);
            TournamentRun run = Join(game, user, 1);
            game.Do("wait 3");
            string[] tops = ColumnTops(game);
            game.Do("pause");
            game.Do("wait 2");
            Assert.NotNull(run.PausedAt);
            game.Do("resume");
            game.WaitFor("PausedGameplayPopupController/view/resumeButton");
            game.Do("click PausedGameplayPopupController/view/resumeButton");
            game.Do("wait 2");
            Assert.Null(run.PausedAt);
            game.Restart();
            game.WaitFor(Game + "submitButton", 30);
            game.Do("wait 3");
            Assert.Equal(tops, ColumnTops(game));
        }

        [Fact]
        public void NewUserPlaysTheTutorialThenTheWelcomeTournamentAndTheServerCompletesOnboarding()
        {
            using var game = new TestGame();
            User user = SignUp(game);
            game.WaitFor("onboardingGO/onboardingSkipButton", 30);
            game.Do("wait 3");
            game.Do("click onboardingGO/onboardingSkipButton");
            game.WaitFor("GameplayFinalScorePopupController/view/continueButton");
            game.Do("click GameplayFinalScorePopupController/view/continueButton");
            Assert.Contains("prizePoolAmountText: \"175\"", game.WaitFor("SolitaireLeaderboardPopupController/view/eventTitle: \"Tutorial\""));
            game.Do("wait 2");
            game.Do("click SolitaireLeaderboardPopupController/view/collectButton");
            game.WaitFor("GameplayWelcomeTournamentOnboardingPopupController/view/playButton");
            Assert.False(user.SolitaireOnboardingDone);
            game.Do("click GameplayWelcomeTournamentOnboardingPopupController/view/playButton");
            game.WaitFor(Game + "submitButton", 30);
            game.Do("click " + Game + "submitButton");
            game.Do("wait 1");
            game.Do("click GameplaySubmitPopupController/view/submitButton");
            game.WaitFor("GameplayFinalScorePopupController/view/continueButton");
            game.Do("click GameplayFinalScorePopupController/view/continueButton");
            game.WaitFor("SolitaireLeaderboardPopupController/view/eventTitle: \"Welcome\"");
            game.Do("wait 2");
            game.Do("click SolitaireLeaderboardPopupController/view/collectButton");
            Assert.True(game.Player.WaitUntil(() => user.SolitaireOnboardingDone, 10));
            Assert.Equal(1, user.Balance(CurrencyType.Cash));
        }

        [Fact]
        public void AFailedGameSubmitShowsTheGameErrorPopupAndContinueGoesOnToTheLeaderboard()
        {
            using var game = new TestGame();
            User user = ReturningUser(game);
            TournamentRun run = Join(game, user, 1);
            run.Game = null;
            game.Do("click " + Game + "submitButton");
            game.Do("wait 1");
            game.Do("click GameplaySubmitPopupController/view/submitButton");
            string alert = game.WaitFor("GameplayPopupNavManager/AlertPopupController/view/descriptionText: \"The game was not started.\"");
            Assert.Contains("AlertPopupController/view/titleText: \"Oops...\"", alert);
            game.Do("click GameplayPopupNavManager/AlertPopupController/view/acceptButton");
            game.Do("click GameplayFinalScorePopupController/view/continueButton");
            game.WaitFor("SolitaireLeaderboardPopupController/view/eventTitle: \"Practice Duel\"");
            Assert.True(run.Submitted);
            Assert.False(run.GameSubmitted);
        }
    }
}
