/*
 * End-to-end tests of the solitaire home screen, each run against a returning player whose
 * server-side user can be seeded before launch. Each test drives the game through text commands
 * ("click", "drag", "wait") and reads a text dump of the UI in which each line is an object path,
 * optionally followed by ": " and its value. Assertions check both that dump and the stub server's
 * user, such as balances, deposits and tournaments. Helpers build tab paths, close the app-launch
 * popups one by one, and read the floating icons' dots straight from the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLor.Tournaments.Communication;
using IxbeLor.UserWallet.Data;
using GameServerStub;
using UnityEngine;
using Xunit;

namespace Solitaire.Tests
{
    /// <summary>The home screen jobs: top bar, tabs and swipe, gifts, store, results, app-launch and out-of-cash sequences, remote settings.</summary>
    [Collection("Player")]
    public class HomeJobsTests
    {
        /// <summary>
        /// Path prefix of the home screen controller's view; every tab and top-bar path in these
        /// tests starts with it.
        /// </summary>
        private const string Home = "SolitaireHomeScreenController/view/";

        /// <summary>
        /// Starts a returning player, letting onServer edit the server user before launch, then
        /// waits one step so the first screen dumps already hold the home screen.
        /// </summary>
        private static TestGame Returning(Action<User> onServer = null)
        {
            TestGame game = TestGame.Returning(onServer);
            game.Do("wait 1");
            return game;
        }

        /// <summary>
        /// Builds the path prefix of a tab's view inside the swipe controller's scroll content,
        /// e.g. Tab("StoreController") ends in "Content/StoreController/view/".
        /// </summary>
        private static string Tab(string tab) => Home + "scrollSwipeController/scrollRect/Content/" + tab + "/view/";

        [Fact]
        public void TopBarShowsServerWalletAndLevelAndTabsFollowNavAndSwipe()
        {
            using TestGame game = Returning(u =>
            {
                u.Wallet[CurrencyType.VirtualCurrency] = 250;
                u.Wallet[CurrencyType.Cash] = 5;
            });
            // WaitFor returns the screen dump that contained the awaited text, so the assertions
            // that follow read that same snapshot.
            string screen = game.WaitFor(Home + "topBarController/view/virtualCurrencyBalance: \"250\"");
            Assert.Contains(Home + "topBarController/view/cashBalance: \"$7\"", screen);
            Assert.Contains("topBarLevelText: \"1\"", screen);
            screen = game.Screen();
            Assert.Contains(Tab("HomeTabController"), screen);
            game.Do("click storeButton");
            game.Do("wait 1");
            Assert.Contains(Tab("StoreController") + "depositPackage1/depositAmountText", game.WaitFor(Tab("StoreController")));
            // Opening the store removes the home tab's view from the dump rather than only hiding
            // it behind the store.
            Assert.DoesNotContain(Tab("HomeTabController"), game.Screen());
            game.Do("click profileButton");
            game.WaitFor(Tab("ProfileController") + "userName");
            // a swipe towards the page on the left goes one tab back; the cash balance opens the store
            game.Do("drag Content/StoreController Content/SolitaireResultsController");
            game.WaitFor(Tab("GiftsTabController") + "collectButton");
            // Dragging the gifts tab onto the swipe controller moves one more tab back, which
            // lands on the profile tab.
            game.Do("drag Content/GiftsTabController scrollSwipeController");
            game.WaitFor(Tab("ProfileController") + "userName");
            game.Do("click cashButton");
            game.WaitFor(Tab("StoreController"));
        }

        [Fact]
        public void GiftsTabPaysDailyAndAdBonusOnServerAndOpensInvitePromoAndFanPage()
        {
            using TestGame game = Returning();
            User user = game.User;
            // Before the daily bonus is collected, the bottom bar's gift button shows a red dot
            // with a count of 1.
            Assert.Contains("bottomNavController/view/giftsRedDot/giftsRedDotCounter: \"1\"", game.WaitFor("giftsRedDotCounter"));
            game.Do("click giftButton");
            game.WaitFor(Tab("GiftsTabController") + "dailyBonusAmount: \"+ 25\"");
            game.Do("wait 2");
            game.Do("click GiftsTabController/view/collectButton");
            game.WaitFor("virtualCurrencyBalance: \"125\"");
            Assert.Equal(125, user.Balance(CurrencyType.VirtualCurrency));
            // After collecting, the button is disabled and a timer appears, and the red dot
            // disappears because nothing is left to collect.
            Assert.Contains("collectButton: [button (not interactable)]", game.WaitFor("timerText"));
            Assert.DoesNotContain("giftsRedDotCounter", game.Screen());
            // no ad is ever ready: the ad bonus is paid without one
            game.Do("click watchAdButton");
            // The ad bonus adds 10 on top of the 125 from the daily bonus.
            game.WaitFor("virtualCurrencyBalance: \"135\"");
            Assert.Equal(135, user.Balance(CurrencyType.VirtualCurrency));
            game.Do("click inviteFriendsButton");
            game.WaitFor("InviteFriendsPopupController/view/inviteCodeText");
            game.Do("click InviteFriendsPopupController/view/closeButton");
            game.Do("click promoCodeButton");
            game.WaitFor("EnteringPromoCodeController/view/promoCodeInputField");
            game.Do("click EnteringPromoCodeController/view/closeButton");
            game.Do("click fanPageButton");
            game.WaitFor("FollowUsPopupController/view/facebookButton");
            // Clearing the record of opened URLs first means the assertion below sees only what
            // the facebook button opens: the app link first, then the web page.
            UnityEngine.Application.OpenedUrls.Clear();
            game.Do("click FollowUsPopupController/view/facebookButton");
            Assert.Equal(new[] { "fb://page/solitaire", "https://facebook.com/solitaire" }, UnityEngine.Application.OpenedUrls);
        }

        [Fact]
        public void StoreTabShowsServerPackagesAndAPackageStartsTheDeposit()
        {
            using TestGame game = Returning();
            game.Do("click storeButton");
            // Waits for the third package's bonus text so the first two packages are present in
            // the same snapshot.
            string store = game.WaitFor(Tab("StoreController") + "depositPackage3/bonusAmountText");
            Assert.Contains("depositPackage2/depositAmountText: \"$20\"", store);
            Assert.Contains("depositPackage2/bonusAmountText: \"Get $2 Bonus\"", store);
            Assert.Contains("depositPackage3/bonusAmountText: \"Get $10 Bonus\"", store);
            game.Do("click depositPackage2/depositButton");
            string deposit = game.WaitFor("DepositInformationPopupController/view/newBalanceAmountText");
            Assert.Contains("DepositInformationPopupController/view/depositAmountText: \"$20\"", deposit);
            // Choosing a package only opens the deposit information popup; the server records no
            // deposit yet.
            Assert.Equal(0, game.User.TotalDeposit);
        }

        [Fact]
        public void ResultsTabShowsCurrentAndCompletedTournamentsFromServer()
        {
            using TestGame game = Returning(u =>
            {
                var templates = Seed.Load("seed.json").Get<List<TournamentTemplate>>("tournaments");
                // Finishing two hours ago yields the "2h ago" status; the leaderboard's event ID
                // shows only the part of the Id before the hyphen.
                u.Tournaments.Add(new TournamentRun { Id = "d0e5c0de-done", Template = templates[1], JoinedAt = DateTime.UtcNow.AddHours(-3), FinishedAt = DateTime.UtcNow.AddHours(-2),
                    Submitted = true, Rank = 1, Score = 900, NeedToClaim = true, Opponents = new List<Opponent>() });
            });
            game.Do("click resultsButton");
            string results = game.WaitFor("ResultElement(Clone)/titleText");
            Assert.Contains("ResultsSection/sectionTitle: \"Current", results);
            Assert.Contains("ResultElement(Clone)/titleText: \"" + Seed.Load("seed.json").Get<List<TournamentTemplate>>("tournaments")[1].Name + "\"", results);
            Assert.Contains("ResultElement(Clone)/statusText: \"2h ago\"", results);
            game.Do("wait 2");
            game.Do("click ResultElement(Clone)/leaderboardButton");
            game.WaitFor("PopupNavManager/LeaderboardPopupController/view/eventIdText: \"Event ID: d0e5c0de\"");
        }

        [Fact]
        public void AppLaunchSequenceShowsItsPopupsInTheDefaultOrderOverTheHomeTab()
        {
            using TestGame game = Returning(u => u.Xp = 60);
            // Seeding 60 XP makes the launch sequence open with a level-up popup to level 2, while
            // the home tab stays visible beneath it.
            Assert.Contains("LevelUpPopupController/view/levelText: \"2\"", game.WaitFor("LevelUpPopupController/view/collectButton"));
            Assert.Contains(Tab("HomeTabController") + "dynamicVerticalScrollRect", game.Screen());
            Assert.DoesNotContain("DailyRewardPopupController", game.Screen());
            game.Do("click LevelUpPopupController/view/collectButton");
            // The daily reward popup appears only after the level-up popup is collected, which
            // shows the sequence's order.
            game.WaitFor("DailyRewardPopupController/view/days 1/title: \"Today\"");
        }

        /// <summary>The user closes each popup of the app-launch sequence in turn until the home tab is free (or a popup stays).</summary>
        private static void CloseLaunchPopups(TestGame game)
        {
            // Holds the popup lines as they were at the last click, so a click that changed
            // nothing is detected on the next round.
            string popups = null;
            // Runs at most 30 rounds and stops early after 3 rounds in a row with nothing new to
            // click; e.g. a popup that ignores its close button leaves its lines unchanged, and
            // the third idle round ends the loop.
            for (int i = 0, idle = 0; i < 30 && idle < 3; i++)
            {
                game.Do("wait 2");
                List<string> lines = game.Screen().Split('\n').Where(l => l.StartsWith("PopupNavManager/")).ToList();
                // Keeps only the path before the first colon and picks the last popup close,
                // collect or main button listed in the dump.
                string button = lines.Select(l => l.Split(':')[0]).LastOrDefault(l => l.EndsWith("/closeButton") || l.EndsWith("/collectButton") || l.EndsWith("/mainButton"));
                if (button == null || string.Join("\n", lines) == popups)
                {
                    idle++;
                    continue;
                }
                // Any click resets the idle count, so the loop keeps going while popups keep
                // changing.
                idle = 0;
                popups = string.Join("\n", lines);
                game.Do("click " + button);
            }
        }

        /// <summary>
        /// Play button of the second tournament item on the home tab, marked "#1" in the dump.
        /// </summary>
        private const string PracticeDuelPlay = "HomeTabController/view/dynamicVerticalScrollRect/scrollRect/Content/TournamentItemController(Clone)#1/playButton";

        [Fact]
        public void PlayWithoutTheTokensStartsTheOutOfCashSequencesOffers()
        {
            using TestGame game = Returning(u =>
            {
                u.Wallet[CurrencyType.VirtualCurrency] = 5;
                u.DailyRewardLastDay = DateTime.UtcNow.Date;
                u.TotalDeposit = 10;
            });
            CloseLaunchPopups(game);
            Assert.DoesNotContain("DynamicDepositPackPopupController", game.Screen());
            game.Do("click " + PracticeDuelPlay);
            Assert.Contains("DynamicDepositPackPopupController/view/cashAmount: \"$10\"", game.WaitFor("DynamicDepositPackPopupController/view/purchaseButton"));
            // closed, the sequence goes on to its next offer
            game.Do("click DynamicDepositPackPopupController/view/closeButton");
            game.WaitFor("EndlessDepositPopupController/view/closeButton");
            // Closing the offers neither spends the 5 tokens nor joins a tournament on the server.
            Assert.Equal(5, game.User.Balance(CurrencyType.VirtualCurrency));
            Assert.Empty(game.User.Tournaments);
        }

        [Fact]
        public void PlayWithoutTheTokensAndNoStarterPackShowsNeedMoreTokensWhichLeadsToTheStore()
        {
            using TestGame game = Returning(u =>
            {
                u.Wallet[CurrencyType.VirtualCurrency] = 5;
                u.DailyRewardLastDay = DateTime.UtcNow.Date;
                u.Purchases["starter-5"] = 1;
            });
            CloseLaunchPopups(game);
            // before the onboarding ends, a store visit makes the starter pack the offer; bought already, the need-more-tokens popup stands in
            game.Do("click storeButton");
            game.Do("wait 1");
            game.Do("click homeButton");
            game.Do("wait 1");
            game.Do("click " + PracticeDuelPlay);
            game.WaitFor("NeedMoreTokensPopupController/view/getMoreButton");
            game.Do("click NeedMoreTokensPopupController/view/getMoreButton");
            game.WaitFor(Tab("StoreController") + "depositPackage1/depositAmountText");
            Assert.Empty(game.User.Tournaments);
        }

        [Fact]
        public void ATabTappedBeforeTheFirstScrollEndsOpensAndFreesTheBottomNav()
        {
            using TestGame game = TestGame.Returning(u => u.DailyRewardLastDay = DateTime.UtcNow.Date);
            // tapped as the home screen shows: if the home tab's open animation has not run, its hide refuses (the code's own guard); the store's open frees the blocker
            game.Do("click storeButton");
            game.WaitFor(Tab("StoreController") + "depositPackage1/depositAmountText");
            // The input blocker is found as a sibling of the store button under the bottom bar.
            GameObject blocker = game.Player.Find("bottomNavController/view/storeButton").transform.parent.Find("inputBlocker").gameObject;
            // WaitUntil returns false if the blocker is still active after the time limit of 5.
            Assert.True(game.Player.WaitUntil(() => !blocker.activeSelf, 5));
        }

        [Fact]
        public void CashBoxIconShowsTheRewardRangeOfTheServersRemoteSettings()
        {
            using TestGame game = Returning(u =>
            {
                // one finished tournament: the SDK onboarding reaches "trophy royale unlocked", where the cash box shows locked
                u.Tournaments.Add(new TournamentRun { Id = "done", Template = Seed.Load("seed.json").Get<List<TournamentTemplate>>("tournaments")[0],
                    JoinedAt = DateTime.UtcNow.AddHours(-3), FinishedAt = DateTime.UtcNow.AddHours(-2), Submitted = true, Rank = 1, Score = 900, Opponents = new List<Opponent>() });
            });
            game.Do("click cashBoxFloatingView/rootButton");
            // the seed's settings Bonus/CashBox hold rewards of 50, 1 and 3
            game.WaitFor("cashBoxFloatingView/tooltipText: \"Reach level 0 to win\\n$1 to $50.\"");
        }

        /// <summary>Whether the floating icon's "new today" dot shows.</summary>
        private static bool Dot(string floating) => UnityEngine.Object.FindObjectsOfType<IxbeLor.RemoteSettings.AppLaunchPopupOrdering.AppLaunchFloatingNotificationView>()
            .Single(dot => dot.transform.parent.name == floating).transform.Find("notificationImage").gameObject.activeSelf;

        [Fact]
        public void FloatingIconsShowTheNewTodayDotUntilTheirPopupWasOpenedToday()
        {
            using TestGame game = Returning(u =>
            {
                u.DailyRewardLastDay = DateTime.UtcNow.Date;
                u.TotalDeposit = 10;
            });
            // Every seeded condition is needed here: the deposit total brings the dynamic deposit
            // offer into the launch sequence, and the claimed daily reward keeps that popup out.
            CloseLaunchPopups(game);
            // the sequence opened the dynamic deposit offer; the quests popup was not opened
            Assert.False(Dot("dynamicDepositFloatingPrefab(Clone)"));
            // The quests icon keeps its dot because the launch sequence never opened the quests
            // popup.
            Assert.True(Dot("questsFloatingView"));
        }
    }
}
