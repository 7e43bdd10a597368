/*
 * End-to-end tests that drive the Solitaire client through TestGame by sending text commands
 * ("wait", "click", "deeplink") and reading the screen as text lines of the form path: kind. Each
 * test seeds a user on the game server, answers the popups the app brings up, often plays
 * tournaments, and then checks both the rendered text and the server's user state (balances,
 * Claimed keys, unlocked entries). The helpers build on each other. Press is the basic
 * wait-click-wait step, ThroughLaunch answers the launch popups in a fixed order, and AnswerUntil
 * polls and clicks any known follow-up until a target line shows. PlayTournament waits until the
 * previous flow is over, then wins the lobby's first tournament. The "Player" collection makes
 * xUnit run these tests one after another rather than in parallel with each other.
 */
using System;
using System.Linq;
using GameServerStub;
using IxbeLor.UserWallet.Data;
using Xunit;

namespace Solitaire.Tests
{
    /// <summary>The meta features a user meets in the app-launch sequence, after tournaments and on the home tab (onboarding progression, levels, daily reward, streaks, level-up bonus, VIP and battle pass, challenges, quests).</summary>
    [Collection("Player")]
    public class MetaJobsTests
    {
        /// <summary>A returning user whose server holds the SDK onboarding as done too (the live features unlocked), back at the start.</summary>
        private static TestGame Returning(Action<User> onServer = null) => TestGame.Returning(u =>
        {
            // The unlock is set before the caller's callback runs, so a callback can still change
            // it; with no callback, only the unlock is applied.
            u.LiveOpsUnlocked = true;
            onServer?.Invoke(u);
        });

        /// <summary>Waits for the popup's button, presses it and lets the next popup come.</summary>
        private static void Press(TestGame game, string button)
        {
            // Waiting for the ": [button]" suffix, not just the path, ensures the element is shown
            // as a clickable button before the click is sent.
            game.WaitFor(button + ": [button]", 40);
            // The pause before the click lets the popup finish opening. The pause after it lets
            // the next popup appear before the caller's next step reads the screen.
            game.Do("wait 3");
            game.Do("click " + button);
            game.Do("wait 3");
        }

        /// <summary>Collects today's daily reward (the popup takes taps once its opening animation is over).</summary>
        private static void CollectDailyReward(TestGame game)
        {
            // The button can appear before it accepts taps, so the loop below taps again until the
            // server records the claim.
            game.WaitFor("DailyRewardPopupController/view/bottomTextButton: [button]", 40);
            Assert.True(game.Player.WaitUntil(() =>
            {
                game.Do("click DailyRewardPopupController/view/bottomTextButton");
                game.Do("wait 2");
                // Success is judged on the server's user, not the screen: DailyRewardLastDay turns
                // non-null only once the claim reaches the server. The loop fails the test if that
                // has not happened within the limit of 30.
                return game.User.DailyRewardLastDay != null;
            }, 30));
            game.Do("wait 2");
        }

        /// <summary>The user taps through a currency animation still running.</summary>
        private static void SkipAnimation(TestGame game)
        {
            game.Do("wait 2");
            // If the animation has already ended, nothing is clicked, so callers can use this
            // after any payout without knowing its timing.
            if (game.Screen().Contains("CurrencyAnimationController/view/skipAnimationButton: [button]"))
            {
                game.Do("click CurrencyAnimationController/view/skipAnimationButton");
                game.Do("wait 3");
            }
        }

        /// <summary>Answers the launch sequence's popups: level up, daily reward, streaks, level-up bonus, battle pass offer.</summary>
        private static void ThroughLaunch(TestGame game)
        {
            // The order matters. Each Press waits for its named button before clicking, so the
            // steps follow the order in which the launch sequence brings these popups up.
            CollectDailyReward(game);
            SkipAnimation(game);
            Press(game, "StreaksPopupController/view/closeButton");
            Press(game, "LevelUpBonusPopupController/view/mainButton");
            Press(game, "VipBattlePassActivateController/view/closeButton");
        }

        /// <summary>The follow-ups a finished tournament may bring that these tests answer in passing.</summary>
        private static readonly string[] FollowUps =
        {
            "ForfeitingStreakBonusPopupController/view/giveUpButton", "RateUsPopupController/view/starsCloeButton", "LevelUpPopupController/view/collectButton",
            "CurrencyAnimationController/view/skipAnimationButton", "ScreenTakeoverOfferPopupController/view/closeButton", "TrophyRoyaleBoosterPopupController/view/activateButton"
        };

        /// <summary>Answers the launch sequence's and the tournaments' follow-ups (plus <paramref name="more"/>) until <paramref name="until"/> shows.</summary>
        private static string AnswerUntil(TestGame game, string until, params string[] more) => AnswerUntil(game, until, () => true, more);

