/*
 * Exercises the game's deposit jobs end to end by driving a TestGame against the GameServerStub
 * and checking both what the screen shows and what the stub's state records. Screens are text, one
 * "path: value" line per element, so every check is a substring or regex match on Screen or
 * WaitFor output. Helpers first bring the game to a starting point: the store's $20 package, the
 * launch sequence's offers, or the home tab after them. Purchases stay unpaid until a test calls
 * MakePurchasesSucceed, which is why both the unpaid paths and the paid paths can be reached. The
 * class is in the "Player" collection, so xUnit runs these tests one after another and never in
 * parallel with the rest of that collection.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using GameServerStub;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Communication;
using IxbeLor.UserWallet.Data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Solitaire.Tests
{
    /// <summary>The deposit jobs: deposits, offers and the currency animation, with billing unpaid.</summary>
    [Collection("Player")]
    public class DepositJobsTests
    {
        /// <summary>
        /// Path prefixes of the three popups these tests visit most; an element's name is appended
        /// to one of them to form a full screen path.
        /// </summary>
        private const string Info = "DepositInformationPopupController/view/";
        private const string Card = "CreditCardDetailsPopupController/view/";
        private const string Alert = "AlertPopupController/view/";

        /// <summary>A registered returning user taps the store tab's $20 package (bonus $2): the deposit information popup or, with a saved card, its confirmation.</summary>
        private static TestGame TapStorePackage(Action<User> onServer = null) => TapStorePackage(TestGame.Returning(u =>
        {
            // Registration is set before onServer runs, so a caller's setup runs after it and can
            // still override it.
            u.IsRegistered = true;
            onServer?.Invoke(u);
        }));

        /// <summary>
        /// Takes a game that already exists, so a test can repeat the tap after Restart on the same
        /// game and server (see the card test).
        /// </summary>
        private static TestGame TapStorePackage(TestGame game)
        {
            // The home tab's button is the sign that the launch has settled; the longer timeout
            // covers the program's start.
            game.WaitFor("SolitaireHomeScreenController/view/bottomNavController/view/homeButton", 60);
            game.Do("click storeButton");
            // Waits until package 2 reads $20, so the click lands on that package and not on one
            // that is still loading.
            game.WaitFor("depositPackage2/depositAmountText: \"$20\"");
            game.Do("click depositPackage2/depositButton");
            return game;
        }

        /// <summary>
        /// Single throws unless the stub holds exactly one checkout, so each use also asserts that
        /// only one session was opened.
        /// </summary>
        private static CheckoutSession Checkout(TestGame game) => game.Server.State.Checkouts.Values.Single();

        [Fact]
        public void DepositInformationShowsTheServersMethodsBonusAndAgeCheck()
        {
            using var game = TapStorePackage();
            // The PayPal button appears only once the payment methods have loaded; the screen it
            // returns is used for every check that follows.
            string screen = game.WaitFor(Info + "payPalButton: [button]");
            Assert.Contains(Info + "depositAmountText: \"$20\"", screen);
            Assert.Contains(Info + "bonusAmountText: \"$2\"", screen);
            Assert.Contains(Info + "newBalanceAmountText: \"$24\"", screen);
            Assert.Contains(Info + "creditCardButton: [button]", screen);
            // Only the methods the server offers are drawn, so Apple Pay must be missing.
            Assert.DoesNotContain("applePayButton", screen);
            // The wait lets the popup settle before its terms text takes the tap.
            game.Do("wait 2");
            game.Do($"click {Info}termsAndConditionsText");
            Assert.Contains("WebPopupController/view/titleText: \"Terms and Conditions\"", game.WaitFor("WebPopupController/view/closeButton"));
            game.Do("click WebPopupController/view/closeButton");
            game.Do($"click {Info}bonusAmountInfoButton");
            game.WaitFor("DepositInnerInformationPopupController/view/continueButton");
            game.Do("click DepositInnerInformationPopupController/view/continueButton");
            // The terms toggle is left off here, so the card button shows the age alert instead of
            // opening a checkout.
            game.Do($"click {Info}creditCardButton");
            Assert.Contains("You must be 18 years or\\nolder", game.WaitFor(Alert + "descriptionText"));
            // Refusing at the age check must not open a checkout on the server.
            Assert.Empty(game.Server.State.Checkouts);
        }

        [Fact]
        public void NewCardIsCheckedTokenizedAndEndsUnpaidThenTheNextDepositOffersItSaved()
        {
            using var game = TapStorePackage();
            game.WaitFor(Info + "creditCardButton");
            // Turning the toggle on is what lets the card button go past the age alert.
            game.Do($"click {Info}termsAndConditionsToggle");
            game.Do($"click {Info}creditCardButton");
            game.WaitFor(Card + "completeButton");
            // Opening the card details popup is enough for the stub to create the card checkout.
            Assert.Equal(DepositPaymentSystemType.CreditCard, Checkout(game).PaymentSystemType);
            // Retypes all three fields on each call, taps Complete, expects an alert that contains
            // the error, and dismisses it so that the next case starts from the same popup.
            void Complete(string number, string expiry, string cvv, string error)
            {
                game.Do($"type {Card}cardNumberInputField {number}");
                game.Do($"type {Card}expirationInputField {expiry}");
                game.Do($"type {Card}cvvInputField {cvv}");
                game.Do($"click {Card}completeButton");
                Assert.Contains(error, game.WaitFor(Alert + "descriptionText"));
                game.Do($"click {Alert}acceptButton");
            }
            // The cases run from the number check to the brand check, then the expiry (four
            // digits, month first: 13 is no month, and 01/20 is refused too) and finally a
            // two-digit CVV.
            Complete("1234567812345678", "1230", "123", "Invalid credit card number.");
            Complete("378282246310005", "1230", "1234", "American Express is not\\naccepted.");
            Complete("4111111111111111", "1320", "123", "Invalid expiration date.");
            Complete("4111111111111111", "0120", "123", "Invalid expiration date.");
            Complete("4111111111111111", "1230", "12", "Invalid СVV.");
            // the card plugin refuses a number that fails its check: no token, the popup stays
            game.Do($"type {Card}cardNumberInputField 4111111111111112");
            // The expiry is not typed again here; the field still holds 1230 from the last
            // Complete call.
            game.Do($"type {Card}cvvInputField 123");
            game.Do($"click {Card}completeButton");
            game.Do("wait 2");
            string screen = game.Screen();
            // The field shows the digits in groups of four, which proves the typed number stayed
            // in the popup.
            Assert.Contains(Card + "cardNumberInputField: [input: 4111 1111 1111 1112]", screen);
            Assert.DoesNotContain(Alert, screen);
            // A checkout exists but has not been started, since no token reached the server.
            Assert.False(Checkout(game).Started);
            // Closing the card popup returns to the information popup; tapping the card button
            // again opens a new card form.
            game.Do($"click {Card}closeButton");
            game.WaitFor(Info + "creditCardButton");
            game.Do($"click {Info}creditCardButton");
            game.WaitFor(Card + "completeButton");
            game.Do($"type {Card}cardNumberInputField 4111111111111111");
            game.Do($"type {Card}expirationInputField 1230");
            game.Do($"type {Card}cvvInputField 123");
            game.Do($"click {Card}completeButton");
            // The stub leaves purchases unpaid by default, so a valid card ends at the
            // not-completed alert.
            game.WaitFor(Alert + "descriptionText: \"The payment was not completed.\"");
            // Reopening the card popup can leave more than one checkout, so the started one is
            // chosen.
            Assert.False(game.Server.State.Checkouts.Values.Single(c => c.Started).Finished);
            // Tokenizing stored the card on the server, keeping only its last four digits.
            Assert.Equal("1111", game.User.PaymentInstruments.Single().MaskedValue);
            // After the restart the same package tap finds the saved card and goes to its
            // confirmation, not to the method list.
            game.Restart();
            TapStorePackage(game);
            game.WaitFor("DepositInfoCardPopupController/view/maskNumberText: \"xxxx xxxx xxxx 1111\"");
        }

        [Fact]
        public void PayPalPageReturnsCancelByDeepLinkBackToTheMethods()
        {
            using var game = TapStorePackage();
            game.WaitFor(Info + "payPalButton");
            game.Do($"click {Info}termsAndConditionsToggle");
            game.Do($"click {Info}payPalButton");
            // The page opens outside the game, so the test polls the stub for a started checkout
            // and does not wait for a screen.
            Assert.True(game.Player.WaitUntil(() => game.Server.State.Checkouts.Values.Any(c => c.Started), 10));
            Assert.DoesNotContain(Info, game.Screen());
            CheckoutSession session = Checkout(game);
            Assert.Equal(DepositPaymentSystemType.PayPal, session.PaymentSystemType);
            // Fetches the stub's PayPal page for this session over HTTP, as a browser would.
            string page = new HttpClient().GetStringAsync($"{game.Server.Url.TrimEnd('/')}/paypal/checkout/{session.Id}").Result;
            // The first href on that page is fed back to the game as a deep link, which plays the
            // return from PayPal with cancel.
            game.Do("deeplink " + Regex.Match(page, "href=\"([^\"]+)\"").Groups[1].Value);
            game.WaitFor(Info + "payPalButton");
            // Cancelling leaves the checkout unfinished and adds no cash.
            Assert.False(session.Finished);
            Assert.Equal(0m, game.User.Balance(CurrencyType.Cash));
        }

        /// <summary>A registered user with a saved card.</summary>
        private static void SavedCard(User user)
        {
            user.IsRegistered = true;
            // A card last used now, with a token, gives the store its saved-card confirmation
            // instead of the method list.
            user.PaymentInstruments.Add(new PaymentInstrumentsResponse.PaymentInstrument
            {
                OneTimePurchaseToken = "saved-token-4242", PaymentSystemType = DepositPaymentSystemType.CreditCard, LastUsedAt = DateTime.UtcNow,
                MaskedValue = "4242", CreditCardType = CreditCardType.Visa
            });
        }

        [Fact]
        public void SavedCardCheckoutFinishesUnpaidThenRetryPaysTheWallet()
        {
            using var game = TapStorePackage(SavedCard);
            User user = game.User;
            // The confirmation shows the saved card's last four digits in the masked form.
            Assert.Contains("DepositInfoCardPopupController/view/maskNumberText: \"xxxx xxxx xxxx 4242\"", game.WaitFor("DepositInfoCardPopupController/view/completePaymentButton"));
            game.Do("click DepositInfoCardPopupController/view/completePaymentButton");
            string screen = game.WaitFor(Alert + "descriptionText: \"The payment was not completed.\"");
            Assert.Contains(Alert + "acceptButtonText: \"Retry\"", screen);
            // The purchase was sent and started, but the stub left it unpaid.
            Assert.True(Checkout(game).Started);
            Assert.False(Checkout(game).Finished);
            // Switching the stub to success before Retry makes the retry the paid attempt.
            game.Server.MakePurchasesSucceed();
            game.Do($"click {Alert}acceptButton");
            game.WaitFor(Alert + "descriptionText: \"Your deposit is complete!\"");
            // The deposit lands as 20 cash, with bonus cash at 4 after it.
            Assert.Equal(20m, user.Balance(CurrencyType.Cash));
            Assert.Equal(4m, user.Balance(CurrencyType.BonusCash));
            // The package is recorded once under its product id, deposit-20.
            Assert.Equal(1, user.Purchases["deposit-20"]);
        }

        [Fact]
        public void UnpaidErrorClosedEndsTheDepositWithoutPayment()
        {
            using var game = TapStorePackage(SavedCard);
            User user = game.User;
            game.WaitFor("DepositInfoCardPopupController/view/completePaymentButton");
            game.Do("click DepositInfoCardPopupController/view/completePaymentButton");
            game.WaitFor(Alert + "descriptionText: \"The payment was not completed.\"");
            // Close, rather than Retry, must end the deposit with no second attempt.
            game.Do($"click {Alert}closeButton");
            game.Do("wait 2");
            // Only the alert's popup path is checked, so other popups may still be on screen.
            Assert.DoesNotContain("PopupNavManager/AlertPopupController", game.Screen());
            Assert.False(Checkout(game).Finished);
            // No product is recorded, since nothing was paid.
            Assert.Empty(user.Purchases);
        }

        /// <summary>The saved-card deposit of the $20 package, paid (the test's own call), up to the wallet's currency animation.</summary>
        private static TestGame PaidStoreDeposit()
        {
            // Purchases are made to succeed before the tap, so the first attempt pays; the caller
            // owns the returned game and must dispose it.
            TestGame game = TapStorePackage(SavedCard);
            game.Server.MakePurchasesSucceed();
            game.WaitFor("DepositInfoCardPopupController/view/completePaymentButton");
            game.Do("click DepositInfoCardPopupController/view/completePaymentButton");
            game.WaitFor(Alert + "descriptionText: \"Your deposit is complete!\"");
            // Accepting the success alert starts the wallet's currency animation, which is where
            // the tests that use this helper begin.
            game.Do($"click {Alert}acceptButton");
            return game;
        }

        [Fact]
        public void PaidDepositAnimatesTheWalletAndSkipEndsTheAnimation()
        {
            using var game = PaidStoreDeposit();
            string screen = game.WaitFor("CurrencyAnimationController/view/skipAnimationButton: [button]");
            // The animation lists its amounts; only the first one's leading $ is checked.
            Assert.Contains("CurrencyAnimationController/view/animationData 0: \"$", screen);
            game.Do("click CurrencyAnimationController/view/skipAnimationButton");
            // Skipping must remove the whole animation controller, not only its button.
            Assert.True(game.Player.WaitUntil(() => !game.Screen().Contains("CurrencyAnimationController"), 10));
            // The top bar then shows the balance after the deposit.
            game.WaitFor("topBarController/view/cashBalance: \"$24\"");
        }

        [Fact]
        public void EndlessFloatingIconsFreeItemIsTakenWithoutPaymentThenThePaidOneReachesTheDeposit()
        {
            using var game = PaidStoreDeposit();
            User user = game.User;
            // Clears the deposit's animation and stamp popup first, since either would cover the
            // home tab.
            TakeStamp(game);
            game.Do("click homeButton");
            game.WaitFor("endlessDepositFloatingPrefab(Clone)/rootButton");
            game.Do("click endlessDepositFloatingPrefab(Clone)/rootButton");
            string screen = game.WaitFor("EndlessDepositPopupController/view/package1/buyButton");
            Assert.Contains("EndlessDepositPopupController/view/package1/buttonText: \"Free\"", screen);
            Assert.Contains("EndlessDepositPopupController/view/package2/buttonText: \"Only $5\"", screen);
            // Called with false before the free item, so the free item's claim goes ahead here
            // with no payment switched on.
            game.Server.MakePurchasesSucceed(false);
            game.Do("click EndlessDepositPopupController/view/package1/buyButton");
            // The claim is polled on the server's purchases, since no payment popup appears for
            // it.
            Assert.True(game.Player.WaitUntil(() => user.Purchases.ContainsKey("endless-free-1"), 10));
            // Bonus cash stood at 4 after the $20 deposit, so the free item added 0.5 to reach
            // 4.5.
            Assert.Equal(4.5m, user.Balance(CurrencyType.BonusCash));
            Assert.Equal(150m, user.Balance(CurrencyType.VirtualCurrency));
            // A free item must not open the deposit information popup.
            Assert.DoesNotContain(Info, game.Screen());
            TakeStamp(game);
            // The free package's counter reads 1/1 once it has been taken.
            game.WaitFor("EndlessDepositPopupController/view/package1/countText: \"1/1\"");
            game.Do("wait 2");
            // The paid package goes to the saved card's confirmation at its own price.
            game.Do("click EndlessDepositPopupController/view/package2/buyButton");
            Assert.Contains("DepositInfoCardPopupController/view/depositAmountText: \"$5\"", game.WaitFor("DepositInfoCardPopupController/view/completePaymentButton"));
        }
    
        /// <summary>A returning user (today's daily reward taken) closes the launch sequence's popups until <paramref name="text"/> shows.</summary>
        private static TestGame LaunchUntil(string text, Action<User> onServer = null)
        {
            TestGame game = TestGame.Returning(u =>
            {
                // Today's date as the last daily reward keeps the daily reward popup out of the
                // launch sequence.
                u.DailyRewardLastDay = DateTime.UtcNow.Date;
                onServer?.Invoke(u);
            });
            // Closes popups one by one until the wanted text shows; CloseUntil fails the test if
            // it never does.
            CloseUntil(game, text);
            return game;
        }

        /// <summary>The button that closes what shows on top: a follow-up's own way out first, then the last popup's close or collect button.</summary>
        private static string TopClose(string screen)
        {
            // Keeps only popup and animation lines and cuts each at its first colon, leaving the
            // element's path.
            string[] buttons = screen.Split('\n').Where(l => l.StartsWith("PopupNavManager/") || l.StartsWith("CurrencyAnimationNavManager/"))
                .Select(l => l.Split(':')[0]).ToArray();
            // Order of choice: the first follow-up way out (skip, give up, starsCloe), then the
            // last close or collect button, then the last activate button; null when none is
            // present, and the caller then just waits.
            return buttons.FirstOrDefault(l => Regex.IsMatch(l, "/view/(skipAnimationButton|giveUpButton|starsCloeButton)$"))
                ?? buttons.LastOrDefault(l => Regex.IsMatch(l, "/view/(closeButton|collectButton)$"))
                ?? buttons.LastOrDefault(l => l.EndsWith("/view/activateButton"));
        }

        /// <summary>Closes the popups on top until <paramref name="text"/> shows (or the condition holds).</summary>
        private static void CloseUntil(TestGame game, string text, Func<bool> until = null)
        {
            string screen = game.Screen();
            // Up to 60 rounds; the until condition, when given, replaces the text check, and the
            // screen is read again after each round.
            for (int i = 0; i < 60 && !(until?.Invoke() ?? screen.Contains(text)); i++, screen = game.Screen())
            {
                string close = TopClose(screen);
                // Each round taps the top way out, or waits when there is none, then waits again
                // so the next popup can appear.
                game.Do(close == null ? "wait 1" : "click " + close);
                game.Do("wait 1");
            }
            // The screen is the assertion's message, so a failure shows what was left on top.
            Assert.True(until?.Invoke() ?? screen.Contains(text), screen);
        }

        /// <summary>Every launch offer closed (the deposit wheel is the sequence's last).</summary>
        private static TestGame LaunchedHome(Action<User> onServer = null)
        {
            // The deposit wheel is awaited as the last offer, so the launch is over once it is
            // closed.
            TestGame game = LaunchUntil("DepositWheelOfferPopupController/view/closeButton", onServer);
            game.Do("click DepositWheelOfferPopupController/view/closeButton");
            // The wait lets the wheel's close finish before the caller looks at the home tab.
            game.Do("wait 2");
            return game;
        }

        [Fact]
        public void LaunchSequenceCustomAndDynamicPacksOpenTheDeposit()
        {
            using var game = LaunchUntil("DepositCustomPackPopupController/view/purchaseButton");
            Assert.Contains("DepositCustomPackPopupController/view/purchaseButtonText: \"Only $15\"", game.Screen());
            game.Do("click DepositCustomPackPopupController/view/purchaseButton");
            // The custom pack's $15 opens the information popup with a $5 bonus.
            Assert.Contains(Info + "bonusAmountText: \"$5\"", game.WaitFor(Info + "depositAmountText: \"$15\""));
            game.Do($"click {Info}closeButton");
            game.Do("wait 2");
            // Closing the custom pack moves the sequence on to the dynamic pack.
            game.Do("click DepositCustomPackPopupController/view/closeButton");
            // The dynamic pack shows how many are left, here 2 of 2.
            Assert.Contains("DynamicDepositPackPopupController/view/availableAmountsText: \"2/2 Available\"", game.WaitFor("DynamicDepositPackPopupController/view/purchaseButton"));
            game.Do("click DynamicDepositPackPopupController/view/purchaseButton");
            game.WaitFor(Info + "depositAmountText: \"$10\"");
            // Showing information popups alone opens no checkout on the server.
            Assert.Empty(game.Server.State.Checkouts);
        }

        [Fact]
        public void PickOneFloatingIconOpensItsThreePacksAndThePickedOneReachesTheDeposit()
        {
            using var game = LaunchedHome();
            game.Do("click pickOneOfferFloatingPrefab(Clone)/rootButton");
            // The views are numbered, with a space between the name and the number.
            const string PickOne = "PickOneOfferPopupController/view/pickOneOfferViews ";
            Assert.Contains(PickOne + "3/costAmountText: \"Only $25\"", game.WaitFor(PickOne + "2/buyButton"));
            game.Do($"click {PickOne}2/buyButton");
            // The second pack is the $10 deposit with a $5 bonus.
            Assert.Contains(Info + "bonusAmountText: \"$5\"", game.WaitFor(Info + "depositAmountText: \"$10\""));
        }

        /// <summary>The saved card's confirmation paid (the test made purchases succeed), then the wallet's animation skipped and the deposit's stamp taken.</summary>
        private static void PaySavedCard(TestGame game)
        {
            // The caller must already have made purchases succeed, or the success alert never
            // shows and this wait fails.
            game.WaitFor("DepositInfoCardPopupController/view/completePaymentButton");
            game.Do("click DepositInfoCardPopupController/view/completePaymentButton");
            game.WaitFor(Alert + "descriptionText: \"Your deposit is complete!\"");
            game.Do($"click {Alert}acceptButton");
            TakeStamp(game);
        }

        /// <summary>After a deposit: the wallet's animation skipped, then the stamp card's popup (a stamp for the deposit, where the server gives one) closed.</summary>
        private static void TakeStamp(TestGame game)
        {
            const string Stamp = "StampsPopupController/view/actionButton";
            // Each poll taps Skip when the animation shows it and otherwise waits half a second;
            // polling stops once the stamp's button appears, or after 20.
            if (game.Player.WaitUntil(() =>
            {
                string screen = game.Screen();
                game.Do(screen.Contains("skipAnimationButton: [button]") ? "click skipAnimationButton" : "wait 0.5");
                return screen.Contains(Stamp + ": [button]");
            }, 20))
            {
                game.Do("click " + Stamp);
            }
            game.Do("wait 1");
        }

        [Fact]
        public void BuyToUnlockPaidThenFreeThenLastItemClosesTheOffer()
        {
            using var game = LaunchedHome(SavedCard);
            User user = game.User;
            game.Server.MakePurchasesSucceed();
            game.Do("click buyToUnlockFloatingPrefab(Clone)/rootButton");
            const string Unlock = "BuyToUnlockOfferPopupController/view/package";
            // Item 2 is free and item 3 costs $10; the wait is on item 3 so the whole offer has
            // loaded.
            Assert.Contains(Unlock + "2/mockButtonText: \"Free\"", game.WaitFor(Unlock + "3/mockButtonText: \"Only $10\""));
            // Item 2 is tapped first while item 1 is still unbought, and no checkout follows.
            game.Do($"click {Unlock}2/itemButton");
            game.Do("wait 1");
            Assert.Empty(game.Server.State.Checkouts);
            game.Do($"click {Unlock}1/itemButton");
            PaySavedCard(game);
            game.Do("wait 3");
            // With item 1 paid, item 2 is tapped again.
            game.Do($"click {Unlock}2/itemButton");
            // Item 2's claim is polled on the server's purchases.
            Assert.True(game.Player.WaitUntil(() => user.Purchases.ContainsKey("unlock-free-1"), 10));
            // The free item still goes through a checkout, of the Free type.
            Assert.Equal(DepositPaymentSystemType.Free, game.Server.State.Checkouts.Values.Single(c => c.ProductId == "unlock-free-1").PaymentSystemType);
            TakeStamp(game);
            game.Do("wait 3");
            game.Do($"click {Unlock}3/itemButton");
            PaySavedCard(game);
            // Buying the last item ends the offer and its popup closes.
            Assert.True(game.Player.WaitUntil(() => !game.Screen().Contains("BuyToUnlockOfferPopupController"), 15));
            // Each of the three products is recorded exactly once.
            Assert.Equal(new[] { 1, 1, 1 }, new[] { "unlock-paid-1", "unlock-free-1", "unlock-paid-2" }.Select(id => user.Purchases[id]));
            Assert.Equal(15m, user.Balance(CurrencyType.Cash));
        }

        [Fact]
        public void DepositWheelPaidSpinsThenAnUnclaimedWheelResumesAtStartAndCollectPaysThePrize()
        {
            using var game = LaunchUntil("DepositWheelOfferPopupController/view/mainButton", SavedCard);
            User user = game.User;
            game.Server.MakePurchasesSucceed();
            game.Do("click DepositWheelOfferPopupController/view/mainButton");
            // Paying the wheel's deposit lets it spin.
            PaySavedCard(game);
            // Collect shows once the wheel has stopped.
            game.WaitFor("DepositWheelOfferPopupController/view/mainButtonText: \"Collect\"");
            // Bonus cash shows "?" until the prize is revealed.
            Assert.True(game.Player.WaitUntil(() => !game.Screen().Contains("bonusCashText: \"?\""), 20));
            // The spin's prize is kept on the server as an unclaimed deposit until Collect.
            UnclaimedDeposit wheel = user.UnclaimedDeposits.Single();
            // The expected prize is taken from the unclaimed deposit's second reward.
            decimal prize = wheel.Rewards[1].Amount;
            Assert.Contains($"DepositWheelOfferPopupController/view/bonusCashText: \"${prize}\"", game.Screen());
            Assert.Equal(10m, user.Balance(CurrencyType.Cash));
            // Bonus cash is noted before the restart so the prize can be checked as an increase.
            decimal bonus = user.Balance(CurrencyType.BonusCash);
            game.Restart();
            // After the restart the launch reaches the same wheel still at Collect, since the
            // server kept the unclaimed deposit.
            CloseUntil(game, "DepositWheelOfferPopupController/view/mainButtonText: \"Collect\"");
            game.Do("click DepositWheelOfferPopupController/view/mainButton");
            // Collect clears the unclaimed deposit on the server and adds the prize to bonus cash.
            Assert.True(game.Player.WaitUntil(() => user.UnclaimedDeposits.Count == 0, 10));
            Assert.Equal(bonus + prize, user.Balance(CurrencyType.BonusCash));
            Assert.True(game.Player.WaitUntil(() => !game.Screen().Contains("DepositWheelOfferPopupController"), 10));
            // a second paid spin whose prize the server does not answer: the wheel closes instead of spinning on
            JObject offer = (JObject)game.Server.State.Seed.Raw["depositProducts"]["Wheel"][0];
            // A count of 2 lets the wheel be offered and bought again after the first spin.
            offer["availableAmountForUser"] = 2;
            game.Restart();
            CloseUntil(game, "DepositWheelOfferPopupController/view/mainButton");
            // The items are emptied only after the wheel has opened, so the game shows the wheel
            // but the server has no prize to answer with.
            offer["wheelInfo"]["items"] = new JArray();
            game.Do("click DepositWheelOfferPopupController/view/mainButton");
            PaySavedCard(game);
            Assert.True(game.Player.WaitUntil(() => !game.Screen().Contains("DepositWheelOfferPopupController"), 20));
        }

        [Fact]
        public void OutOfCashSequenceShowsTheOffersThenKeepPlayingReachesTheDeposit()
        {
            using var game = LaunchedHome(u =>
            {
                // No bonus cash plus a past deposit of 10 make this user a low-balance depositor.
                u.Wallet[CurrencyType.BonusCash] = 0;
                u.TotalDeposit = 10;
            });
            // Waits for the top bar to show $0 before the cash tournament is tried.
            game.WaitFor("topBarController/view/cashBalance: \"$0\"");
            // Playing the cash tournament with no money starts the out-of-cash sequence instead of
            // a game.
            game.Do("click TournamentItemController(Clone)#2/playButton");
            // The dynamic pack comes first; the longer wait covers the tournament tap.
            game.WaitFor("DynamicDepositPackPopupController/view/closeButton", 60);
            const string KeepPlaying = "KeepPlayingOfferPopupController/view/keepPlayingOfferViews ";
            // Closes the sequence's offers until the keep-playing offer shows its third view.
            CloseUntil(game, KeepPlaying + "3/costAmountText: \"Only $20\"");
            game.Do($"click {KeepPlaying}2/buyButton");
            // The second keep-playing view is the $10 deposit with a $3 bonus.
            Assert.Contains(Info + "bonusAmountText: \"$3\"", game.WaitFor(Info + "depositAmountText: \"$10\""));
            // No tournament was joined along the way.
            Assert.Empty(game.User.Tournaments);
        }

        /// <summary>Back from the store without a deposit: the starter pack, or for a depositor the missing-something pack; then the home tab reloads the offers.</summary>
        [Theory]
        [InlineData(0, "$5", "$5")]
        [InlineData(20, "$10", "$3")]
        public void StoreThenHomeOffersAPackThenTheHomeTabReloadsTheOffers(int totalDeposit, string price, string bonus)
        {
            // A total deposit of 0 gives the starter pack ($5, bonus $5); 20 gives the other pack
            // ($10, bonus $3).
            using var game = LaunchedHome(u => u.TotalDeposit = totalDeposit);
            Assert.Contains("pickOneOfferFloatingPrefab(Clone)/rootButton", game.Screen());
            // The pick-one pack is marked as bought directly on the server, so reloading the
            // offers should drop its icon.
            game.User.Purchases["pick-one-5"] = 1;
            // Leaving the store without a deposit is what brings up the pack on return home.
            game.Do("click storeButton");
            game.Do("wait 1");
            game.Do("click homeButton");
            const string Pack = "DepositCustomPackPopupController/view/";
            Assert.Contains(Pack + $"purchaseButtonText: \"Only {price}\"", game.WaitFor(Pack + "purchaseButton"));
            game.Do($"click {Pack}purchaseButton");
            Assert.Contains(Info + $"bonusAmountText: \"{bonus}\"", game.WaitFor(Info + $"depositAmountText: \"{price}\""));
            game.Do($"click {Info}closeButton");
            game.Do("wait 1");
            game.Do($"click {Pack}closeButton");
            // Returning to the home tab reloads the offers, and the pick-one icon goes away.
            Assert.True(game.Player.WaitUntil(() => !game.Screen().Contains("pickOneOfferFloatingPrefab(Clone)/rootButton"), 10));
        }

        /// <summary>Plays the lobby's N-th tournament, submits at once with every opponent ahead and closes the leaderboard.</summary>
        private static void PlayAndLose(TestGame game, int item)
        {
            // Item is the lobby's 1-based position in the tournament list.
            game.Do($"click TournamentItemController(Clone)#{item}/playButton");
            game.WaitFor("SolitaireGameplayScreenController/view/submitButton", 60);
            // The run just joined is the last one; opponents at 5000 make sure the user loses.
            game.User.Tournaments.Last().Opponents.ForEach(o => o.Score = 5000);
            game.Do("click SolitaireGameplayScreenController/view/submitButton");
            game.Do("wait 1");
            // Confirms the early submit in its popup.
            game.Do("click GameplaySubmitPopupController/view/submitButton");
            game.WaitFor("GameplayFinalScorePopupController/view/continueButton");
            game.Do("wait 2");
            game.Do("click GameplayFinalScorePopupController/view/continueButton");
            string board = game.WaitFor("SolitaireLeaderboardPopupController/view/eventTitle", 60);
            game.Do("wait 3");
            // A leaderboard with a prize offers Collect, and one without offers Close.
            game.Do("click SolitaireLeaderboardPopupController/view/" + (board.Contains("SolitaireLeaderboardPopupController/view/collectButton: [button]") ? "collectButton" : "closeButton"));
        }

        [Fact]
        public void AfterALostCashGameTheScreenTakeoverThenTheRunningLowPackReachTheDeposit()
        {
            using var game = LaunchedHome(u =>
            {
                // 3.5 cash and no bonus leave only enough for a few entries; Xp is raised as well.
                u.Wallet[CurrencyType.Cash] = 3.5m;
                u.Wallet[CurrencyType.BonusCash] = 0;
                u.Xp = 60;
            });
            PlayAndLose(game, 2);
            const string Takeover = "ScreenTakeoverOfferPopupController/view/";
            // A lost cash game leads, through the follow-up popups, to the screen takeover offer.
            CloseUntil(game, Takeover + "purchaseButton");
            // The first takeover in the chain offers $10 bonus cash.
            Assert.Contains(Takeover + "bonusCashAmount: \"$10\"", game.Screen());
            game.Do($"click {Takeover}purchaseButton");
            Assert.Contains(Info + "bonusAmountText: \"$10\"", game.WaitFor(Info + "depositAmountText: \"$10\""));
            game.Do($"click {Info}closeButton");
            game.Do("wait 1");
            game.Do($"click {Takeover}closeButton");
            const string Pack = "DepositCustomPackPopupController/view/";
            // Closing the takeover brings up the running-low pack at $5.
            Assert.Contains(Pack + "purchaseButtonText: \"Only $5\"", game.WaitFor(Pack + "purchaseButton"));
            game.Do($"click {Pack}purchaseButton");
            game.WaitFor(Info + "depositAmountText: \"$5\"");
            // Item 2's $1 entry fee took cash from 3.5 to 2.5.
            Assert.Equal(2.5m, game.User.Balance(CurrencyType.Cash));
            // a takeover comes every second game, each the chain's next offer: beginner, champions, winnin' for real, welcome
            game.User.Wallet[CurrencyType.Cash] = 10;
            foreach (string cash in new[] { "$5", "$25", "$20", "$15" })
            {
                for (int i = 0; i < 2; i++)
                {
                    // With the until condition given, the text is null and is not checked; popups
                    // are closed until the game is out of the tournament.
                    CloseUntil(game, null, () => !TestGame.InsideTournament);
                    PlayAndLose(game, 2);
                }
                // After two lost games the next takeover must show up.
                CloseUntil(game, Takeover + "purchaseButton");
                // Each round's takeover shows the next cash amount in the list.
                Assert.Contains(Takeover + $"cashAmount: \"{cash}\"", game.Screen());
            }
        }

        [Fact]
        public void ADepositorLowOnCashGetsAWinnerTipEverySecondGameAndItsDepositOpensTheStore()
        {
            using var game = LaunchedHome(u =>
            {
                u.TotalDeposit = 20;
                u.Wallet[CurrencyType.BonusCash] = 0;
            });
            PlayAndLose(game, 1);
            // the first game after a low balance only arms the tip
            CloseUntil(game, null, () => IxbeLor.Core.Data.Preferences.Instance.WinnerTipsAvailable);
            Assert.DoesNotContain("WinnerTipsPopupController", game.Screen());
            PlayAndLose(game, 1);
            // The second lost game shows the tip itself.
            CloseUntil(game, "WinnerTipsPopupController/view/depositButton");
            // The store must not be open before the tip's deposit button is tapped.
            Assert.DoesNotContain("Content/StoreController/view/", game.Screen());
            game.Do("click WinnerTipsPopupController/view/depositButton");
            // The tip's deposit opens the store on its deposit packages.
            game.WaitFor("Content/StoreController/view/depositPackage2/depositAmountText: \"$20\"");
        }
    }
}
