using System;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using GameServerStub;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Communication;
using IxbeLor.UserWallet.Data;
using Xunit;

namespace Solitaire.Tests
{
    /// <summary>The deposit jobs (issue 16): deposits, offers and the currency animation, with billing unpaid.</summary>
    [Collection("Player")]
    public class DepositJobsTests
    {
        private const string Info = "DepositInformationPopupController/view/";
        private const string Card = "CreditCardDetailsPopupController/view/";
        private const string Alert = "AlertPopupController/view/";

        /// <summary>A registered user past onboarding, back on the home screen after a restart.</summary>
        private static User ReturningUser(TestGame game)
        {
            game.WaitFor("SignUpPopupController/view/applyButton");
            game.Do("type SignUpPopupController/view/nameInputField Depositor");
            game.Do("click SignUpPopupController/view/applyButton");
            game.Player.WaitUntil(() => game.Server.State.Users.Count == 1, 15);
            User user = game.Server.State.Users.Values.Single();
            user.SolitaireOnboardingDone = true;
            user.IsRegistered = true;
            game.Restart();
            game.WaitFor("SolitaireHomeScreenController/view/bottomNavController/view/homeButton");
            return user;
        }

        /// <summary>The store tab's $20 package (bonus $2) tapped: the deposit information popup or, with a saved card, its confirmation.</summary>
        private static User TapStorePackage(TestGame game, Action<User> before = null)
        {
            User user = ReturningUser(game);
            before?.Invoke(user);
            game.Do("click storeButton");
            game.WaitFor("depositPackage2/depositAmountText: \"$20\"");
            game.Do("click depositPackage2/depositButton");
            return user;
        }

        private static CheckoutSession Checkout(TestGame game) => game.Server.State.Checkouts.Values.Single();

        [Fact]
        public void DepositInformationShowsTheServersMethodsBonusAndAgeCheck()
        {
            using var game = new TestGame();
            TapStorePackage(game);
            string screen = game.WaitFor(Info + "payPalButton: [button]");
            Assert.Contains(Info + "depositAmountText: \"$20\"", screen);
            Assert.Contains(Info + "bonusAmountText: \"$2\"", screen);
            Assert.Contains(Info + "newBalanceAmountText: \"$24\"", screen);
            Assert.Contains(Info + "creditCardButton: [button]", screen);
            Assert.DoesNotContain("applePayButton", screen);
            game.Do($"click {Info}bonusAmountInfoButton");
            game.WaitFor("DepositInnerInformationPopupController/view/continueButton");
            game.Do("click DepositInnerInformationPopupController/view/continueButton");
            game.Do($"click {Info}creditCardButton");
            Assert.Contains("You must be 18 years or\\nolder", game.WaitFor(Alert + "descriptionText"));
            Assert.Empty(game.Server.State.Checkouts);
        }

        [Fact]
        public void NewCardIsCheckedThenTheCardPluginMakesNoTokenAndCloseGoesBack()
        {
            using var game = new TestGame();
            TapStorePackage(game);
            game.WaitFor(Info + "creditCardButton");
            game.Do($"click {Info}termsAndConditionsToggle");
            game.Do($"click {Info}creditCardButton");
            game.WaitFor(Card + "completeButton");
            Assert.Equal(DepositPaymentSystemType.CreditCard, Checkout(game).PaymentSystemType);
            void Complete(string number, string expiry, string cvv, string error)
            {
                game.Do($"type {Card}cardNumberInputField {number}");
                game.Do($"type {Card}expirationInputField {expiry}");
                game.Do($"type {Card}cvvInputField {cvv}");
                game.Do($"click {Card}completeButton");
                Assert.Contains(error, game.WaitFor(Alert + "descriptionText"));
                game.Do($"click {Alert}acceptButton");
            }
            Complete("1234567812345678", "1230", "123", "Invalid credit card number.");
            Complete("378282246310005", "1230", "1234", "American Express is not\\naccepted.");
            Complete("4111111111111111", "1320", "123", "Invalid expiration date.");
            Complete("4111111111111111", "0120", "123", "Invalid expiration date.");
            Complete("4111111111111111", "1230", "12", "Invalid СVV.");
            game.Do($"type {Card}cvvInputField 123");
            game.Do($"click {Card}completeButton");
            game.Do("wait 2");
            string screen = game.Screen();
            Assert.Contains(Card + "cardNumberInputField: [input: 4111 1111 1111 1111]", screen);
            Assert.DoesNotContain(Alert, screen);
            Assert.False(Checkout(game).Started);
            game.Do($"click {Card}closeButton");
            game.WaitFor(Info + "creditCardButton");
        }

        [Fact]
        public void PayPalPageReturnsCancelByDeepLinkBackToTheMethods()
        {
            using var game = new TestGame();
            TapStorePackage(game);
            game.WaitFor(Info + "payPalButton");
            game.Do($"click {Info}termsAndConditionsToggle");
            game.Do($"click {Info}payPalButton");
            Assert.True(game.Player.WaitUntil(() => game.Server.State.Checkouts.Values.Any(c => c.Started), 10));
            Assert.DoesNotContain(Info, game.Screen());
            CheckoutSession session = Checkout(game);
            Assert.Equal(DepositPaymentSystemType.PayPal, session.PaymentSystemType);
            string page = new HttpClient().GetStringAsync($"{game.Server.Url.TrimEnd('/')}/paypal/checkout/{session.Id}").Result;
            game.Do("deeplink " + Regex.Match(page, "href=\"([^\"]+)\"").Groups[1].Value);
            game.WaitFor(Info + "payPalButton");
            Assert.False(session.Finished);
            Assert.Equal(0m, game.Server.State.Users.Values.Single().Balance(CurrencyType.Cash));
        }