        /// <summary>
        /// Each poll reads the screen, picks one button to click, and stops only when the target
        /// text is on screen and also() returns true. The extra condition lets callers also
        /// require, for example, that no popup is open. The click candidates are tried in array
        /// order: tournament follow-ups, then the caller's extras, then the launch popups. A line
        /// counts only with its ": [button]" suffix, so a merely visible element is not clicked.
        /// </summary>
        private static string AnswerUntil(TestGame game, string until, Func<bool> also, params string[] more)
        {
            string[] buttons = FollowUps.Concat(more).Concat(new[]
            {
                "DailyRewardPopupController/view/bottomTextButton", "StreaksPopupController/view/closeButton", "LevelUpBonusPopupController/view/mainButton",
                "InviteFriendsPopupController/view/closeButton", "BonusGiftPopupController/view/collectButton"
            }).ToArray();
            Assert.True(game.Player.WaitUntil(() =>
            {
                string screen = game.Screen();
                // and any other popup of the launch sequence is closed (or collected)
                string button = buttons.FirstOrDefault(b => screen.Contains(b + ": [button]")) ?? screen.Split('\n')
                    .Where(l => l.StartsWith("PopupNavManager/") && (l.EndsWith("/view/closeButton: [button]") || l.EndsWith("/view/collectButton: [button]")) && !until.Contains(l.Split('/')[1]))
                    .Select(l => l.Substring(0, l.IndexOf(':'))).FirstOrDefault();
                // Once done, the step waits instead of clicking, so the popup being waited for is
                // not closed by its own close button.
                bool done = screen.Contains(until) && also();
                game.Do(button != null && !done ? "click " + button : "wait 1");
                game.Do("wait 1");
                // The failure message lists the server's claimed keys and the current screen, to
                // show which popup blocked the flow.
                return done;
            }, 90), until + " not on screen (claimed " + string.Join(",", game.User.Claimed) + "):\n" + game.Screen());
            // A fresh screen read is returned after the loop, and callers run their Contains
            // checks on it.
            return game.Screen();
        }

        /// <summary>In a dealt game: submits it at once (the opponents scored less), then collects the first prize on the leaderboard.</summary>
        private static void WinAndCollect(TestGame game)
        {
            // The submit button's path is waited for without the button suffix, so the match also
            // works if the line shows a different state.
            game.WaitFor("SolitaireGameplayScreenController/view/submitButton", 30);
            // The last run in the user's list is taken as the one just joined. Setting every
            // opponent's score to -1 puts the user's game, submitted at once, in first place.
            game.User.Tournaments.Last().Opponents.ForEach(o => o.Score = -1);
            game.Do("click SolitaireGameplayScreenController/view/submitButton");
            game.Do("wait 1");
            // The first click opens the confirmation popup and this one confirms it; the one-unit
            // wait between them lets that popup appear.
            game.Do("click GameplaySubmitPopupController/view/submitButton");
            Press(game, "GameplayFinalScorePopupController/view/continueButton");
            Press(game, "SolitaireLeaderboardPopupController/view/collectButton");
        }

        /// <summary>Plays the lobby's first tournament to first place, collects the prize, closes the leaderboard and answers the follow-ups until <paramref name="until"/> shows.</summary>
        private static string PlayTournament(TestGame game, string until)
        {
            // the last tournament's follow-ups are over (its flow ends) and the home tab has updated
            Assert.True(game.Player.WaitUntil(() =>
            {
                // The previous tournament's follow-ups are answered first, because one still open
                // would cover the lobby's play button.
                game.Do("wait 1");
                string followUp = FollowUps.FirstOrDefault(b => game.Screen().Contains(b + ": [button]"));
                game.Do(followUp != null ? "click " + followUp : "wait 1");
                // The loop ends only on a poll that finds no follow-up and the static
                // TestGame.InsideTournament flag false. A poll that had to click something is
                // never taken as the end.
                return followUp == null && !TestGame.InsideTournament;
            }, 60), game.Screen());
            // The extra wait lets the home tab refresh its tournament list before the first item's
            // play button is clicked.
            game.Do("wait 5");
            // "#1" addresses the first tournament item among the list's clones.
            game.Do("click HomeTabController/view/dynamicVerticalScrollRect/scrollRect/Content/TournamentItemController(Clone)#1/playButton");
            WinAndCollect(game);
            Press(game, "SolitaireLeaderboardPopupController/view/closeButton");
            // Closing the leaderboard ends the tournament screen. AnswerUntil then clears what
            // follows and returns the screen on which until shows.
            return AnswerUntil(game, until);
        }

