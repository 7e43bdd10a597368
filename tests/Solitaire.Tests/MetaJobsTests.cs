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
            Press(game, "DailyRewardPopupController/view/bottomTextButton");
            Assert.Equal(1, UserOf(game).DailyRewardProgress);
            Assert.Equal(130m, UserOf(game).Balance(CurrencyType.VirtualCurrency));
        }

        [Fact]
        public void StreaksLevelUpBonusAndBattlePassFollowInTheLaunchSequence()
        {
            using TestGame game = Returning(u => u.Wallet[CurrencyType.Cash] = 10);
            Press(game, "LevelUpPopupController/view/collectButton");
            Press(game, "DailyRewardPopupController/view/bottomTextButton");
            Press(game, "CurrencyAnimationController/view/skipAnimationButton");
            Press(game, "StreaksPopupController/view/continueButton");
            Assert.Contains("levelUpBonusItemCenterLast(Clone)/rewardAmountText: \"$1\"", game.WaitFor("LevelUpBonusPopupController/view/mainButton"));
            Press(game, "LevelUpBonusPopupController/view/mainButton");
            Press(game, "VipBattlePassActivateController/view/actionButton");
            Assert.True(UserOf(game).IsVipBattlePass);
            Assert.Equal(5m, UserOf(game).Balance(CurrencyType.Cash));
        }

        [Fact]
        public void Explore()
        {
            using TestGame game = Returning(u => u.Wallet[CurrencyType.Cash] = 10);
            Press(game, "LevelUpPopupController/view/collectButton");
            Press(game, "DailyRewardPopupController/view/bottomTextButton");
            Press(game, "CurrencyAnimationController/view/skipAnimationButton");
            Press(game, "StreaksPopupController/view/closeButton");
            Press(game, "LevelUpBonusPopupController/view/mainButton");
            Press(game, "VipBattlePassActivateController/view/actionButton");
            Dump(game, "AFTER ACTIVATE");
            foreach (string b in new[] { "VipBattlePassActivateController/view/continueButton", "VipBattlePassController/view/closeButton", "ChallengePopupController/view/closeButton", "bottomNavController/view/giftButton", "GiftsTabController/view/collectButton", "GiftsTabController/view/inviteFriendsButton", "InviteFriendsPopupController/view/closeButton", "bottomNavController/view/storeButton", "stampsView/infoButton" })
            {
                game.Do("wait 3");
                try { game.Do("click " + b); } catch (Exception e) { Console.Error.WriteLine("NOCLICK " + b + " " + e.Message); }
                game.Do("wait 5");
                Dump(game, "AFTER " + b);
            }
        }

        private static void Dump(TestGame game, string title) => Console.Error.WriteLine("DUMP " + title + "\n" + string.Join("\n", game.Screen().Split('\n').Where(l => !l.Contains("GameplayScreenNavManager") && !l.Contains("TournamentItem"))));

        [Fact]
        public void QuestsFloatingIconAndTheDynamicChallengeShowTheServersData()
        {
            using TestGame game = Returning();
            Press(game, "LevelUpPopupController/view/collectButton");
            Press(game, "DailyRewardPopupController/view/bottomTextButton");
            Press(game, "CurrencyAnimationController/view/skipAnimationButton");
            Press(game, "StreaksPopupController/view/closeButton");
            Press(game, "LevelUpBonusPopupController/view/mainButton");
            Press(game, "VipBattlePassActivateController/view/closeButton");
            Press(game, "questsFloatingView/rootButton");
            string screen = game.WaitFor("QuestsFloatingPopupController/view/playNowButton");
            Assert.Contains("QuestsFloatingPopupController/view/collectTitleLeftText: \"Collect 30\"", screen);
            Assert.Contains("QuestsFloatingPopupController/view/grandPrizeAmount: \"$1\"", screen);
            Assert.Contains("ChallengePopupController/view/challengeTitleNameText: \"Win 3 Tournaments\"", screen);
            Assert.Contains("ChallengePopupController/view/progressText: \"0/3\"", screen);
        }
    }
}