        private static void SavedCard(User user) => user.PaymentInstruments.Add(new PaymentInstrumentsResponse.PaymentInstrument
        {
            OneTimePurchaseToken = "saved-token-4242", PaymentSystemType = DepositPaymentSystemType.CreditCard, LastUsedAt = DateTime.UtcNow,
            MaskedValue = "4242", CreditCardType = CreditCardType.Visa
        });

        [Fact]
        public void SavedCardCheckoutFinishesUnpaidThenRetryPaysTheWallet()
        {
            using var game = new TestGame();
            User user = TapStorePackage(game, SavedCard);
            Assert.Contains("DepositInfoCardPopupController/view/maskNumberText: \"xxxx xxxx xxxx 4242\"", game.WaitFor("DepositInfoCardPopupController/view/completePaymentButton"));
            game.Do("click DepositInfoCardPopupController/view/completePaymentButton");
            string screen = game.WaitFor(Alert + "descriptionText: \"The payment was not completed.\"");
            Assert.Contains(Alert + "acceptButtonText: \"Retry\"", screen);
            Assert.True(Checkout(game).Started);
            Assert.False(Checkout(game).Finished);
            game.Server.MakePurchasesSucceed();
            game.Do($"click {Alert}acceptButton");
            game.WaitFor(Alert + "descriptionText: \"Your deposit is complete!\"");
            Assert.Equal(20m, user.Balance(CurrencyType.Cash));
            Assert.Equal(4m, user.Balance(CurrencyType.BonusCash));
            Assert.Equal(1, user.Purchases["deposit-20"]);
        }

        [Fact]
        public void UnpaidErrorClosedEndsTheDepositWithoutPayment()
        {
            using var game = new TestGame();
            User user = TapStorePackage(game, SavedCard);
            game.WaitFor("DepositInfoCardPopupController/view/completePaymentButton");
            game.Do("click DepositInfoCardPopupController/view/completePaymentButton");
            game.WaitFor(Alert + "descriptionText: \"The payment was not completed.\"");
            game.Do($"click {Alert}closeButton");
            game.Do("wait 2");
            Assert.DoesNotContain("PopupNavManager/AlertPopupController", game.Screen());
            Assert.False(Checkout(game).Finished);
            Assert.Empty(user.Purchases);
        }

        /// <summary>The saved-card deposit of the $20 package, paid (the test's own call), up to the wallet's currency animation.</summary>
        private static User PaidStoreDeposit(TestGame game)
        {
            User user = TapStorePackage(game, SavedCard);
            game.Server.MakePurchasesSucceed();
            game.WaitFor("DepositInfoCardPopupController/view/completePaymentButton");
            game.Do("click DepositInfoCardPopupController/view/completePaymentButton");
            game.WaitFor(Alert + "descriptionText: \"Your deposit is complete!\"");
            game.Do($"click {Alert}acceptButton");
            return user;
        }

        [Fact]
        public void PaidDepositAnimatesTheWalletAndSkipEndsTheAnimation()
        {
            using var game = new TestGame();
            PaidStoreDeposit(game);
            string screen = game.WaitFor("CurrencyAnimationController/view/skipAnimationButton: [button]");
            Assert.Contains("CurrencyAnimationController/view/animationData 0: \"$", screen);
            game.Do("click CurrencyAnimationController/view/skipAnimationButton");
            Assert.True(game.Player.WaitUntil(() => !game.Screen().Contains("CurrencyAnimationController"), 10));
            game.WaitFor("topBarController/view/cashBalance: \"$24\"");
        }

        [Fact]
        public void HomeTabRefreshShowsTheEndlessOfferWhoseFreeItemIsTakenWithoutPaymentThenThePaidOneReachesTheDeposit()
        {
            using var game = new TestGame();
            User user = PaidStoreDeposit(game);
            game.WaitFor("skipAnimationButton");
            game.Do("click skipAnimationButton");
            game.Do("click homeButton");
            game.WaitFor("endlessDepositFloatingPrefab(Clone)/rootButton");
            game.Do("click endlessDepositFloatingPrefab(Clone)/rootButton");
            string screen = game.WaitFor("EndlessDepositPopupController/view/package1/buyButton");
            Assert.Contains("EndlessDepositPopupController/view/package1/buttonText: \"Free\"", screen);
            Assert.Contains("EndlessDepositPopupController/view/package2/buttonText: \"Only $5\"", screen);
            game.Server.MakePurchasesSucceed(false);
            game.Do("click EndlessDepositPopupController/view/package1/buyButton");
            Assert.True(game.Player.WaitUntil(() => user.Purchases.ContainsKey("endless-free-1"), 10));
            Assert.Equal(4.5m, user.Balance(CurrencyType.BonusCash));
            Assert.Equal(150m, user.Balance(CurrencyType.VirtualCurrency));
            Assert.DoesNotContain(Info, game.Screen());
            game.WaitFor("EndlessDepositPopupController/view/package1/countText: \"1/1\"");
            game.Do("wait 2");
            game.Do("click EndlessDepositPopupController/view/package2/buyButton");
            Assert.Contains("DepositInfoCardPopupController/view/depositAmountText: \"$5\"", game.WaitFor("DepositInfoCardPopupController/view/completePaymentButton"));
        }
    }
}