        /// <summary>
        /// A fresh user is taken from sign-up through the onboarding tournaments. Each following
        /// tournament then reveals the next unlock: the cash box icon, the cash box popup, the
        /// staged challenge, and finally the level-up bonus.
        /// </summary>
        [Fact]
        public void NewUserUnlocksTheCashBoxTheOnboardingChallengeAndTheLevelUpBonusTournamentByTournament()
        {
            using TestGame game = new TestGame();
            // Sign-up is retried until the server holds exactly one user, since the apply button
            // may not take the first click.
            game.Player.WaitUntil(() =>
            {
                game.Do("wait 2");
                game.Do("click SignUpPopupController/view/applyButton");
                game.Do("wait 3");
                return game.Server.State.Users.Count == 1;
            }, 60);
            // Skipping onboarding still runs a first result and leaderboard. The welcome
            // tournament after it is submitted at once, and its results complete the solitaire
            // onboarding.
            Press(game, "onboardingGO/onboardingSkipButton");
            Press(game, "GameplayFinalScorePopupController/view/continueButton");
            Press(game, "SolitaireLeaderboardPopupController/view/collectButton");
            Press(game, "GameplayWelcomeTournamentOnboardingPopupController/view/playButton");
            Press(game, "SolitaireGameplayScreenController/view/submitButton");
            game.Do("click GameplaySubmitPopupController/view/submitButton");
            Press(game, "GameplayFinalScorePopupController/view/continueButton");
            Press(game, "SolitaireLeaderboardPopupController/view/collectButton");
            Assert.True(game.User.SolitaireOnboardingDone);
            // the home's trophy royale icon shows no state, nor a state's button, before trophy royale unlocks
            Assert.DoesNotContain("trophyRoyaleFloatingView", game.Screen());
            Assert.Contains("cashBoxFloatingView/cashBoxText", PlayTournament(game, "cashBoxFloatingView/cashBoxText"));
            PlayTournament(game, "BonusCashBoxPopupController/view/collectButton");
            // Both balances are read before the collect, because the check below accepts a rise in
            // either currency.
            decimal bonus = game.User.Balance(CurrencyType.BonusCash), tokens = game.User.Balance(CurrencyType.VirtualCurrency);
            Press(game, "BonusCashBoxPopupController/view/collectButton");
            Assert.True(game.User.Balance(CurrencyType.BonusCash) > bonus || game.User.Balance(CurrencyType.VirtualCurrency) > tokens);
            // the first tournament's gift came with the second one's join and was collected after its leaderboard, before the cash box
            Assert.Contains(IxbeLor.BonusGift.Data.BonusGiftType.FirstTournamentAsNonDepositorGift, game.User.GiftsClaimed);
            // The third tournament completes the "Any Tournament" challenge. Its popup shows
            // "Collect" and its floating icon appears on the home tab.
            string challenge = PlayTournament(game, "StagedChallengePopupController/view/playButtonText: \"Collect\"");
            Assert.Contains("StagedChallengePopupController/view/challengeTitleNameText: \"Any Tournament\"", challenge);
            Assert.Contains("stagedChallengeFloatingPrefab(Clone)/rootButton", challenge);
            // Collection is attempted only once the slider shows full progress (1), so the tap on
            // the play button lands as a collect.
            game.WaitFor("StagedChallengePopupController/view/progressSlider: [slider: 1]");
            tokens = game.User.Balance(CurrencyType.VirtualCurrency);
            Press(game, "StagedChallengePopupController/view/playButton");
            Assert.Contains("challenge:onboarding-first", game.User.Claimed);
            // The first onboarding challenge pays 50 tokens, checked against the balance read just
            // before the tap.
            Assert.Equal(tokens + 50, game.User.Balance(CurrencyType.VirtualCurrency));
            // the second onboarding challenge waits for the next start, which unlocks it
            SkipAnimation(game);
            game.Do("wait 3");
            // The second challenge is not unlocked by the claim itself; the test checks that only
            // a restart unlocks it on the server.
            Assert.False(game.User.Unlocked.ContainsKey("challenge:onboarding-second"));
            game.Restart();
            Assert.True(game.Player.WaitUntil(() => game.User.Unlocked.ContainsKey("challenge:onboarding-second"), 30));
            // the fourth onboarding tournament unlocks the level-up bonus: its ladder opens with the level the user has reached to collect
            AnswerUntil(game, "TournamentItemController(Clone)/playButton", () => !game.Screen().Contains("PopupNavManager/"));
            // This is the fourth onboarding tournament. The ladder opens with a pending "Collect",
            // its bottom item at $0.5 and its top item at $1.
            string ladder = PlayTournament(game, "LevelUpBonusPopupController/view/mainButtonText: \"Collect\"");
            Assert.Contains("levelUpBonusItemBottom(Clone)/rewardAmountText: \"$0.5\"", ladder);
            Assert.Contains("levelUpBonusItemCenterLast(Clone)/rewardAmountText: \"$1\"", ladder);
            bonus = game.User.Balance(CurrencyType.BonusCash);
            Press(game, "LevelUpBonusPopupController/view/mainButton");
            // The claim key names the ladder and level 2. The collect adds exactly 0.5 bonus cash,
            // which matches the bottom item shown.
            Assert.Contains("levelup:level-up-onboarding:2", game.User.Claimed);
            Assert.Equal(bonus + 0.5m, game.User.Balance(CurrencyType.BonusCash));
        }

