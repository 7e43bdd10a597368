/*
 * Tests the tournament and Solitaire jobs by driving a TestGame from the program's start against
 * the GameServerStub, reading the screen as text lines of the form "path: [tags] value". Helpers
 * sign up or wait for the home tab, join a lobby row by its 1-based number, submit early and pass
 * the final score, and read cards, column tops and the score back from the screen. Many tests edit
 * the server's stored TournamentRun, its game board or the seed JSON, then Restart so that the
 * client loads the edited state. The class shares the "Player" collection with the deposit tests,
 * so its tests never run alongside those.
 */
using System;
using System.IO;
using System.Linq;
using Features.Gameplay.Data;
using GameServerStub;
using IxbeLor.UserWallet.Data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Solitaire.Tests
{
    /// <summary>The game jobs: tournaments and the Solitaire game, driven from the program's start.</summary>
    [Collection("Player")]
    public class GameJobsTests
    {
        /// <summary>
        /// Ends with '#', so a row number appended to it selects that lobby row.
        /// </summary>
        private const string Item = "HomeTabController/view/dynamicVerticalScrollRect/scrollRect/Content/TournamentItemController(Clone)#";
        private const string Game = "SolitaireGameplayScreenController/view/";

        /// <summary>A new user signs up as a guest with the name the popup offers.</summary>
        private static User SignUp(TestGame game)
        {
            game.WaitFor("SignUpPopupController/view/applyButton");
            // Up to three tries, stopping once the server has a user; each waits, taps Apply, and
            // gives the server up to 10 to register the user.
            for (int i = 0; i < 3 && game.Server.State.Users.Count == 0; i++)
            {
                game.Do("wait 3");
                game.Do("click SignUpPopupController/view/applyButton");
                game.Player.WaitUntil(() => game.Server.State.Users.Count == 1, 10);
            }
            return game.User;
        }

        /// <summary>The returning user on the home screen, once its start has settled.</summary>
        private static User Home(TestGame game)
        {
            // A fixed wait for the launch's requests and popups to settle.
            game.Do("wait 5");
            return game.User;
        }

        /// <summary>Joins the N-th tournament of the lobby with its Play button and waits for the dealt board.</summary>
        private static TournamentRun Join(TestGame game, User user, int item)
        {
            game.Do($"click {Item}{item}/playButton");
            game.WaitFor(Game + "submitButton", 30);
            // Single throws unless this is the user's only run, so it must be the first join.
            return user.Tournaments.Single();
        }

        /// <summary>The lobby's number of the tournament named NAME.</summary>
        private static int ItemOf(TestGame game, string name) =>
            1 + game.Screen().Split('\n').Where(l => l.Contains("TournamentItemController(Clone)/tournamentNameText")).ToList().FindIndex(l => l.EndsWith($"\"{name}\""));

        /// <summary>Submit, then Submit in its confirmation popup.</summary>
        private static void SubmitEarly(TestGame game)
        {
            game.Do("click " + Game + "submitButton");
            // The wait gives the confirmation popup time to appear.
            game.Do("wait 1");
            game.Do("click GameplaySubmitPopupController/view/submitButton");
        }

        /// <summary>Waits for the final score popup and continues from it; returns the screen it showed.</summary>
        private static string FinalScore(TestGame game)
        {
            // The screen is captured before Continue, so the caller can still read the scores.
            string screen = game.WaitFor("GameplayFinalScorePopupController/view/continueButton");
            game.Do("click GameplayFinalScorePopupController/view/continueButton");
            return screen;
        }

        /// <summary>The face of the top card of each column, as the screen shows it.</summary>
        private static string[] ColumnTops(TestGame game) => Enumerable.Range(1, 7).Select(i => game.Screen().Split('\n')
            .Where(l => l.Contains($"columnsView/Column_{i}/cardsObject/") && l.Contains("[image: ")).Select(l => l.Substring(l.IndexOf("[image: ") + 8).TrimEnd(']')).LastOrDefault()).ToArray();

        /// <summary>The path of the card showing FACE ("Ace of Diamonds") on the screen.</summary>
        private static string Card(TestGame game, string face)
        {
            // Single throws unless exactly one card shows that face; the element path before ": "
            // plus "/button" gives the tap target.
            string line = game.Screen().Split('\n').Single(l => l.EndsWith($"[image: {face}]"));
            return line.Substring(0, line.IndexOf(": ")) + "/button";
        }

        /// <summary>
        /// The score is the text between the first pair of quotes on the score line.
        /// </summary>
        private static string Score(TestGame game) => game.Screen().Split('\n').Single(l => l.Contains(Game + "scoreBalanceController")).Split('"')[1];

        [Fact]
        public void LobbyListsServerTournamentsWithFeesPrizesAndInfo()
        {
            using var game = TestGame.Returning();
            Home(game);
            string lobby = game.Screen();
            // The coin tournament shows plain numbers and the cash one shows $ amounts.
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
            // a sale on a fee in coins: the lobby shows the plain entry fee, not the cash sale's look
            JObject practice = (JObject)game.Server.State.Seed.Raw["tournaments"][0];
            // A sale window from yesterday to tomorrow makes the sale current.
            practice["saleStartDate"] = DateTime.UtcNow.AddDays(-1);
            practice["saleEndDate"] = DateTime.UtcNow.AddDays(1);
            practice["saleEntryFees"] = JArray.Parse("[{\"walletType\": \"VirtualCurrency\", \"balance\": 10}]");
            game.Restart();
            // Waits for the cash row so the lobby has loaded, then checks that the coin fee still
            // reads 20.
            Assert.Contains("entryFeeAmountText: \"20\"", game.WaitFor("entryFeeAmountText: \"$1\"", 60));
        }

        [Fact]
        public void TheReplayInfoPopupNamesTheTournamentAndPlayJoinsIt()
        {
            using var game = TestGame.Returning();
            User user = Home(game);
            int item = ItemOf(game, "Replay Rally");
            game.Do($"click {Item}{item}/replayInfoButton");
            // Line gives the first line that contains the path.
            Assert.Contains("Replay Rally", Line(game, "TournamentReplayInfoPopupController/view/tournamentText"));
            game.Do("click TournamentReplayInfoPopupController/view/closeButton");
            game.Do("wait 2");
            Assert.DoesNotContain("TournamentReplayInfoPopupController/view", game.Screen());
            // Closing the info popup joins nothing.
            Assert.Empty(user.Tournaments);
            game.Do($"click {Item}{item}/replayInfoButton");
            game.Do("wait 1");
            game.Do("click TournamentReplayInfoPopupController/view/playButton");
            game.WaitFor(Game + "submitButton", 30);
            Assert.Equal("Replay Rally", user.Tournaments.Single().Template.Name);
            // The user starts with 100 coins, so the replay's fee was 10.
            Assert.Equal(90, user.Balance(CurrencyType.VirtualCurrency));
        }

        [Fact]
        public void JoinTakesEntryFeeOnServerAndDealsTheServersBoard()
        {
            using var game = TestGame.Returning();
            User user = Home(game);
            TournamentRun run = Join(game, user, 1);
            // The wait lets the fee reach the server's wallet.
            game.Do("wait 3");
            // 100 coins minus Practice Duel's entry fee of 20.
            Assert.Equal(80, user.Balance(CurrencyType.VirtualCurrency));
            var columns = run.Game.ColumnCards;
            var dealt = new[] { columns.Column1, columns.Column2, columns.Column3, columns.Column4, columns.Column5, columns.Column6, columns.Column7 };
            // Each column's top card on screen matches the last card of the server's dealt column.
            Assert.Equal(dealt.Select(c => c.Last().Value + " of " + c.Last().Type), ColumnTops(game));
            // 28 cards lie in the columns: 1+2+...+7.
            Assert.Equal(28, game.Screen().Split('\n').Count(l => l.Contains("columnsView/Column_") && l.Contains("[image: ")));
        }

        [Fact]
        public void ACashTournamentFromABlockedLocationShowsTheLocationPopupAndTakesNoFee()
        {
            using var game = TestGame.Returning();
            User user = Home(game);
            // Cash and bonus cash are summed, since a fee could come from either.
            decimal cash = user.Balance(CurrencyType.Cash) + user.Balance(CurrencyType.BonusCash);
            // A static fix that the game's location service reports; the finally block clears it
            // so later tests see no fix.
            UnityEngine.LocationService.Fix = new UnityEngine.LocationInfo { latitude = 56f, longitude = -106f };
            try
            {
                game.Do($"click {Item}2/playButton");
                // The location alert shows in place of the join.
                Assert.Contains("Your location does not", game.WaitFor("PopupNavManager/AlertPopupController/view/descriptionText"));
            }
            finally
            {
                UnityEngine.LocationService.Fix = null;
            }
            Assert.Empty(user.Tournaments);
            // Neither a run nor a change in money follows.
            Assert.Equal(cash, user.Balance(CurrencyType.Cash) + user.Balance(CurrencyType.BonusCash));
        }

        [Fact]
        public void TutorialBoardPlaysByTheRulesWithPointsAndUndo()
        {
            // A game with no user starts at sign-up and then the tutorial board.
            using var game = new TestGame();
            SignUp(game);
            game.WaitFor("onboardingGO/onboardingSkipButton", 30);
            game.Do("wait 3");
            // Tapping the ace moves it to the first foundation and scores 100.
            game.Do("click " + Card(game, "Ace of Diamonds"));
            game.Do("wait 2");
            Assert.Contains("foundationView/Foundation_1/cardsObject/cardViewPrefab(Clone): [draggable] [image: Ace of Diamonds]", game.Screen());
            Assert.Equal("100", Score(game));
            // The screen is kept so the three refused moves can be shown to change nothing.
            string before = game.Screen();
            game.Do("click " + Card(game, "Queen of Diamonds"));
            // A red Queen onto a red King, then a Queen onto a foundation that holds no Ace; both
            // are refused.
            game.Do($"drag {Card(game, "Queen of Diamonds")} {Card(game, "King of Hearts")}");
            game.Do($"drag {Card(game, "Queen of Spades")} foundationView/Foundation_2");
            game.Do("wait 2");
            Assert.Equal(before, game.Screen());
            // A King may go to an empty column; the move turns up the Three of Hearts beneath it.
            game.Do($"drag {Card(game, "King of Hearts")} columnsView/Column_1");
            game.Do("wait 2");
            Assert.Contains("Column_1/cardsObject/cardViewPrefab(Clone): [draggable] [image: King of Hearts]", game.Screen());
            Assert.Contains("[image: Three of Hearts]", game.Screen());
            // The score is 120 after the King's move.
            Assert.Equal("120", Score(game));
            // Undo puts the King back three cards deep on Column_3, covers the Three again and
            // returns the score to 100.
            game.Do("click " + Game + "undoButton");
            game.Do("wait 2");
            Assert.Contains("Column_3/cardsObject/cardViewPrefab(Clone)/cardViewPrefab(Clone)/cardViewPrefab(Clone): [draggable] [image: King of Hearts]", game.Screen());
            Assert.DoesNotContain("[image: Three of Hearts]", game.Screen());
            Assert.Equal("100", Score(game));
            // After this one undo the undo button is no longer interactable.
            Assert.Contains(Game + "undoButton: [button (not interactable)]", game.Screen());
        }

        private static string Line(TestGame game, string path) => game.Screen().Split('\n').First(l => l.Contains(path));

        [Fact]
        public void ARestartedProgramRestoresTheServersBoardWhichPlaysOnAndIsSavedEvery30Seconds()
        {
            using var game = TestGame.Returning();
            User user = Home(game);
            // The server's stored board is edited here, and the edit reaches the client only on
            // Restart.
            var saved = Join(game, user, 1).Game;
            // Deck first, then Column1 last, so the Ace of Spades is searched everywhere but its
            // destination.
            var piles = new[] { saved.DeckCards, saved.ColumnCards.Column2, saved.ColumnCards.Column3, saved.ColumnCards.Column4, saved.ColumnCards.Column5, saved.ColumnCards.Column6, saved.ColumnCards.Column7, saved.ColumnCards.Column1 };
            var pile = piles.First(p => p.Any(c => c.Type == CardType.Spades && c.Value == CardValue.Ace));
            int at = pile.FindIndex(c => c.Type == CardType.Spades && c.Value == CardValue.Ace);
            (pile[at], saved.ColumnCards.Column1[0]) = (saved.ColumnCards.Column1[0], pile[at]);
            // The card moved in is face up only when it became the top card of a column; in the
            // deck it stays face down.
            pile[at].IsOpened = pile != saved.DeckCards && at == pile.Count - 1;
            saved.ColumnCards.Column1[0].IsOpened = true;
            game.Restart();
            game.WaitFor(Game + "submitButton", 30);
            game.Do("wait 3");
            string timer = Line(game, Game + "timerText");
            // The timer reads between 4:00 and 4:59, so the restored game is under the 5 minutes
            // of its 300 seconds.
            Assert.Matches("timerText: \"4:[0-5][0-9]\"", timer);
            // Tapping the deck turns up three cards to the hand, the third of them face up.
            game.Do("click deckView/deckCardPlacement/button");
            game.Do("click " + Card(game, "Ace of Spades"));
            game.Do("wait 2");
            Assert.Matches("deckView/Hand_3/cardsObject/.*\\[image: (?!backSprite)", game.Screen());
            Assert.Contains("Foundation_1/cardsObject/cardViewPrefab(Clone): [draggable] [image: Ace of Spades]", game.Screen());
            Assert.Equal("100", Score(game));
            TournamentRun run = user.Tournaments.Single();
            // The server's board is unchanged until the next save.
            Assert.Empty(run.Game.FoundationCards.Foundation1);
            // 31 seconds covers one 30-second save period.
            game.Do("wait 31");
            Assert.NotEqual(timer, Line(game, Game + "timerText"));
            // The save carries the score, the Ace on the foundation and the three drawn hand
            // cards.
            Assert.Equal(100, run.Score);
            Assert.Equal(CardValue.Ace, run.Game.FoundationCards.Foundation1.Single().Value);
            Assert.Equal(3, run.Game.HandCards.Hand1.Count + run.Game.HandCards.Hand2.Count + run.Game.HandCards.Hand3.Count);
        }

        [Fact]
        public void TappingTheEmptyDeckRecyclesTheWasteFaceDownForMinusTwentyPoints()
        {
            using var game = TestGame.Returning();
            User user = Home(game);
            var saved = Join(game, user, 1).Game;
            // All 24 deck cards (52 minus the 28 in the columns) are turned face up and dealt to
            // the hands: 22, 1 and 1.
            saved.DeckCards.ForEach(c => c.IsOpened = true);
            saved.HandCards.Hand1.AddRange(saved.DeckCards.Take(22));
            saved.HandCards.Hand2.Add(saved.DeckCards[22]);
            saved.HandCards.Hand3.Add(saved.DeckCards[23]);
            saved.DeckCards.Clear();
            // The score is set to 100 so the penalty shows as a drop to 80.
            saved.Score = 100;
            game.Restart();
            game.WaitFor(Game + "submitButton", 30);
            game.Do("wait 3");
            // Counts card images under one pile of the deck view.
            int Pile(string pile) => game.Screen().Split('\n').Count(l => l.Contains($"deckView/{pile}/cardsObject/") && l.Contains("[image: "));
            Assert.Equal((0, 24), (Pile("deckCardPlacement"), Pile("Hand_1") + Pile("Hand_2") + Pile("Hand_3")));
            // Tapping the empty deck moves all 24 hand cards back to it.
            game.Do("click deckView/deckCardPlacement/button");
            game.Do("wait 2");
            Assert.Equal((24, 0), (Pile("deckCardPlacement"), Pile("Hand_1") + Pile("Hand_2") + Pile("Hand_3")));
            // All recycled cards are face down.
            Assert.DoesNotMatch("deckCardPlacement/.*\\[image: (?!backSprite)", game.Screen());
            // 100 minus the 20-point recycle.
            Assert.Equal("80", Score(game));
            // The next tap draws 3 from the recycled deck: 24 becomes 21 and 3.
            game.Do("click deckView/deckCardPlacement/button");
            game.Do("wait 2");
            Assert.Equal((21, 3), (Pile("deckCardPlacement"), Pile("Hand_1") + Pile("Hand_2") + Pile("Hand_3")));
        }

        [Fact]
        public void SubmitEarlyShowsFinalScoreSubmitsAndTheLeaderboardPrizeReachesTheWallet()
        {
            using var game = TestGame.Returning();
            User user = Home(game);
            TournamentRun run = Join(game, user, 1);
            // An opponent score of -1 lets even a score of 0 rank first.
            run.Opponents.ForEach(o => o.Score = -1);
            SubmitEarly(game);
            Assert.Contains("totalScoreAmountText: \"0\"", FinalScore(game));
            string board = game.WaitFor("SolitaireLeaderboardPopupController/view/eventTitle: \"Practice Duel\"");
            Assert.True(run.Submitted && run.GameSubmitted);
            Assert.Equal(1, run.Rank);
            Assert.Contains("placeText: \"1\"", board);
            Assert.Contains("nameText: \"You\"", board);
            game.Do("click SolitaireLeaderboardPopupController/view/collectButton");
            game.Do("wait 5");
            // 100 coins minus the 20 fee plus the 36 first prize gives 116.
            Assert.Equal(116, user.Balance(CurrencyType.VirtualCurrency));
            // Collecting also leaves the game screen.
            Assert.DoesNotContain(Game + "submitButton", game.Screen());
        }

        /// <summary>The server's saved board for RUN: Ace to Jack on the foundations, each King with a Queen of the other colour in a column.</summary>
        private static void NearlySolved(TournamentRun run)
        {
            var g = run.Game;
            var suits = new[] { CardType.Spades, CardType.Hearts, CardType.Clubs, CardType.Diamonds };
            var foundations = new[] { g.FoundationCards.Foundation1, g.FoundationCards.Foundation2, g.FoundationCards.Foundation3, g.FoundationCards.Foundation4 };
            var columns = new[] { g.ColumnCards.Column1, g.ColumnCards.Column2, g.ColumnCards.Column3, g.ColumnCards.Column4, g.ColumnCards.Column5, g.ColumnCards.Column6, g.ColumnCards.Column7 };
            // Every pile is emptied first, so only the cards below remain.
            foreach (var pile in foundations.Concat(columns).Append(g.DeckCards).Append(g.HandCards.Hand1).Append(g.HandCards.Hand2).Append(g.HandCards.Hand3))
            {
                pile.Clear();
            }
            for (int i = 0; i < 4; i++)
            {
                // Each foundation gets its suit's first eleven CardValue values, all face up.
                foundations[i].AddRange(Enumerable.Range(0, 11).Select(v => new CardData(suits[i], (CardValue)v, true)));
                columns[i].Add(new CardData(suits[i], CardValue.King, true));
                // Column i gets its suit's King with the next suit's Queen on it, wrapping at 4:
                // i=3 puts the Queen of Spades on the King of Diamonds; columns 5 to 7 stay empty.
                columns[i].Add(new CardData(suits[(i + 1) % 4], CardValue.Queen, true));
            }
        }

        [Fact]
        public void AnOpenBoardResolvesItselfWithTheTimeBonusAndTheResultsTabShowsTheTournament()
        {
            using var game = TestGame.Returning();
            User user = Home(game);
            TournamentRun run = Join(game, user, 1);
            NearlySolved(run);
            run.Opponents.ForEach(o => o.Score = -1);
            // The restart loads the edited board from the server.
            game.Restart();
            game.WaitFor(Game + "submitButton", 30);
            game.Do("wait 3");
            // One tap on a Queen is enough for the board to resolve itself and end the game.
            game.Do("click " + Card(game, "Queen of Hearts"));
            game.WaitFor("GameplayFinalScorePopupController/view/continueButton");
            game.Do("wait 5");
            // The board score is 800 before the time bonus.
            Assert.Contains("yourScoreAmountText: \"800\"", game.Screen());
            // The bonus depends on the time left, so only its range is checked.
            int bonus = int.Parse(Line(game, "timeBonusAmountText").Split('"')[1]);
            Assert.InRange(bonus, 700, 799);
            // The total is shown with group separators, so it is formatted with N0 to match.
            Assert.Contains($"totalScoreAmountText: \"{800 + bonus:N0}\"", game.Screen());
            // The server's run holds the same total as the screen.
            Assert.Equal(800 + bonus, run.Score);
            Assert.True(run.Submitted && run.GameSubmitted);
            game.Do("click GameplayFinalScorePopupController/view/continueButton");
            game.WaitFor("SolitaireLeaderboardPopupController/view/collectButton");
            game.Do("wait 2");
            game.Do("click SolitaireLeaderboardPopupController/view/collectButton");
            game.Do("wait 5");
            // The results tab lists the finished tournament under Completed Tournaments.
            game.Do("click resultsButton");
            string results = game.WaitFor("ResultElement(Clone)/placeView/placeText: \"1\"", 60);
            Assert.Contains("sectionTitle: \"Completed Tournaments\"", results);
            Assert.Contains("ResultElement(Clone)/titleText: \"Practice Duel\"", results);
        }

        [Fact]
        public void ATournamentNobodyElseJoinedIsRefundedWithTheRefundPopup()
        {
            using var game = TestGame.Returning();
            User user = Home(game);
            TournamentRun run = Join(game, user, 1);
            // With no opponents the run cannot be ranked, so the server refunds the fee.
            run.Opponents.Clear();
            SubmitEarly(game);
            FinalScore(game);
            Assert.Contains("Not enough players joined Practice Duel", game.WaitFor("EntryFeeRefundPopupController/view/entryFeeRefundText"));
            Assert.True(run.Refunded);
            // The 20-coin fee is back, so the balance returns to 100.
            Assert.Equal(100, user.Balance(CurrencyType.VirtualCurrency));
            game.Do("wait 2");
            game.Do("click EntryFeeRefundPopupController/view/continueButton");
            // The popup's close is awaited, since it can take a while.
            Assert.True(game.Player.WaitUntil(() => !game.Screen().Contains("EntryFeeRefundPopupController/view"), 60));
            Assert.Contains("virtualCurrencyBalance: \"100\"", game.Screen());
        }

        [Fact]
        public void ACashWinLeftOnTheLeaderboardIsCollectedWithCollectAllOnTheResultsTab()
        {
            using var game = TestGame.Returning();
            User user = Home(game);
            decimal cash = user.Balance(CurrencyType.Cash) + user.Balance(CurrencyType.BonusCash);
            // Row 2 is the cash tournament, with a $1 fee.
            TournamentRun run = Join(game, user, 2);
            Assert.Equal("Cash Duel", run.Template.Name);
            Assert.Equal(cash - 1, user.Balance(CurrencyType.Cash) + user.Balance(CurrencyType.BonusCash));
            run.Opponents.ForEach(o => o.Score = -1);
            SubmitEarly(game);
            FinalScore(game);
            game.WaitFor("SolitaireLeaderboardPopupController/view/collectButton");
            game.Do("wait 2");
            // Close, not Collect, leaves the prize unclaimed on the server.
            game.Do("click SolitaireLeaderboardPopupController/view/closeButton");
            game.WaitFor("ForfeitingStreakBonusPopupController/view/giveUpButton");
            game.Do("click ForfeitingStreakBonusPopupController/view/giveUpButton");
            // The prize is still waiting on the server to be claimed.
            Assert.True(run.NeedToClaim);
            // the level-up popup of the follow-up chain comes first; the results tab then lists the prize to collect
            Assert.True(game.Player.WaitUntil(() =>
            {
                game.Do("click LevelUpPopupController/view/collectButton");
                game.Do("wait 10");
                game.Do("click resultsButton");
                game.Do("wait 5");
                // The check is on "ResultsController/", which also matches the
                // SolitaireResultsController line tapped next.
                return game.Screen().Contains("ResultsController/view/collectAllButton: [button]");
            }, 150));
            game.Do("click SolitaireResultsController/view/collectAllButton");
            string collect = game.WaitFor("CollectPrizePopupController/view/collectButton");
            Assert.Contains("singlePrizeTextCash: \"$1.8\"", collect);
            Assert.Contains("tournamentsAmount: \"In 1 tournament\"", collect);
            game.Do("click CollectPrizePopupController/view/collectButton");
            Assert.True(game.Player.WaitUntil(() => !run.NeedToClaim, 30));
            // The $1.8 prize less the $1 fee leaves a net gain of 0.8.
            Assert.Equal(cash + 0.8m, user.Balance(CurrencyType.Cash) + user.Balance(CurrencyType.BonusCash));
        }

        [Fact]
        public void ALiveDuelIsRankedOnceItsOpponentsHavePlayedAndTheResultsReadyPopupCollectsThePrize()
        {
            using var game = TestGame.Returning();
            User user = Home(game);
            TournamentRun run = Join(game, user, ItemOf(game, "Live Duel"));
            run.Opponents.ForEach(o => o.Score = -1);
            SubmitEarly(game);
            FinalScore(game);
            // not ranked yet: the board offers to play again and shows the entry fee
            game.WaitFor("SolitaireLeaderboardPopupController/view/entryFee/entryFeeText: \"Entry Fee 10\"");
            Assert.True(run.Submitted && !run.NeedToClaim);
            game.Do("wait 2");
            // the follow-ups of the leaderboard and of the app's launch are answered; then time passes on the home tab
            string[] answers = { "ForfeitingStreakBonusPopupController/view/giveUpButton", "DailyRewardPopupController/view/bottomTextButton" };
            const string Modal = "InAppModalResultsPopupController/view/collectButton";
            // Polls up to 400 rounds; the modal is found in the screen read before that round's
            // tap, so it is left untouched for the test to tap.
            Assert.True(game.Player.WaitUntil(() =>
            {
                string screen = game.Screen();
                string button = answers.FirstOrDefault(b => screen.Contains(b + ": [button]")) ?? screen.Split('\n')
                    .Where(l => l.StartsWith("PopupNavManager/") && !l.Contains(Modal) && new[] { "close", "collect", "dimmingBackground" }.Any(b => l.EndsWith($"/view/{b}Button: [button]"))).Select(l => l.Split(':')[0]).FirstOrDefault();
                game.Do(button != null ? "click " + button : "wait 1");
                game.Do("wait 1");
                return screen.Contains(Modal);
            }, 400));
            // By the time the modal shows, the server has ranked the run and its prize is waiting.
            Assert.True(run.NeedToClaim);
            game.Do("click " + Modal);
            Assert.Contains("tournamentsAmount: \"In 1 tournament\"", game.WaitFor("CollectPrizePopupController/view/collectButton: [button]"));
            game.Do("wait 1");
            // Tokens are read just before collecting, so the check is the increase.
            decimal tokens = user.Balance(CurrencyType.VirtualCurrency);
            game.Do("click CollectPrizePopupController/view/collectButton");
            Assert.True(game.Player.WaitUntil(() => !run.NeedToClaim, 30));
            // The duel's prize adds 18 coins.
            Assert.Equal(tokens + 18, user.Balance(CurrencyType.VirtualCurrency));
        }

        [Fact]
        public void SettingsTogglesTurnSoundMusicAndHapticsOffAndTheChoiceOutlivesARestart()
        {
            using var game = TestGame.Returning();
            User user = Home(game);
            Join(game, user, 1);
            // Reads the three slider values from the settings popup and joins them, for example
            // "0,1,0".
            string Sliders() => string.Join(",", new[] { "sound", "music", "haptic" }.Select(s => Line(game, $"GameplaySettingsPopupViewController/view/{s}Slider").Split("[slider: ")[1].TrimEnd(']')));
            game.Do("click " + Game + "settingsButton");
            game.Do("wait 1");
            Assert.Equal("1,1,1", Sliders());
            game.Do("click GameplaySettingsPopupViewController/view/soundSlider");
            game.Do("wait 1");
            game.Do("click GameplaySettingsPopupViewController/view/hapticSlider");
            game.Do("wait 1");
            // Sound and haptics are off, and music is unchanged.
            Assert.Equal("0,1,0", Sliders());
            // The game's sound and haptic singletons confirm that the sliders took effect.
            Assert.False(IxbeLor.Core.Common.MonoSingleton<IxbeLor.Core.Sound.SoundManager>.Instance.SfxVolumeEnabled);
            Assert.False(IxbeLor.Core.Common.LazySingleton<IxbeLor.Core.Sound.HapticManager>.Instance.HapticEnabled);
            // Play On closes settings and returns to the board before the restart.
            game.Do("click GameplaySettingsPopupViewController/view/playOnButton");
            game.Restart();
            game.WaitFor(Game + "submitButton", 30);
            game.Do("wait 3");
            game.Do("click " + Game + "settingsButton");
            game.Do("wait 1");
            // The choice made before the restart is still shown after it.
            Assert.Equal("0,1,0", Sliders());
        }

        [Fact]
        public void SettingsHowToPlayPagesThenEndNowEndTheGameWithTheFinalScore()
        {
            using var game = TestGame.Returning();
            User user = Home(game);
            TournamentRun run = Join(game, user, 1);
            game.Do("click " + Game + "settingsButton");
            game.Do("wait 1");
            game.Do("click GameplaySettingsPopupViewController/view/howToPlayButton");
            game.WaitFor("GamePlayHowToPlayPopupViewController/view/nextButtonText: \"Next\"");
            // Three taps move from page 1 to page 4.
            for (int page = 2; page <= 4; page++)
            {
                game.Do("click GamePlayHowToPlayPopupViewController/view/nextButton");
            }
            Assert.Contains("nextButtonText: \"Play now\"", game.Screen());
            // Play Now on the last page closes both the guide and settings.
            game.Do("click GamePlayHowToPlayPopupViewController/view/nextButton");
            game.Do("wait 1");
            Assert.DoesNotContain("GameplaySettingsPopupViewController/view/endNowButton", game.Screen());
            game.Do("click " + Game + "settingsButton");
            game.Do("wait 1");
            // End Now ends the game at once and goes to the final score.
            game.Do("click GameplaySettingsPopupViewController/view/endNowButton");
            game.WaitFor("GameplayFinalScorePopupController/view/continueButton");
            // The run is submitted on the server a little after the popup shows.
            Assert.True(game.Player.WaitUntil(() => run.GameSubmitted, 10));
        }

        [Fact]
        public void TheTimerRunningOutEndsTheGameAndSubmitsIt()
        {
            using var game = TestGame.Returning();
            User user = Home(game);
            TournamentRun run = Join(game, user, 1);
            // 302 seconds runs past the 300-second limit.
            game.Do("wait 302");
            game.WaitFor("GameplayFinalScorePopupController/view/continueButton");
            Assert.True(game.Player.WaitUntil(() => run.GameSubmitted, 10));
        }

        [Fact]
        public void BackgroundPausesOnTheServerWithThePausedPopupAndARestartRestoresTheBoard()
        {
            using var game = TestGame.Returning();
            User user = Home(game);
            TournamentRun run = Join(game, user, 1);
            game.Do("wait 3");
            // The column tops are kept to compare with the board after the restart.
            string[] tops = ColumnTops(game);
            // Sending the game to the background records a pause time on the server.
            game.Do("pause");
            game.Do("wait 2");
            Assert.NotNull(run.PausedAt);
            game.Do("resume");
            game.WaitFor("PausedGameplayPopupController/view/resumeButton");
            // Resuming from the popup clears the pause time.
            game.Do("click PausedGameplayPopupController/view/resumeButton");
            game.Do("wait 2");
            Assert.Null(run.PausedAt);
            game.Restart();
            game.WaitFor(Game + "submitButton", 30);
            game.Do("wait 3");
            // The restored board shows the same column tops.
            Assert.Equal(tops, ColumnTops(game));
        }

        [Fact]
        public void NewUserPlaysTheTutorialThenTheWelcomeTournamentAndTheServerCompletesOnboarding()
        {
            using var game = new TestGame();
            User user = SignUp(game);
            game.WaitFor("onboardingGO/onboardingSkipButton", 30);
            game.Do("wait 3");
            // Skipping the tutorial ends its game at once, with a final score.
            game.Do("click onboardingGO/onboardingSkipButton");
            FinalScore(game);
            // The tutorial's board shows a prize pool of 175.
            Assert.Contains("prizePoolAmountText: \"175\"", game.WaitFor("SolitaireLeaderboardPopupController/view/eventTitle: \"Tutorial\""));
            game.Do("wait 2");
            game.Do("click SolitaireLeaderboardPopupController/view/collectButton");
            game.WaitFor("GameplayWelcomeTournamentOnboardingPopupController/view/playButton");
            // Onboarding is not done until the welcome tournament has been played.
            Assert.False(user.SolitaireOnboardingDone);
            game.Do("click GameplayWelcomeTournamentOnboardingPopupController/view/playButton");
            // a second tap while the popup closes takes no second entry fee
            game.Do("click GameplayWelcomeTournamentOnboardingPopupController/view/playButton");
            game.WaitFor(Game + "submitButton", 30);
            game.Do("wait 2");
            // Only one entry fee was taken, leaving 80 coins.
            Assert.Contains("topBarController/view/virtualCurrencyBalance: \"80\"", game.Screen());
            SubmitEarly(game);
            FinalScore(game);
            // the welcome board shows no prize pool (nor the tutorial's)
            Assert.DoesNotContain("SolitaireLeaderboardPopupController/view/prizePool", game.WaitFor("SolitaireLeaderboardPopupController/view/eventTitle: \"Welcome\""));
            game.Do("wait 2");
            game.Do("click SolitaireLeaderboardPopupController/view/collectButton");
            // Collecting the welcome prize completes onboarding on the server and pays 1 cash.
            Assert.True(game.Player.WaitUntil(() => user.SolitaireOnboardingDone, 10));
            Assert.Equal(1, user.Balance(CurrencyType.Cash));
            game.Do("click resultsButton");
            game.WaitFor("ResultElement(Clone)/titleText: \"Welcome\"", 30);
            // A finished tournament's leaderboard can be reopened from the results tab.
            game.Do("click ResultElement(Clone)/leaderboardButton");
            game.WaitFor("SolitaireLeaderboardPopupController/view/eventTitle: \"Welcome\"");
        }

        [Fact]
        public void ASubmitWithoutNetworkShowsRetryAndRetryingOnceTheServerIsBackSubmitsTheGame()
        {
            using var game = TestGame.Returning();
            User user = Home(game);
            TournamentRun run = Join(game, user, 1);
            // The URL is kept so a new server can listen where the game expects it.
            string url = game.Server.Url;
            // Runs the async stop on the thread pool and blocks until it ends, so the test stays
            // synchronous.
            System.Threading.Tasks.Task.Run(() => game.Server.StopAsync()).GetAwaiter().GetResult();
            SubmitEarly(game);
            // The submit fails while the server is down, and the alert offers Retry.
            string alert = game.WaitFor("GameplayPopupNavManager/AlertPopupController/view/descriptionText: \"No internet connection", 30);
            Assert.Contains("acceptButtonText: \"Retry\"", alert);
            // The new server shares the old one's state, so the run and user are still there.
            GameServer back = GameServer.Create(url, state: game.Server.State);
            System.Threading.Tasks.Task.Run(() => back.StartAsync()).GetAwaiter().GetResult();
            try
            {
                // Retry resubmits, now against the new server.
                game.Do("click GameplayPopupNavManager/AlertPopupController/view/acceptButton");
                game.Do("click GameplayFinalScorePopupController/view/continueButton");
                game.WaitFor("SolitaireLeaderboardPopupController/view/eventTitle: \"Practice Duel\"", 30);
                Assert.True(run.Submitted && run.GameSubmitted);
            }
            finally
            {
                // The second server is stopped whether or not the checks pass.
                System.Threading.Tasks.Task.Run(() => back.StopAsync()).GetAwaiter().GetResult();
            }
        }

        [Fact]
        public void AFailedGameSubmitShowsTheGameErrorPopupAndContinueGoesOnToTheLeaderboard()
        {
            using var game = TestGame.Returning();
            User user = Home(game);
            TournamentRun run = Join(game, user, 1);
            // Removing the server's board makes the game submit fail with "The game was not
            // started."
            run.Game = null;
            SubmitEarly(game);
            string alert = game.WaitFor("GameplayPopupNavManager/AlertPopupController/view/descriptionText: \"The game was not started.\"");
            Assert.Contains("AlertPopupController/view/titleText: \"Oops...\"", alert);
            game.Do("click GameplayPopupNavManager/AlertPopupController/view/acceptButton");
            // After the error, Continue goes on to the leaderboard.
            game.Do("click GameplayFinalScorePopupController/view/continueButton");
            game.WaitFor("SolitaireLeaderboardPopupController/view/eventTitle: \"Practice Duel\"");
            // The score was submitted even though the game's own submit failed.
            Assert.True(run.Submitted);
            Assert.False(run.GameSubmitted);
        }
    }
}
