using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLor.Tournaments.Communication;
using IxbeLor.UserWallet.Data;
using GameServerStub;
using Xunit;

namespace Solitaire.Tests
{
    /// <summary>The home screen jobs (issue 15): top bar, tabs and swipe, gifts, store, results, app-launch and out-of-cash sequences, remote settings.</summary>
    [Collection("Player")]
    public class HomeJobsTests
    {
        private const string Home = "SolitaireHomeScreenController/view/";

        private static TestGame Returning(Action<User> onServer = null)
        {
            TestGame game = TestGame.Returning(onServer);
            game.Do("wait 1");
            return game;
        }

        /// <summary>The user collects the app-launch sequence's first popup (the level-up reward) and lets the sequence go on.</summary>
        private static void CollectLevelUp(TestGame game)
        {
            game.WaitFor("LevelUpPopupController/view/collectButton");
            game.Do("click LevelUpPopupController/view/collectButton");
            Assert.True(game.Player.WaitUntil(() => !game.Screen().Contains("LevelUpPopupController"), 15), game.Screen());
        }

        private static string Tab(string tab) => Home + "scrollSwipeController/scrollRect/Content/" + tab + "/view/";

        [Fact]
        public void TopBarShowsServerWalletAndLevelAndTabsFollowNavAndSwipe()
        {
            using TestGame game = Returning(u =>
            {
                u.Wallet[CurrencyType.VirtualCurrency] = 250;
                u.Wallet[CurrencyType.Cash] = 5;
            });
            string screen = game.WaitFor(Home + "topBarController/view/virtualCurrencyBalance: \"250\"");
            Assert.Contains(Home + "topBarController/view/cashBalance: \"$7\"", screen);
            Assert.Contains("topBarLevelText: \"1\"", screen);
            CollectLevelUp(game);
            screen = game.Screen();
            Assert.Contains(Tab("HomeTabController"), screen);
            game.Do("click storeButton");
            game.Do("wait 1");
            Assert.Contains(Tab("StoreController") + "depositPackage1/depositAmountText", game.WaitFor(Tab("StoreController")));
            Assert.DoesNotContain(Tab("HomeTabController"), game.Screen());
            game.Do("click profileButton");
            game.WaitFor(Tab("ProfileController") + "userName");
            // a swipe towards the page on the left goes one tab back; the cash balance opens the store
            game.Do("drag Content/StoreController Content/ResultsController");
            game.WaitFor(Tab("GiftsTabController") + "collectButton");
            game.Do("drag Content/GiftsTabController scrollSwipeController");
            game.WaitFor(Tab("ProfileController") + "userName");
            game.Do("click cashButton");
            game.WaitFor(Tab("StoreController"));
        }

        [Fact]
        public void GiftsTabPaysDailyAndAdBonusOnServerAndOpensInvitePromoAndFanPage()
        {
            using TestGame game = Returning();
            User user = game.Server.State.Users.Values.Single();
            CollectLevelUp(game);
            game.Do("click giftButton");
            game.WaitFor(Tab("GiftsTabController") + "dailyBonusAmount: \"+ 25\"");
            game.Do("wait 2");
            game.Do("click GiftsTabController/view/collectButton");
            game.WaitFor("virtualCurrencyBalance: \"125\"");
            Assert.Equal(125, user.Balance(CurrencyType.VirtualCurrency));
            Assert.Contains("collectButton: [button (not interactable)]", game.WaitFor("timerText"));
            // no ad is ever ready: the ad bonus is paid without one
            game.Do("click watchAdButton");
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
            UnityEngine.Application.OpenedUrls.Clear();
            game.Do("click FollowUsPopupController/view/facebookButton");
            Assert.Equal(new[] { "fb://page/solitaire", "https://facebook.com/solitaire" }, UnityEngine.Application.OpenedUrls);
        }

        [Fact]
        public void StoreTabShowsServerPackagesAndAPackageStartsTheDeposit()
        {
            using TestGame game = Returning();
            game.Do("click storeButton");
            string store = game.WaitFor(Tab("StoreController") + "depositPackage3/bonusAmountText");
            Assert.Contains("depositPackage2/depositAmountText: \"$20\"", store);
            Assert.Contains("depositPackage2/bonusAmountText: \"Get $2 Bonus\"", store);
            Assert.Contains("depositPackage3/bonusAmountText: \"Get $10 Bonus\"", store);
            game.Do("click depositPackage2/depositButton");
            string deposit = game.WaitFor("DepositInformationPopupController/view/newBalanceAmountText");
            Assert.Contains("DepositInformationPopupController/view/depositAmountText: \"$20\"", deposit);
            Assert.Equal(0, game.Server.State.Users.Values.Single().TotalDeposit);
        }

        [Fact]
        public void ResultsTabShowsCurrentAndCompletedTournamentsFromServer()
        {
            using TestGame game = Returning(u =>
            {
                var templates = Seed.Load("seed.json").Get<List<TournamentTemplate>>("tournaments");
                u.Tournaments.Add(new TournamentRun { Id = "done", Template = templates[1], JoinedAt = DateTime.UtcNow.AddHours(-3), FinishedAt = DateTime.UtcNow.AddHours(-2),
                    Submitted = true, Rank = 1, Score = 900, NeedToClaim = true, Opponents = new List<Opponent>() });
            });
            game.Do("click resultsButton");
            string results = game.WaitFor("ResultElement(Clone)/titleText");
            Assert.Contains("ResultsSection/sectionTitle: \"Current", results);
            Assert.Contains("ResultElement(Clone)/titleText: \"" + Seed.Load("seed.json").Get<List<TournamentTemplate>>("tournaments")[1].Name + "\"", results);
            Assert.Contains("ResultElement(Clone)/statusText: \"2h ago\"", results);
        }

        [Fact]
        public void AppLaunchSequenceShowsItsPopupsInTheDefaultOrderOverTheHomeTab()
        {
            using TestGame game = Returning();
            Assert.Contains("LevelUpPopupController/view/levelText: \"1\"", game.WaitFor("LevelUpPopupController/view/collectButton"));
            Assert.Contains(Tab("HomeTabController") + "dynamicVerticalScrollRect", game.Screen());
            Assert.DoesNotContain("DailyRewardPopupController", game.Screen());
            CollectLevelUp(game);
            game.WaitFor("DailyRewardPopupController/view/days 1/title: \"Today\"");
        }
    }
}