        /// <summary>
        /// Three tournaments won in a row complete a streak. The forfeit warning after the first
        /// shows how many games are left, and the collect pays 30 tokens.
        /// </summary>
        [Fact]
        public void ThreeGamesInARowWinTheStreakBonusAndLeavingEarlyWarnsOfTheForfeit()
        {
            using TestGame game = Returning();
            ThroughLaunch(game);
            game.Do("click HomeTabController/view/dynamicVerticalScrollRect/scrollRect/Content/TournamentItemController(Clone)#1/playButton");
            WinAndCollect(game);
            Press(game, "SolitaireLeaderboardPopupController/view/closeButton");
            // One game of three is done, so the warning shows 2 left. Its play-again button starts
            // the next game straight away.
            Assert.Contains("ForfeitingStreakBonusPopupController/view/gamesAmountLeftText: \"2\"", game.Screen());
            Press(game, "ForfeitingStreakBonusPopupController/view/playAgainButton");
            WinAndCollect(game);
            // The leaderboard's play-again starts the third game without going back to the home
            // tab.
            Press(game, "SolitaireLeaderboardPopupController/view/playAgainButton");
            WinAndCollect(game);
            // each game after the first was submitted as the streak's next one
            Assert.Equal(3, game.User.StreakProgress);
            Assert.Contains("StreaksCollectPopupController/view/", game.WaitFor("StreaksCollectPopupController/view/collectButton: [button]"));
            decimal tokens = game.User.Balance(CurrencyType.VirtualCurrency);
            Press(game, "StreaksCollectPopupController/view/collectButton");
            // The streak's claim key is built from the server's StreakId, so the check holds
            // whatever id the server assigned.
            Assert.Contains("streak:" + game.User.StreakId, game.User.Claimed);
            Assert.Equal(tokens + 30, game.User.Balance(CurrencyType.VirtualCurrency));
        }

        /// <summary>A VIP pass holder with nine tournaments won this round wins the tenth, which reaches the pass's last stage, and opens the battle pass from the home icon.</summary>
        private static TestGame FullPassOpen()
        {
            // Nine finished first-place runs of one template are seeded, so the pass icon starts
            // at 9 of its 10 keys. The returned game is disposed by the caller's using block.
            TestGame game = Returning(u =>
            {
                u.IsVipBattlePass = true;
                u.Tournaments.AddRange(Enumerable.Range(0, 9).Select(i => new TournamentRun
                {
                    Id = Guid.NewGuid().ToString(), Opponents = new System.Collections.Generic.List<Opponent>(), Submitted = true, Rank = 1, Score = 100,
                    JoinedAt = DateTime.UtcNow, FinishedAt = DateTime.UtcNow, Template = new IxbeLor.Tournaments.Communication.TournamentTemplate { TemplateId = "practice-2", Name = "Practice Duel" }
                }));
            });
            // The extra close button dismisses a challenge popup that may come up during the
            // launch sequence. Waiting for no PopupNavManager line leaves the home tab clear.
            AnswerUntil(game, "vipBattlePassFloatingViewPrefab(Clone)/progressBar/progressText: \"9/10\"", () => !game.Screen().Contains("PopupNavManager/"), "ChallengePopupController/view/closeButton");
            // The tenth win brings the last key, so the icon reads 10/10.
            PlayTournament(game, "vipBattlePassFloatingViewPrefab(Clone)/progressBar/progressText: \"10/10\"");
            Assert.Contains("VipBattlePassController/view/progressBar/progressText: \"10/10\"", PassAfterTheFlow(game));
            return game;
        }

        /// <summary>Answers the game's post-game flow to its end, then opens the battle pass from the home icon.</summary>
        private static string PassAfterTheFlow(TestGame game)
        {
            // The lobby's play button alone is not enough here: the static InsideTournament flag
            // must also be false, so the post-game flow is fully over.
            AnswerUntil(game, "TournamentItemController(Clone)/playButton", () => !TestGame.InsideTournament);
            // The floating icon's root button is passed as a follow-up to click. AnswerUntil opens
            // the pass with it and then stops clicking once the pass's close button shows.
            return AnswerUntil(game, "VipBattlePassController/view/closeButton: [button]", "ChallengePopupController/view/closeButton", "vipBattlePassFloatingViewPrefab(Clone)/rootButton");
        }

