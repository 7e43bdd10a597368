using System;
using System.Linq;
using GameServerStub;
using IxbeLor.UserWallet.Data;
using Xunit;

namespace Solitaire.Tests
{
    /// <summary>The meta features a returning user meets in the app-launch sequence and on the home tab (levels, daily reward, streaks, level-up bonus, VIP battle pass, challenges, quests).</summary>
    [Collection("Player")]
    public class MetaJobsTests
    {
        /// <summary>A user signed up and (on the server) finished the game's onboarding and unlocked the live features, then starts the app again.</summary>
        private static TestGame Returning(Action<User> onServer = null)
        {
            TestGame game = new TestGame();
            game.WaitFor("SignUpPopupController/view/applyButton");
            game.Player.WaitUntil(() =>
            {
                game.Do("wait 2");
                game.Do("click SignUpPopupController/view/applyButton");
                game.Do("wait 3");
                return game.Server.State.Users.Values.Any(u => u.OnboardingStarted);
            }, 60);
            User user = UserOf(game);
            user.SolitaireOnboardingDone = true;
            user.OnboardingStarted = true;
            user.LiveOpsUnlocked = true;
            onServer?.Invoke(user);
            game.Restart();
            return game;
        }

        private static User UserOf(TestGame game) => game.Server.State.Users.Values.Single();

        /// <summary>Waits for the popup's button, presses it and lets the next popup come.</summary>
        private static void Press(TestGame game, string button)
        {
            game.WaitFor(button + ": [button]", 40);
            game.Do("wait 3");
            game.Do("click " + button);
            game.Do("wait 3");
        }

        /// <summary>Collects today's daily reward (the popup takes taps once its opening animation is over).</summary>
        private static void CollectDailyReward(TestGame game)
        {
            game.WaitFor("DailyRewardPopupController/view/bottomTextButton: [button]", 40);
            Assert.True(game.Player.WaitUntil(() =>
            {
                game.Do("click DailyRewardPopupController/view/bottomTextButton");
                game.Do("wait 2");
                return UserOf(game).DailyRewardLastDay != null;
            }, 30));
            game.Do("wait 2");
        }

        /// <summary>The user taps through a currency animation still running.</summary>
        private static void SkipAnimation(TestGame game)
        {
            game.Do("wait 2");
            if (game.Screen().Contains("CurrencyAnimationController/view/skipAnimationButton: [button]"))
            {
                game.Do("click CurrencyAnimationController/view/skipAnimationButton");
                game.Do("wait 3");
            }
        }

        /// <summary>Answers the launch sequence's popups: level up, daily reward, streaks, level-up bonus, battle pass offer.</summary>
        private static void ThroughLaunch(TestGame game)
        {
            Press(game, "LevelUpPopupController/view/collectButton");
            CollectDailyReward(game);
            SkipAnimation(game);
            Press(game, "StreaksPopupController/view/closeButton");
            Press(game, "LevelUpBonusPopupController/view/mainButton");
            Press(game, "VipBattlePassActivateController/view/closeButton");
        }

        [Fact]
        public void LevelUpPopupOnLaunchPaysTheLevelReward()
        {
            using TestGame game = Returning(u => u.Xp = 60);
            Assert.Contains("LevelUpPopupController/view/levelText: \"2\"", game.WaitFor("LevelUpPopupController/view/collectButton", 40));
            Press(game, "LevelUpPopupController/view/collectButton");
            Assert.Contains(2, UserOf(game).LevelRewardsClaimed);
            Assert.Equal(150m, UserOf(game).Balance(CurrencyType.VirtualCurrency));
            Assert.Contains("topBarLevelText: \"2\"", game.Screen());
        }

        [Fact]
        public void DailyRewardPopupCollectsTodayAndTheProgressivePrize()
        {
            using TestGame game = Returning();
            Press(game, "LevelUpPopupController/view/collectButton");
            string screen = game.WaitFor("DailyRewardPopupController/view/bottomTextButton");
            Assert.Contains("DailyRewardPopupController/view/days 1/title: \"Today\"", screen);
            Assert.Contains("DailyRewardPopupController/view/cashAmount: \"$1\"", screen);
            CollectDailyReward(game);
            Assert.Equal(1, UserOf(game).DailyRewardProgress);
            Assert.Equal(130m, UserOf(game).Balance(CurrencyType.VirtualCurrency));
        }

