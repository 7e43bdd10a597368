/*
 * End-to-end xUnit tests that start a game client against a stub server through TestGame, drive
 * its UI with text commands such as "click", "wait" and "type", and check both the screen dump and
 * the server's User records. Returning seeds a returning user on the server. Played adds a
 * finished tournament to that user. Until answers the launch popups until a target appears, and
 * Press waits for a button, clicks it and waits again. Every test sits in the "Player" collection,
 * so xUnit runs them one at a time, and each disposes its game through using.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameServerStub;
using IxbeLor.BonusGift.Data;
using IxbeLor.Tournaments.Communication;
using IxbeLor.UserWallet.Data;
using Xunit;

namespace Solitaire.Tests
{
    /// <summary>
    /// The reward features a returning user meets: the level-up bonus icon, the daily reward's prize box and cash day, bonus gifts and the
    /// cash box, the ad bonus, invite friends (share, promo code, congratulations) and the trophy royale (reveal, booster, win points).
    /// </summary>
    [Collection("Player")]
    public class MetaRewardsJobsTests
    {
        /// <summary>
        /// Builds the path prefix of a floating icon's clone under the top bar, ending in a slash
        /// so a child name can be appended, e.g. Floating("x") + "rootButton" gives
        /// "homeTabTopBar/dynamicFloatingsView/x(Clone)/rootButton".
        /// </summary>
        private static string Floating(string name) => "homeTabTopBar/dynamicFloatingsView/" + name + "(Clone)/";

        /// <summary>Waits for the button, presses it and lets what follows come.</summary>
        private static void Press(TestGame game, string button)
        {
            // Blocks until the screen lists the path as a button, with a limit of 40, so the click
            // never runs against a screen that lacks the button.
            game.WaitFor(button + ": [button]", 40);
            // Pauses before and after the click, so the click comes after the wait for the button
            // and whatever the press opens has time to show before the caller reads the screen.
            game.Do("wait 2");
            game.Do("click " + button);
            game.Do("wait 2");
        }

        /// <summary>How a user who only looks answers the launch sequence: rewards and gifts are collected, every other popup is closed.</summary>
        private static readonly string[] Collect =
        {
            "LevelUpPopupController/view/collectButton", "DailyRewardPopupController/view/bottomTextButton", "CurrencyAnimationController/view/skipAnimationButton",
            "BonusGiftPopupController/view/collectButton", "BonusCashBoxPopupController/view/collectButton", "TrophyRoyaleBoosterPopupController/view/activateButton",
            "ForfeitingStreakBonusPopupController/view/giveUpButton", "RateUsPopupController/view/starsCloeButton"
        };

        /// <summary>
        /// Answers the popups until the screen shows <paramref name="text"/>: at once when it names a popup, else once the launch sequence is past its daily reward and no popup is left.
        /// </summary>
        private static string Until(TestGame game, string text)
        {
            // Picks the next button to press. It takes the first Collect entry shown as a button,
            // so the array order sets priority. Otherwise it takes the first close button of a
            // popup under PopupNavManager, rewritten without that prefix:
            // "PopupNavManager/FooPopupController/view/closeButton: [button]" gives
            // "FooPopupController/view/closeButton". It returns null when neither is on screen.
            string Open(string screen) => Collect.FirstOrDefault(button => screen.Contains(button + ": [button]"))
                ?? screen.Split('\n').Select(line => System.Text.RegularExpressions.Regex.Match(line, @"^PopupNavManager/(\w+)/view/closeButton: \[button\]"))
                    .Where(m => m.Success).Select(m => m.Groups[1].Value + "/view/closeButton").FirstOrDefault();
            // Each round answers at most one popup; the rounds go on for a limit of 120, and the
            // failure message carries the last screen.
            Assert.True(game.Player.WaitUntil(() =>
            {
                // A target inside a popup's view returns as soon as it shows. Otherwise Open could
                // press the target itself first, as with a collect button listed in Collect.
                if (text.Contains("Controller/view/") && game.Screen().Contains(text))
                {
                    return true;
                }
                // The screen is read again each time, because every click can change it.
                string open = Open(game.Screen());
                if (open != null)
                {
                    game.Do("click " + open);
                }
                // After a click it waits 1 so the next popup can follow; when nothing was open it
                // waits 3 so a late popup has time to arrive.
                game.Do(open == null ? "wait 3" : "wait 1");
                // Ends only when nothing was open this round and nothing opened during the wait,
                // the target is on screen, and some server user has today's UTC date as its last
                // daily reward day. That last condition keeps the helper from stopping before the
                // launch sequence has reached its daily reward.
                return open == null && Open(game.Screen()) == null && game.Screen().Contains(text)
                       && game.Server.State.Users.Values.Any(u => u.DailyRewardLastDay == DateTime.UtcNow.Date);
            }, 120), $"'{text}' not reached:\n{game.Screen()}");
            // Returns a fresh dump, so callers can assert on the state that ended the loop.
            return game.Screen();
        }

        /// <summary>A returning user whose live features are unlocked on the server, after what <paramref name="onServer"/> sets.</summary>
        private static TestGame Returning(Action<User> onServer = null) => TestGame.Returning(u =>
        {
            // Both flags are set before onServer runs, so the callback can override them; a null
            // callback leaves just these two.
            u.OnboardingStarted = true;
            u.LiveOpsUnlocked = true;
            onServer?.Invoke(u);
        });

        /// <summary>A tournament the user finished just now, in the current daily trophy round, at <paramref name="rank"/>.</summary>
        private static void Played(User user, int rank) => user.Tournaments.Add(new TournamentRun
        {
            Id = "done-" + user.Tournaments.Count, Template = Seed.Load("seed.json").Get<List<TournamentTemplate>>("tournaments")[0], JoinedAt = DateTime.UtcNow.AddHours(-1),
            FinishedAt = DateTime.UtcNow, Submitted = true, Rank = rank, Score = 900, Opponents = new List<Opponent>()
        });

        /// <summary>
        /// Xp of 60 leaves one level-up reward pending. The icon shows the dot count "1" and no
        /// timer, and collecting it records the claim, adds 50 tokens and brings the timer back.
        /// </summary>
        [Fact]
        public void LevelUpBonusFloatingIconShowsThePendingRewardAndCollectsIt()
        {
            using TestGame game = Returning(u => u.Xp = 60);
            string icon = Floating("dynamicLevelUpBonusFloatingPrefab");
            // The target is not inside a popup view, so Until also waits for the launch sequence
            // to finish before reading the icon.
            string screen = Until(game, icon + "rewardsDotText");
            Assert.Contains(icon + "rewardsDotText: \"1\"", screen);
            Assert.DoesNotContain(icon + "timerView/timerText", screen);
            Press(game, icon + "rootButton");
            Assert.Contains("LevelUpBonusPopupController/view/mainButtonText: \"Collect\"", game.Screen());
            // The balance is read just before the press, so the expected +50 counts only this
            // reward.
            decimal tokens = game.User.Balance(CurrencyType.VirtualCurrency);
            Press(game, "LevelUpBonusPopupController/view/mainButton");
            Assert.Contains("levelup:level-up-1:2", game.User.Claimed);
            Assert.Equal(tokens + 50, game.User.Balance(CurrencyType.VirtualCurrency));
            Assert.Contains(icon + "timerView/timerText", game.Screen());
        }

        /// <summary>Taps the daily reward popup's collect button until the server has today's day handled.</summary>
        private static void TapDailyReward(TestGame game)
        {
            // Clicks again on each round, because the loop stops only once the server has today's
            // day or the registration popup has appeared. A guest's cash day stops on the
            // registration popup and does not set the day.
            game.WaitFor("DailyRewardPopupController/view/bottomTextButton: [button]", 40);
            Assert.True(game.Player.WaitUntil(() =>
            {
                game.Do("click DailyRewardPopupController/view/bottomTextButton");
                game.Do("wait 2");
                return game.User.DailyRewardLastDay == DateTime.UtcNow.Date || game.Screen().Contains("RegistrationPopupController/view/closeButton");
            }, 30));
        }

        /// <summary>
        /// With progress 7 the popup shows day 7 and the next streak prize on day 8. The tap moves
        /// progress to 8, and the test checks the resulting totals of bonus cash 3 and tokens 110.
        /// </summary>
        [Fact]
        public void DailyRewardOpensThePrizeBoxOnTheProgressiveTracksNextBoxDay()
        {
            using TestGame game = Returning(u => u.DailyRewardProgress = 7);
            Assert.Contains("DailyRewardPopupController/view/streakPrizes 1/dayAmountText: \"8\"", game.WaitFor("DailyRewardPopupController/view/currentDayText: \"7\""));
            TapDailyReward(game);
            // Skipping the currency animation lets the prize collect popup appear.
            game.Do("click CurrencyAnimationController/view/skipAnimationButton");
            game.WaitFor("DailyRewardPrizeCollectPopupController/view/cashText: \"$1\"");
            Assert.Equal((8, 3m, 110m), (game.User.DailyRewardProgress, game.User.Balance(CurrencyType.BonusCash), game.User.Balance(CurrencyType.VirtualCurrency)));
            game.WaitFor("StreaksPopupController/view/closeButton", 30);
        }

        /// <summary>
        /// Streak 3 with yesterday as the last day makes today day 4, which the popup titles
        /// "Today". As a guest, closing registration brings the "Not so Fast" alert, and rejecting
        /// it hands the day back.
        /// </summary>
        [Fact]
        public void DailyRewardCashDayAsksAGuestToRegisterAndExitGivesTheDayUp()
        {
            using TestGame game = Returning(u => (u.DailyRewardStreak, u.DailyRewardLastDay) = (3, DateTime.UtcNow.Date.AddDays(-1)));
            Assert.Contains("DailyRewardPopupController/view/days 4/title: \"Today\"", game.WaitFor("DailyRewardPopupController/view/bottomTextButton"));
            TapDailyReward(game);
            Press(game, "RegistrationPopupController/view/closeButton");
            Assert.Contains("lose $0.5 Bonus Cash ?", game.WaitFor("AlertPopupController/view/titleText: \"Not so Fast\""));
            Press(game, "AlertPopupController/view/rejectButton");
            // DailyRewardLastRejected is set by the server after the reject, so the test polls for
            // it.
            Assert.True(game.Player.WaitUntil(() => game.User.DailyRewardLastRejected, 10));
            // The streak still advances to 4, while bonus cash stays at 2 because the day's cash
            // is not paid.
            Assert.Equal((4, 2m), (game.User.DailyRewardStreak, game.User.Balance(CurrencyType.BonusCash)));
            // Once the day is given up, registration is not offered again before the streaks
            // popup.
            Assert.DoesNotContain("RegistrationPopupController", game.WaitFor("StreaksPopupController/view/closeButton", 30));
        }

        /// <summary>
        /// Same day-4 setup as the reject case, but the guest completes registration and is paid
        /// the day's cash.
        /// </summary>
        [Fact]
        public void DailyRewardCashDayIsPaidOnceTheGuestRegisters()
        {
            // Every input path below is relative to this prefix.
            const string Reg = "RegistrationPopupController/view/";
            using TestGame game = Returning(u => (u.DailyRewardStreak, u.DailyRewardLastDay) = (3, DateTime.UtcNow.Date.AddDays(-1)));
            TapDailyReward(game);
            game.Do("wait 2");
            foreach (string step in new[] { "type firstNameInputField Regina", "type lastNameInputField Stone", "type emailInputField regina@example.com",
                         "type phoneInputField 2025550177", "type zipCodeInputField 10001", "select yearDropDown 30", "select monthDropDown 2", "select dayDropDown 9" })
            {
                // Inserts the prefix after the first space, e.g. "type firstNameInputField X"
                // becomes "type RegistrationPopupController/view/firstNameInputField X".
                game.Do(step.Insert(step.IndexOf(' ') + 1, Reg));
            }
            game.Do($"click {Reg}sendCodeButton");
            // The server stores the SMS code keyed by the phone number with its country prefix;
            // the test reads it there instead of receiving a message.
            Assert.True(game.Player.WaitUntil(() => game.Server.State.SmsCodes.ContainsKey("+12025550177"), 5), game.Screen());
            game.Do($"type {Reg}codeInputField {game.Server.State.SmsCodes["+12025550177"]}");
            // the server marks the day before it pays it
            Assert.True(game.Player.WaitUntil(() => game.User.DailyRewardLastDay == DateTime.UtcNow.Date && game.User.Balance(CurrencyType.BonusCash) != 2m, 20));
            // Entering the code completes registration without a further click.
            Assert.True(game.User.IsRegistered);
            // The day's cash is added to the 2 already held, giving 2.5, and the rejected flag
            // stays false.
            Assert.Equal((4, false, 2.5m), (game.User.DailyRewardStreak, game.User.DailyRewardLastRejected, game.User.Balance(CurrencyType.BonusCash)));
        }

        /// <summary>
        /// One finished tournament at rank 2 makes the user eligible for the first-tournament gift,
        /// and the onboarding cash box follows it.
        /// </summary>
        [Fact]
        public void BonusGiftAndOnboardingCashBoxArePaidAfterTheLaunchPopups()
        {
            using TestGame game = Returning(u => Played(u, 2));
            // Stops when the gift popup shows instead of letting Until collect it.
            Until(game, "BonusGiftPopupController/view/collectButton");
            Press(game, "BonusGiftPopupController/view/collectButton");
            Assert.Contains(BonusGiftType.FirstTournamentAsNonDepositorGift, game.User.GiftsClaimed);
            // The top bar reads $3 before the cash box is opened, the base the later difference is
            // taken from.
            Assert.Contains("topBarController/view/cashBalance: \"$3\"", game.WaitFor("BonusCashBoxPopupController/view/collectButton"));
            decimal tokens = game.User.Balance(CurrencyType.VirtualCurrency);
            Press(game, "BonusCashBoxPopupController/view/collectButton");
            Assert.Contains(BonusGiftType.OnboardingCashBoxGift, game.User.GiftsClaimed);
            // the box holds one of the remote settings' rewards: 50 tokens, $1 or $3 bonus cash
            Assert.Contains((game.User.Balance(CurrencyType.VirtualCurrency) - tokens, game.User.Balance(CurrencyType.BonusCash) - 3), new[] { (50m, 0m), (0m, 1m), (0m, 3m) });
            // The top bar has to match the server balance, whichever reward the box gave.
            Assert.Contains($"topBarController/view/cashBalance: \"${game.User.Balance(CurrencyType.BonusCash)}\"", game.Screen());
        }

        /// <summary>
        /// The gifts tab offers 10 tokens for an ad. Pressing it pays at once, pushes the next ad
        /// bonus more than 3 hours ahead and disables the button.
        /// </summary>
        [Fact]
        public void WatchAdWithNoAdReadyStillPaysTheAdBonusAndStartsItsWait()
        {
            using TestGame game = Returning();
            Until(game, "bottomNavController/view/giftButton");
            Press(game, "bottomNavController/view/giftButton");
            Assert.Contains("GiftsTabController/view/watchAdBonusAmount: \"+ 10\"", game.Screen());
            decimal tokens = game.User.Balance(CurrencyType.VirtualCurrency);
            Press(game, "GiftsTabController/view/watchAdButton");
            Assert.Equal(tokens + 10, game.User.Balance(CurrencyType.VirtualCurrency));
            // BonusNextIn holds the next time per bonus kind; "ad" must lie more than 3 hours past
            // now.
            Assert.True(game.User.BonusNextIn["ad"] > DateTime.UtcNow.AddHours(3));
            Assert.Contains($"virtualCurrencyBalance: \"{tokens + 10}\"", game.Screen());
            Assert.Contains("GiftsTabController/view/watchAdButton: [button (not interactable)]", game.Screen());
        }

        /// <summary>
        /// Prefix of every invite popup path below.
        /// </summary>
        private const string Invite = "InviteFriendsPopupController/view/";

        /// <summary>The promo code the server gives a user.</summary>
        private static string PromoCode(User user) => user.Id.Replace("-", "").Substring(0, 8).ToUpperInvariant();

        /// <summary>The user starts the app again; the launch's congratulations popup shows the friend's $2 bonus and Continue claims it.</summary>
        private static void PaidFromTheCongratulationsAtLaunch(TestGame game, User me, string topText)
        {
            // Restarting runs the launch sequence again, where the congratulations popup is shown.
            game.Restart();
            string congrats = Until(game, "InviteFriendsCongratsPopupController/view/continueButton");
            Assert.Contains($"InviteFriendsCongratsPopupController/view/topText: \"{topText}\"", congrats);
            Assert.Contains("InviteFriendsCongratsPopupController/view/amountText: \"$2 Bonus Cash\"", congrats);
            Press(game, "InviteFriendsCongratsPopupController/view/continueButton");
            // The 2 the user held plus the friend's 2 gives 4.
            Assert.Equal(4m, me.Balance(CurrencyType.BonusCash));
        }

        /// <summary>
        /// The target contains "Controller/view/", so Until returns as soon as the invite popup
        /// shows its code.
        /// </summary>
        [Fact]
        public void InviteFriendsCopiesTheCodeSharesTheInviteLinkAndExplainsTheBonus()
        {
            using TestGame game = Returning();
            string code = Until(game, Invite + "inviteCodeText");
            Assert.Contains(Invite + "bonusText: \"$2 BONUS CASH\"", code);
            Press(game, Invite + "copyCodeButton");
            // Checks the code shown on screen against the clipboard after the copy press.
            Assert.Contains(Invite + $"inviteCodeText: \"{UnityEngine.GUIUtility.systemCopyBuffer}\"", code);
            // The share call writes to standard error, so it is captured in a StringWriter around
            // the press.
            TextWriter error = Console.Error;
            StringWriter shared = new StringWriter();
            Console.SetError(shared);
            try
            {
                Press(game, Invite + "inviteButton");
            }
            finally
            {
                // Restored in finally so a failing press cannot leave standard error redirected
                // for later tests.
                Console.SetError(error);
            }
            // Allows any game name and "$2" or "$2.0", and needs a link-like token at the end.
            Assert.Matches(@"\[NativeShare\] share: Play .* with me and win real money\. Here’s \$2(\.0)? for FREE just register and get started! \S+", shared.ToString());
            Press(game, Invite + "infoButton");
            Assert.Contains("InviteFriendsInfoPopupController/view/bonusInfo: \"1. Get $2  when your friend\\ninstalls the app.\"", game.Screen());
            // Continue has to close the info popup completely.
            Press(game, "InviteFriendsInfoPopupController/view/continueButton");
            Assert.DoesNotContain("InviteFriendsInfoPopupController", game.Screen());
        }

        /// <summary>
        /// A bad code gives an alert. The friend's code, typed in lowercase, is accepted and asks
        /// the guest to register, and the bonus is paid from the congratulations at the next
        /// launch.
        /// </summary>
        [Fact]
        public void AFriendsPromoCodeAsksTheGuestToRegisterAndIsPaidFromTheCongratulations()
        {
            // Captured from the setup callback so the test can read the server-side user directly.
            User me = null;
            using TestGame game = Returning(u => me = u);
            User friend;
            // The stub server is running, so the test holds the state's lock while adding the
            // friend.
            lock (game.Server.State)
            {
                friend = game.Server.State.NewUser();
            }
            Until(game, "bottomNavController/view/giftButton");
            Press(game, "bottomNavController/view/giftButton");
            Press(game, "GiftsTabController/view/promoCodeButton");
            game.Do("type EnteringPromoCodeController/view/promoCodeInputField nosuchcode");
            Press(game, "EnteringPromoCodeController/view/submitButton");
            Assert.Contains("This promo code is not valid.", game.WaitFor("AlertPopupController/view/descriptionText"));
            Press(game, "AlertPopupController/view/acceptButton");
            Press(game, "GiftsTabController/view/promoCodeButton");
            // PromoCode gives uppercase, so typing it in lowercase shows that the code matches
            // regardless of case.
            game.Do("type EnteringPromoCodeController/view/promoCodeInputField " + PromoCode(friend).ToLowerInvariant());
            Press(game, "EnteringPromoCodeController/view/submitButton");
            Assert.Contains("You must register to receive\\nyour referral bonus!", game.WaitFor("AlertPopupController/view/titleText: \"Last step\""));
            // The referral is recorded on the friend at once, while the balance stays at 2 until
            // the congratulations pay it.
            Assert.Equal((me.Id, 2m), (friend.Referrals.Single(), me.Balance(CurrencyType.BonusCash)));
            Press(game, "AlertPopupController/view/acceptButton");
            Assert.Contains("RegistrationPopupController/view/closeButton: [button]", game.Screen());
            Press(game, "RegistrationPopupController/view/closeButton");
            PaidFromTheCongratulationsAtLaunch(game, me, "You just claimed your");
            // The claim is recorded under the referral key, so it cannot be paid twice.
            Assert.Contains("invite:referral", me.Claimed);
        }

        /// <summary>
        /// Here the friend entered the user's code; both sides of the link are set on the server,
        /// and the next launch pays the user.
        /// </summary>
        [Fact]
        public void AFriendWhoEnteredTheUsersCodeIsPaidFromTheCongratulationsAtLaunch()
        {
            User me = null;
            using TestGame game = Returning(u => me = u);
            // Both records change under the state's lock, while the server is running.
            lock (game.Server.State)
            {
                User friend = game.Server.State.NewUser();
                friend.ReferrerCode = PromoCode(me);
                me.Referrals.Add(friend.Id);
            }
            PaidFromTheCongratulationsAtLaunch(game, me, "One of your friends just entered");
            // The claim key carries the friend's id.
            Assert.Contains("invite:referrer:" + me.Referrals[0], me.Claimed);
        }

        /// <summary>
        /// The launch offer activates a 30-minute booster whose timer then shows on tournament
        /// cards and in their tooltip.
        /// </summary>
        [Fact]
        public void TrophyRoyaleBoosterOfferActivatesTheBoosterShownOnTournamentCards()
        {
            User me = null;
            using TestGame game = Returning(u => me = u);
            string offer = Until(game, "TrophyRoyaleBoosterPopupController/view/activateButton");
            Assert.Contains("TrophyRoyaleBoosterPopupController/view/infoText: \"2X your trophy wins for\\n 30 minutes!\"", offer);
            Press(game, "TrophyRoyaleBoosterPopupController/view/activateButton");
            // The start time is set on the server when activate is pressed.
            Assert.True(me.BoosterStart <= DateTime.UtcNow);
            // the booster runs 30 minutes, or less when the daily round ends sooner
            Assert.Matches("TournamentItemController\\(Clone\\)/trophyRoyaleBoosterIcon/timerView/timerText: \"00:[0-2][0-9]:", Until(game, "trophyRoyaleBoosterIcon/iconButton"));
            // Tries cards #1 to #6 and passes if any click works; a command result starting with
            // "!" counts as a failed click.
            Assert.Contains(Enumerable.Range(1, 6), n => !game.Do($"click TournamentItemController(Clone)#{n}/trophyRoyaleBoosterIcon/iconButton").StartsWith("!"));
            Assert.Matches("TrophyRoyaleBoosterTooltipPopupController/view/timerView/timerText: \"00:[0-2][0-9]:", game.WaitFor("TrophyRoyaleBoosterTooltipPopupController/view/closeButton"));
            // Closing the tooltip must remove it from the screen.
            Press(game, "TrophyRoyaleBoosterTooltipPopupController/view/closeButton");
            Assert.DoesNotContain("TrophyRoyaleBoosterTooltipPopupController", game.Screen());
        }

        /// <summary>
        /// Two finished tournaments in the previous round are revealed at launch, and the round's
        /// $1 prize is collected.
        /// </summary>
        [Fact]
        public void EndedTrophyRoyaleIsRevealedAtLaunchAndItsPrizeCollected()
        {
            User me = null;
            using TestGame game = Returning(u =>
            {
                me = u;
                // two wins in the round before the current one (the server runs daily rounds from the day it started): third place
                Played(u, 1);
                Played(u, 1);
                // Moves both finish times to an hour before today's UTC midnight, out of the
                // current round.
                u.Tournaments.ForEach(t => t.FinishedAt = DateTime.UtcNow.Date.AddHours(-1));
            });
            string reveal = Until(game, "TrophyRoyaleRevealPopupController/view/continueButton");
            Assert.Contains("trophyRoyaleItemPrefab(Clone)/nameText: \"You\"", reveal);
            Assert.Contains("trophyRoyaleItemPrefab(Clone)/scoreText: \"20\"", reveal);
            Press(game, "TrophyRoyaleRevealPopupController/view/continueButton");
            Assert.Contains("TrophyRoyaleCollectController/view/prizeAmountText: \"$1\"", game.WaitFor("TrophyRoyaleCollectController/view/collectButton"));
            Press(game, "TrophyRoyaleCollectController/view/collectButton");
            // Exactly one trophy claim is recorded, so the prize is paid once.
            Assert.Single(me.Claimed, c => c.StartsWith("trophy:"));
            // Bonus cash of 3 after the $1 prize.
            Assert.Equal(3m, me.Balance(CurrencyType.BonusCash));
            Assert.DoesNotContain("TrophyRoyaleCollectController", game.Screen());
        }

        /// <summary>
        /// A practice win with the booster on shows doubled points flying to the floating icon,
        /// which then shows rank 3.
        /// </summary>
        [Fact]
        public void AWinWithTheBoosterOnFliesDoubleTrophyPointsToTheFloatingIconWhichGetsItsRank()
        {
            User me = null;
            using TestGame game = Returning(u => me = u);
            // the launch's booster offer is taken (Until activates it), then the user wins a practice duel
            Until(game, "TournamentItemController(Clone)/playButton");
            // Clicks the first card by its full path, since several cards share the same name.
            game.Do("click HomeTabController/view/dynamicVerticalScrollRect/scrollRect/Content/TournamentItemController(Clone)#1/playButton");
            game.WaitFor("SolitaireGameplayScreenController/view/submitButton", 30);
            // Any score beats -1, so the user finishes first whatever they score.
            me.Tournaments.Single().Opponents.ForEach(o => o.Score = -1);
            game.Do("click SolitaireGameplayScreenController/view/submitButton");
            game.Do("wait 1");
            // The game's submit button opens a confirmation popup, and this click confirms it.
            game.Do("click GameplaySubmitPopupController/view/submitButton");
            Press(game, "GameplayFinalScorePopupController/view/continueButton");
            // Until also answers the popups that follow the final score.
            Until(game, "TrophyRoyaleWinPointsAnimationController/view/winPoint2/scoreText: \"20\"");
            game.WaitFor("trophyRoyaleFloatingView/rankText: \"3\"");
            // The server records rank 1 and a multiplier of 2 for the single run.
            Assert.Equal((1, 2), (me.Tournaments.Single().Rank, me.Tournaments.Single().BoostMultiplier));
        }
    }
}