        /// <summary>
        /// On a full pass, stage 1's free and VIP rewards are collected together for 20 tokens, and
        /// the grand prize pays 5 cash. The test then checks that playing past the last stage does
        /// not move the progress.
        /// </summary>
        [Fact]
        public void BattlePassCollectsTheFreeTheVipAndTheGrandPrize()
        {
            using TestGame game = FullPassOpen();
            decimal tokens = game.User.Balance(CurrencyType.VirtualCurrency), cash = game.User.Balance(CurrencyType.Cash);
            game.Do("click VipBattlePassCell#1/freeItem/collectButton");
            SkipAnimation(game);
            game.Do("click VipBattlePassCell#1/vipItem/collectButton");
            SkipAnimation(game);
            // Claim keys take the form pass id, stage, side. The grand prize is recorded as stage
            // 0 on the VIP side.
            Assert.Contains("bp:battle-pass-1:1:free", game.User.Claimed);
            Assert.Contains("bp:battle-pass-1:1:vip", game.User.Claimed);
            Assert.Equal(tokens + 20, game.User.Balance(CurrencyType.VirtualCurrency));
            // the grand prize opens its own collect popup, which pays it into the wallet
            game.Do("click VipBattlePassSafeCell/collectButton");
            SkipAnimation(game);
            Assert.Contains("bp:battle-pass-1:0:vip", game.User.Claimed);
            Assert.Equal(cash + 5, game.User.Balance(CurrencyType.Cash));
            // a tournament past the last stage keeps the icon and the pass at the last stage's keys
            Press(game, "VipBattlePassController/view/closeButton");
            // The pass is closed first so the lobby can be reached. PlayTournament then waits only
            // for the lobby, and PassAfterTheFlow reopens the pass.
            PlayTournament(game, "TournamentItemController(Clone)/playButton");
            string pass = PassAfterTheFlow(game);
            Assert.Contains("vipBattlePassFloatingViewPrefab(Clone)/progressBar/progressText: \"10/10\"", pass);
            Assert.Contains("VipBattlePassController/view/progressBar/progressText: \"10/10\"", pass);
        }

        /// <summary>
        /// If the pass period has ended while the pass is open, a collect shows the finished popup
        /// instead of paying. The home icon then opens that popup again.
        /// </summary>
        [Fact]
        public void OverBattlePassShowsTheFinishedPopupOnCollectAndFromTheHomeIcon()
        {
            using TestGame game = FullPassOpen();
            // the pass's days end while it is open: its prize is not paid, the finished popup takes its place
            game.Server.State.StartDay = DateTime.UtcNow.Date.AddDays(-100);
            game.Do("click VipBattlePassCell#1/freeItem/collectButton");
            string screen = game.WaitFor("VipBattlePassFinishedController/view/continueButton: [button]");
            Assert.Contains($"VipBattlePassFinishedController/view/nameText: \"{game.User.UserName}\"", screen);
            Assert.DoesNotContain("VipBattlePassController/view", screen);
            // No "bp:" claim key is recorded, so the tapped reward was not paid.
            Assert.DoesNotContain(game.User.Claimed, c => c.StartsWith("bp:"));
            Press(game, "VipBattlePassFinishedController/view/continueButton");
            Assert.DoesNotContain("VipBattlePassFinishedController", game.Screen());
            // After the finished popup is continued, the floating icon still exists and leads back
            // to it.
            Press(game, "vipBattlePassFloatingViewPrefab(Clone)/rootButton");
            game.WaitFor("VipBattlePassFinishedController/view/continueButton: [button]");
        }

        /// <summary>
        /// A depositor with too little cash is offered a deposit instead of the pass. A later
        /// tournament adds a pass key and offers VIP activation, which the test accepts.
        /// </summary>
        [Fact]
        public void ShortBalanceBuysThePassThroughADepositAndATournamentOffersVipActivation()
        {
            using TestGame game = Returning(u =>
            {
                // The total deposit is what makes the user qualify for the VIP activation offer
                // later in this test.
                u.TotalDeposit = 50;
                u.Wallet[CurrencyType.Cash] = 2;
            });
            AnswerUntil(game, "VipBattlePassActivateController/view/actionButton: [button]");
            Press(game, "VipBattlePassActivateController/view/actionButton");
            // $2 cash does not pay the $5 pass: a $5 deposit is offered first
            Assert.Contains("DepositInformationPopupController/view/depositAmountText: \"$5\"", game.Screen());
            Press(game, "DepositInformationPopupController/view/closeButton");
            Assert.False(game.User.IsVipBattlePass);
            // Closing the deposit offer leaves the pass unbought and the 2 cash untouched.
            Assert.Equal(2m, game.User.Balance(CurrencyType.Cash));
            Press(game, "VipBattlePassActivateController/view/closeButton");
            // a finished tournament brings a key to the pass and, the deposits being enough, the VIP activation
            string activate = PlayTournament(game, "VipActivateController/view/activateButton: [button]");
            // Without the VIP pass, the tournament's key shows as 1 of 2 on the icon.
            Assert.Contains("vipBattlePassFloatingViewPrefab(Clone)/progressBar/progressText: \"1/2\"", activate);
            Press(game, "VipActivateController/view/activateButton");
            Assert.True(game.User.IsVip);
        }