        [Fact]
        public void StreaksLevelUpBonusAndBattlePassFollowInTheLaunchSequence()
        {
            using TestGame game = Returning(u => u.Wallet[CurrencyType.Cash] = 10);
            Press(game, "LevelUpPopupController/view/collectButton");
            CollectDailyReward(game);
            SkipAnimation(game);
            Press(game, "StreaksPopupController/view/continueButton");
            Assert.Contains("levelUpBonusItemCenterLast(Clone)/rewardAmountText: \"$1\"", game.WaitFor("LevelUpBonusPopupController/view/mainButton"));
            Press(game, "LevelUpBonusPopupController/view/mainButton");
            Press(game, "VipBattlePassActivateController/view/actionButton");
            Assert.True(UserOf(game).IsVipBattlePass);
            Assert.Equal(5m, UserOf(game).Balance(CurrencyType.Cash));
            Press(game, "VipBattlePassActivateController/view/continueButton");
            string pass = game.WaitFor("VipBattlePassController/view/activateButton");
            Assert.Contains("VipBattlePassCell/vipItem/rewardText: \"$1\"", pass);
            Assert.Contains("VipBattlePassController/view/progressBar/progressText: \"0/2\"", pass);
        }

        [Fact]
        public void GiftsTabPaysTheDailyBonusAndOpensInviteFriends()
        {
            using TestGame game = Returning();
            ThroughLaunch(game);
            Press(game, "bottomNavController/view/giftButton");
            Assert.Contains("GiftsTabController/view/dailyBonusAmount: \"+ 25\"", game.Screen());
            Press(game, "GiftsTabController/view/collectButton");
            Assert.Equal(155m, UserOf(game).Balance(CurrencyType.VirtualCurrency));
            Press(game, "GiftsTabController/view/inviteFriendsButton");
            Assert.Contains("InviteFriendsPopupController/view/bonusText: \"$2 BONUS CASH\"", game.WaitFor("InviteFriendsPopupController/view/inviteCodeText"));
        }

        [Fact]
        public void TrophyRoyaleFloatingIconOpensTheStandings()
        {
            using TestGame game = Returning();
            ThroughLaunch(game);
            Press(game, "trophyRoyaleFloatingView/unlockedStateButton");
            string screen = game.WaitFor("TrophyRoyalePendingPopupController/view/closeButton");
            Assert.Contains("trophyRoyaleItemPrefab(Clone)/nameText: \"TrophyTina\"", screen);
            Assert.Contains("trophyRoyaleItemPrefab(Clone)/nameText: \"You\"", screen);
        }

        [Fact]
        public void CompletedChallengeIsCollectedFromItsPopup()
        {
            using TestGame game = Returning(u => u.Tournaments.AddRange(Enumerable.Range(0, 3).Select(i => new TournamentRun
            {
                Submitted = true, Rank = 1, Score = 100, FinishedAt = DateTime.UtcNow, Template = new IxbeLor.Tournaments.Communication.TournamentTemplate()
            })));
            ThroughLaunch(game);
            Assert.Contains("ChallengePopupController/view/playButtonText: \"Collect\"", game.WaitFor("ChallengePopupController/view/progressText: \"3/3\""));
            Press(game, "ChallengePopupController/view/playButton");
            Assert.Contains("challenge:challenge-win-3", UserOf(game).Claimed);
            Assert.Equal(3m, UserOf(game).Balance(CurrencyType.BonusCash));
        }

        [Fact]
        public void EmailDeepLinkRewardIsCollectedAtTheNextLaunch()
        {
            using TestGame game = Returning();
            ThroughLaunch(game);
            game.Do("deeplink solitaire://open?media_source=Email&deep_link_sub1=email-weekly");
            game.Do("wait 2");
            decimal tokens = UserOf(game).Balance(CurrencyType.VirtualCurrency);
            game.Restart();
            Press(game, "EmailRewardPopupController/view/collectButton");
            Assert.Contains("deeplink:email-weekly", UserOf(game).Claimed);
            Assert.Equal(tokens + 50, UserOf(game).Balance(CurrencyType.VirtualCurrency));
        }

        [Fact]
        public void StoreStampCardOpensTheStampsInfo()
        {
            using TestGame game = Returning();
            ThroughLaunch(game);
            Press(game, "bottomNavController/view/storeButton");
            Press(game, "stampsView/infoButton");
            Assert.Contains("StampsInfoPopupController/view/stampItButton: [button]", game.Screen());
        }

        [Fact]
        public void QuestsFloatingIconAndTheDynamicChallengeShowTheServersData()
        {
            using TestGame game = Returning();
            ThroughLaunch(game);
            Press(game, "questsFloatingView/rootButton");
            string screen = game.WaitFor("QuestsFloatingPopupController/view/playNowButton");
            Assert.Contains("QuestsFloatingPopupController/view/collectTitleLeftText: \"Collect 30\"", screen);
            Assert.Contains("QuestsFloatingPopupController/view/grandPrizeAmount: \"$1\"", screen);
            Assert.Contains("ChallengePopupController/view/challengeTitleNameText: \"Win 3 Tournaments\"", screen);
            Assert.Contains("ChallengePopupController/view/progressText: \"0/3\"", screen);
        }
    }
}