        /// <summary>
        /// Quest points from first places move the weekly quest's bar. Completing the first stage
        /// claims it and pays 50, and the stage list and its tip show the server's values.
        /// </summary>
        [Fact]
        public void QuestStageIsClaimedAndTheStageListShowsItsTip()
        {
            using TestGame game = Returning();
            // Besides the common follow-ups, the pass offer and the progression menu are
            // dismissed. The latter closes by tapping its dimmed background.
            AnswerUntil(game, "questsProgressBarView/progressAmount: \"0/30\"", () => !game.Screen().Contains("PopupNavManager/"),
                "VipBattlePassActivateController/view/closeButton", "ProgressionMenuPopupController/view/dimmingBackgroundButton");
            // a first place brings 20 points (a game submitted at once scores none): the second one completes the first stage
            PlayTournament(game, "questsProgressBarView/progressAmount: \"20/30\"");
            // The second win brings 40 points. That passes the first stage's 30, leaving 10 toward
            // the next stage's 60.
            PlayTournament(game, "questsProgressBarView/progressAmount: \"10/60\"");
            // the completed stage is claimed after the tournament and paid
            Assert.Contains("quest:quest-weekly:1", game.User.Claimed);
            Assert.Contains(game.User.Transactions, t => t.Type == TransactionType.QuestReward && t.Amount == 50);
            // The stage list opened from the bar shows stage 2 as the current one and a $1 grand
            // prize. Its info tip states 20 points for a first place.
            Press(game, "questsProgressBarView/button");
            string stages = game.Screen();
            Assert.Contains("questItemPrefab(Clone)/numberText: \"2\"", stages);
            Assert.Contains("QuestsProgressionPopupController/view/grandPrizeQuestItem/amountText: \"$1\"", stages);
            Press(game, "QuestsProgressionPopupController/view/infoButton");
            Assert.Contains("QuestsProgressionPopupController/view/howToWinQuestTipView/pointsForFirstPlaceText: \"20\"", game.Screen());
        }

        /// <summary>
        /// TestGame.Returning is called directly, so the live features are not pre-unlocked. The
        /// five seeded first-place runs alone must lead the server to unlock the onboarding quest.
        /// </summary>
        [Fact]
        public void FiveTournamentsIntoTheOnboardingTheHomeShowsTheOnboardingQuestIcon()
        {
            using TestGame game = TestGame.Returning(u => u.Tournaments.AddRange(Enumerable.Range(0, 5).Select(i => new TournamentRun
            {
                Id = Guid.NewGuid().ToString(), Opponents = new System.Collections.Generic.List<Opponent>(), Submitted = true, Rank = 1, Score = 100,
                JoinedAt = DateTime.UtcNow, FinishedAt = DateTime.UtcNow, Template = new IxbeLor.Tournaments.Communication.TournamentTemplate { TemplateId = "practice-2", Name = "Practice Duel" }
            })));
            // the server's onboarding has unlocked the quest: the onboarding quest's icon runs its timer
            string home = AnswerUntil(game, "stagedQuestFloatingView/timerView/timerText");
            // An icon running its timer and showing no locked text means the quest is active on
            // the home tab.
            Assert.DoesNotContain("stagedQuestFloatingView/lockedStateText", home);
        }

        /// <summary>
        /// A user seeded with 60 XP sees a level 2 popup at launch. Collecting it records level 2
        /// as claimed and updates the top bar.
        /// </summary>
        [Fact]
        public void LevelUpPopupOnLaunchPaysTheLevelReward()
        {
            using TestGame game = Returning(u => u.Xp = 60);
            Assert.Contains("LevelUpPopupController/view/levelText: \"2\"", game.WaitFor("LevelUpPopupController/view/collectButton", 40));
            Press(game, "LevelUpPopupController/view/collectButton");
            Assert.Contains(2, game.User.LevelRewardsClaimed);
            // The balance is checked as an absolute value, so it includes whatever the seeded
            // user's wallet starts with.
            Assert.Equal(150m, game.User.Balance(CurrencyType.VirtualCurrency));
            Assert.Contains("topBarLevelText: \"2\"", game.Screen());
        }

        /// <summary>
        /// On day 1 the daily reward is a first-day track entry. Collecting it sets the progress to
        /// 1, and the top bar shows the new token balance once the animation ends.
        /// </summary>
        [Fact]
        public void DailyRewardPopupCollectsTodayIntoTheTopBar()
        {
            using TestGame game = Returning();
            string screen = game.WaitFor("DailyRewardPopupController/view/bottomTextButton");
            Assert.Contains("DailyRewardPopupController/view/days 1/title: \"Today\"", screen);
            Assert.Contains("DailyRewardPopupController/view/cashAmount: \"$1\"", screen);
            CollectDailyReward(game);
            Assert.Equal(1, game.User.DailyRewardProgress);
            // the progressive track starts here: no prize box on the first day, and the wallet is refreshed
            Assert.Equal(110m, game.User.Balance(CurrencyType.VirtualCurrency));
            SkipAnimation(game);
            // The top bar is read only after the animation is skipped, because the wallet display
            // updates only after that.
            game.WaitFor("topBarController/view/virtualCurrencyBalance: \"110\"");
        }

        /// <summary>
        /// With 10 cash, the launch pass offer buys the pass directly, leaving 5. The pass then
        /// opens with its VIP reward and 0 of 2 keys.
        /// </summary>
        [Fact]
        public void StreaksLevelUpBonusAndBattlePassFollowInTheLaunchSequence()
        {
            using TestGame game = Returning(u => u.Wallet[CurrencyType.Cash] = 10);
            CollectDailyReward(game);
            SkipAnimation(game);
            // Here the streaks popup is continued rather than closed, unlike in ThroughLaunch; the
            // next popups follow in the same order.
            Press(game, "StreaksPopupController/view/continueButton");
            Assert.Contains("levelUpBonusItemCenterLast(Clone)/rewardAmountText: \"$1\"", game.WaitFor("LevelUpBonusPopupController/view/mainButton"));
            Press(game, "LevelUpBonusPopupController/view/mainButton");
            Press(game, "VipBattlePassActivateController/view/actionButton");
            Assert.True(game.User.IsVipBattlePass);
            Assert.Equal(5m, game.User.Balance(CurrencyType.Cash));
            Press(game, "VipBattlePassActivateController/view/continueButton");
            string pass = game.WaitFor("VipBattlePassController/view/activateButton");
            Assert.Contains("VipBattlePassCell/vipItem/rewardText: \"$1\"", pass);
            Assert.Contains("VipBattlePassController/view/progressBar/progressText: \"0/2\"", pass);
        }

        /// <summary>
        /// The gifts tab's daily bonus adds 25 tokens. Its invite button opens the invite popup
        /// with its bonus text.
        /// </summary>
        [Fact]
        public void GiftsTabPaysTheDailyBonusAndOpensInviteFriends()
        {
            using TestGame game = Returning();
            ThroughLaunch(game);
            Press(game, "bottomNavController/view/giftButton");
            Assert.Contains("GiftsTabController/view/dailyBonusAmount: \"+ 25\"", game.Screen());
            Press(game, "GiftsTabController/view/collectButton");
            // 135 is the 110 tokens the launch's daily reward leaves, plus the 25 collected here.
            Assert.Equal(135m, game.User.Balance(CurrencyType.VirtualCurrency));
            Press(game, "GiftsTabController/view/inviteFriendsButton");
            Assert.Contains("InviteFriendsPopupController/view/bonusText: \"$2 BONUS CASH\"", game.WaitFor("InviteFriendsPopupController/view/inviteCodeText"));
        }

        /// <summary>
        /// One finished first-place run with a default template counts as a trophy this round. The
        /// unlocked floating icon therefore opens the pending standings, which list the user as
        /// "You" next to another entry.
        /// </summary>
        [Fact]
        public void TrophyRoyaleFloatingIconOpensTheStandings()
        {
            using TestGame game = Returning(u => u.Tournaments.Add(new TournamentRun
            {
                Submitted = true, Rank = 1, Score = 100, FinishedAt = DateTime.UtcNow, Template = new IxbeLor.Tournaments.Communication.TournamentTemplate()
            }));
            ThroughLaunch(game);
            Assert.DoesNotContain("trophyRoyaleFloatingView/lockedState", game.Screen());
            Press(game, "trophyRoyaleFloatingView/unlockedState/unlockedStateButton");
            string screen = game.WaitFor("TrophyRoyalePendingPopupController/view/closeButton");
            Assert.Contains("trophyRoyaleItemPrefab(Clone)/nameText: \"TrophyTina\"", screen);
            Assert.Contains("trophyRoyaleItemPrefab(Clone)/nameText: \"You\"", screen);
        }

        /// <summary>
        /// Without a run this round, the same icon opens the inactive popup and not the standings.
        /// </summary>
        [Fact]
        public void TrophyRoyaleFloatingIconWithoutTrophiesThisRoundOpensTheInactivePopup()
        {
            using TestGame game = Returning();
            ThroughLaunch(game);
            Press(game, "trophyRoyaleFloatingView/unlockedState/unlockedStateButton");
            Assert.DoesNotContain("TrophyRoyalePendingPopupController", game.WaitFor("TrophyRoyaleInactivePopupController/view/continueButton"));
        }

        /// <summary>
        /// Three seeded wins fill the three-win challenge. Its popup shows 3/3 and "Collect", and
        /// collecting pays 3 bonus cash.
        /// </summary>
        [Fact]
        public void CompletedChallengeIsCollectedFromItsPopup()
        {
            using TestGame game = Returning(u => u.Tournaments.AddRange(Enumerable.Range(0, 3).Select(i => new TournamentRun
            {
                Submitted = true, Rank = 1, Score = 100, FinishedAt = DateTime.UtcNow, Template = new IxbeLor.Tournaments.Communication.TournamentTemplate()
            })));
            ThroughLaunch(game);
            Assert.Contains("ChallengePopupController/view/playButtonText: \"Collect\"", game.WaitFor("ChallengePopupController/view/progressText: \"3/3\""));
            // The collect tap waits for the slider to reach full progress, as with the staged
            // challenge above.
            game.WaitFor("ChallengePopupController/view/progressSlider: [slider: 1]");
            Press(game, "ChallengePopupController/view/playButton");
            Assert.Contains("challenge:challenge-win-3", game.User.Claimed);
            Assert.Equal(3m, game.User.Balance(CurrencyType.BonusCash));
        }

        /// <summary>
        /// An email deep link opened while the app runs leads to its reward popup at the next
        /// launch. The test checks that collecting it records the link's sub-id and pays 50 tokens.
        /// </summary>
        [Fact]
        public void EmailDeepLinkRewardIsCollectedAtTheNextLaunch()
        {
            using TestGame game = Returning();
            ThroughLaunch(game);
            game.Do("deeplink solitaire://open?media_source=Email&deep_link_sub1=email-weekly");
            game.Do("wait 2");
            // The token balance is read before the restart, so the check counts only the email
            // reward.
            decimal tokens = game.User.Balance(CurrencyType.VirtualCurrency);
            game.Restart();
            Assert.Contains("EmailRewardPopupController/view/rewardsUI 2/amount: \"50\"", game.WaitFor("EmailRewardPopupController/view/collectButton", 40));
            Press(game, "EmailRewardPopupController/view/collectButton");
            Assert.Contains("deeplink:email-weekly", game.User.Claimed);
            Assert.Equal(tokens + 50, game.User.Balance(CurrencyType.VirtualCurrency));
        }

        /// <summary>
        /// A registered user with a saved card and four deposit-20 purchases on record makes one
        /// more deposit. That earns the stamp that fills the card, and the full card pays $1 bonus
        /// cash.
        /// </summary>
        [Fact]
        public void DepositStampsTheCardAndTheFullCardRevealsItsPrize()
        {
            // four deposits made: the fifth fills the card
            using TestGame game = Returning(u =>
            {
                u.IsRegistered = true;
                u.Purchases["deposit-20"] = 4;
                u.PaymentInstruments.Add(new IxbeLor.DepositingCash.Communication.PaymentInstrumentsResponse.PaymentInstrument
                {
                    OneTimePurchaseToken = "saved-token-4242", PaymentSystemType = IxbeLor.DepositingCash.Data.DepositPaymentSystemType.CreditCard, LastUsedAt = DateTime.UtcNow
                });
            });
            ThroughLaunch(game);
            Press(game, "bottomNavController/view/storeButton");
            // Purchases are set to succeed before the deposit starts, so the payment completes
            // within the test.
            game.Server.MakePurchasesSucceed();
            Press(game, "depositPackage2/depositButton");
            Press(game, "DepositInfoCardPopupController/view/completePaymentButton");
            // The alert after payment is accepted, then any currency animation is skipped, before
            // the stamps popup can be checked.
            Press(game, "AlertPopupController/view/acceptButton");
            SkipAnimation(game);
            // the new stamp is put on the card, then the full card reveals its prize
            Assert.Contains("StampsPopupController/view/infoText: \"You just earned a stamp with your deposit!\"", game.WaitFor("StampsPopupController/view/actionButton: [button]", 40));
            Press(game, "StampsPopupController/view/actionButton");
            // The stamp popup's action leads straight to the reveal of the full card's prize.
            Assert.Contains("StampsRevealPopupController/view/prizeAmountText: \"$1\"", game.Screen());
            decimal bonus = game.User.Balance(CurrencyType.BonusCash);
            Press(game, "StampsRevealPopupController/view/actionButton");
            Assert.Contains("stamp:stamp-card-1", game.User.Claimed);
            Assert.Equal(bonus + 1, game.User.Balance(CurrencyType.BonusCash));
        }

        /// <summary>
        /// The store's stamp card info button opens the stamps info popup.
        /// </summary>
        [Fact]
        public void StoreStampCardOpensTheStampsInfo()
        {
            using TestGame game = Returning();
            ThroughLaunch(game);
            Press(game, "bottomNavController/view/storeButton");
            Press(game, "stampsView/infoButton");
            Assert.Contains("StampsInfoPopupController/view/stampItButton: [button]", game.Screen());
        }

        /// <summary>
        /// The quests floating popup shows the server's weekly quest (30 points to collect, $1
        /// grand prize) together with the dynamic challenge's title and 0/3 progress.
        /// </summary>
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
