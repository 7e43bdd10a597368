/*
 * Drives the profile tab. On load it resets the view for the user's current registration state,
 * then runs three loads at once: the avatar, the wallet transaction list and the withdrawal button
 * state. When all three finish it returns an empty intent. For guests, the transaction and
 * withdrawal loads stop early, after the guest panel is shown. Each view button event is handled
 * by logging an analytics event and then opening a popup or the store tab; the sign-in and
 * registration popups call back into PostUserSignedIn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxbeLor.Auth.Controllers;
using IxbeLor.Content;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.DailyBonus.Managers;
using IxbeLor.HomeScreen.Controllers;
using IxbeLor.HomeScreen.Home.Controllers;
using IxbeLor.HomeScreen.Naviagtion;
using IxbeLor.HomeScreen.Profile.Views;
using IxbeLor.Managers;
using IxbeLor.Payment.Communication;
using IxbeLor.Payment.Data;
using IxbeLor.Payment.Managers;
using IxbeLor.Payment.Withdraw;
using IxbeLor.Progression.Managers;
using IxbeLor.TrophyRoyale.Managers;
using IxbeLor.User.Managers;
using IxbeLor.UserWallet.Communication;
using IxbeLor.UserWallet.Data;
using IxbeLor.UserWallet.Managers;
using UnityEngine;

namespace IxbeLor.HomeScreen.Profile.Controllers
{
    public class ProfileController : HomeScreenTabViewController<ProfileView, EmptyTabIntent>
    {
        /// <summary>
        /// Passed as-is to GetUserTransactionsAsync; every entry here has a matching raw string in
        /// Transaction.Type.
        /// </summary>
        protected readonly List<TransactionType> TypesToRequest = new List<TransactionType>
        {
            TransactionType.TournamentEntryFee,
            TransactionType.TournamentWinner,
            TransactionType.Deposit,
            TransactionType.Withdrawal,
            TransactionType.EntryFeeRefund,
            TransactionType.AddAsset,
            TransactionType.SubtractAsset,
            TransactionType.DailyReward,
            TransactionType.TrophyRoyale,
            TransactionType.ReferralReward,
            TransactionType.DeepLinkReward,
            TransactionType.ActivationVipBattlePass,
            TransactionType.BattlePassReward,
        };

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            
            View.DepositClicked += OnDepositClicked;
            View.SignInClicked += OnSignInClicked;
            View.RegisterClicked += OnRegisterClicked;
            View.EditProfileClicked += OnEditProfileClicked;
            View.WithdrawClicked += OnWithdrawClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            
            View.DepositClicked -= OnDepositClicked;
            View.SignInClicked -= OnSignInClicked;
            View.RegisterClicked -= OnRegisterClicked;
            View.EditProfileClicked -= OnEditProfileClicked;
            View.WithdrawClicked -= OnWithdrawClicked;
        }

        /// <summary>
        /// isStartupFlow is not read here. Registration is read once, so the reset and all three
        /// loads act on the same state.
        /// </summary>
        protected override async Task<EmptyTabIntent> LoadTabContent(bool isStartupFlow)
        {
            var isRegistered = LazySingleton<UserManager>.Instance.UserData.IsRegistered;
            // Runs before any load starts, so a registered user's old rows are destroyed before
            // new ones are added.
            View.ResetState(isRegistered);
            
            // The loads run concurrently; a LoadTabException from either wallet call surfaces from
            // this await, and no intent is returned.
            await Task.WhenAll(
                GetAvatarTextureAsync(),
                InitializeCorrectState(isRegistered),
                CheckWithdrawalButtonState(isRegistered)
            );
            
            return new EmptyTabIntent();
        }

        /// <summary>
        /// Cancellation is swallowed so that closing the app does not fail the tab load; any other
        /// exception propagates into the WhenAll.
        /// </summary>
        private async Task GetAvatarTextureAsync()
        {
            try
            {
                var avatarSprite = await LazySingleton<AvatarAssetsProvider>.Instance.GetUserAvatarAsync(
                    LazySingleton<UserManager>.Instance.UserData.Avatar,
                    LazySingleton<UserManager>.Instance.UserData.AvatarId,
                    GameServiceManager.Instance.AppCloseCT);
                
                // Name, avatar and VIP badges are set together and only when a sprite came back;
                // otherwise they keep the values ResetState left.
                if (avatarSprite != null)
                {
                    UpdateProfileDataUi(avatarSprite);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Also handed to the edit-profile popup as its UpdateProfileData callback; it re-reads
        /// name and VIP state from UserManager on each call.
        /// </summary>
        private void UpdateProfileDataUi(Sprite avatarSprite)
        {
            View.SetUserName(LazySingleton<UserManager>.Instance.UserData.UserName);
            View.SetUserAvatar(avatarSprite);
            View.SetVipState(LazySingleton<UserManager>.Instance.UserData.IsVip);
        }
        
        /// <summary>
        /// Shows the guest or registered panel, then, for registered users only, adds one row per
        /// Cash or BonusCash item, newest first.
        /// </summary>
        private async Task InitializeCorrectState(bool isRegistered)
        {
            View.EnableCorrectUi(isRegistered);

            if (!isRegistered)
            {
                return;
            }
            
            var transactionsResponse = await LazySingleton<UserWalletManager>.Instance.GetUserTransactionsAsync(TypesToRequest);
            
            // A wallet error fails the whole tab load through the WhenAll above.
            if (transactionsResponse.InternalError.HasValue)
            {
                throw new LoadTabException(transactionsResponse.InternalError.Value, "profile");
            }
            
            // A missing response, data or item list counts as an empty history and raises no
            // error.
            if (transactionsResponse.Response?.Data?.Items == null)
            {
                return;
            }
            
            // Newest first, so items created within a second of each other sit next to each other
            // for the merge below.
            var transactionItems = transactionsResponse.Response.Data.Items
                .Where(i => i.EntryType == CurrencyType.Cash || i.EntryType == CurrencyType.BonusCash)
                .OrderByDescending(i => i.CreatedAt).ToList();
            
            // An index loop is used because a merge consumes the next item by advancing i.
            for (int i = 0; i < transactionItems.Count; i++)
            {
                var transaction = transactionItems[i];
                // Reading Type throws for a raw type outside its mapping, which fails the load.
                switch (transaction.Type)
                {
                    case TransactionType.TournamentWinner:
                    case TransactionType.TournamentEntryFee:
                    case TransactionType.EntryFeeRefund:
                    case TransactionType.ActivationVipBattlePass:
                    {
                        // For these four types, if the next item has the same type and was created
                        // less than a second apart, the two become one row. Example: entry fees of
                        // 3 and 2 created 0.4 s apart become one row of 5, dated at the later
                        // time. Only pairs merge; a third matching item becomes its own row or
                        // pairs with the one after it.
                        if (i + 1 < transactionItems.Count)
                        {
                            if (transactionItems[i + 1].Type == transaction.Type)
                            {
                                var secondsDiff = Math.Abs((transactionItems[i + 1].CreatedAt - transaction.CreatedAt).TotalSeconds);
                                if (secondsDiff < 1)
                                {
                                    transaction = transaction.SumSameTypeTransactions(transactionItems[i + 1]);
                                    i++;
                                }
                            }
                        }

                        break;
                    }
                }
                
                // Every item, merged or not, gets exactly one row.
                View.AddTransactionElement(transaction);
            }
        }
        
        /// <summary>
        /// Guests skip this check entirely.
        /// </summary>
        private async Task CheckWithdrawalButtonState(bool isRegistered)
        {
            if (!isRegistered)
            {
                return;
            }
            
            var paymentHistoryResponse = await LazySingleton<PaymentManager>.Instance.GetPaymentHistory();
            
            if (paymentHistoryResponse.InternalError.HasValue)
            {
                throw new LoadTabException(paymentHistoryResponse.InternalError.Value, "profile");
            }
            
            // An empty order history enables withdrawal.
            if (paymentHistoryResponse.Response?.Data == null || paymentHistoryResponse.Response.Data.Orders.IsNullOrEmpty())
            {
                View.SetWithdrawalButtonInteractable(true);
                return;
            }
        
            // Only the most recent order by CreatedAt decides the state.
            var order = paymentHistoryResponse.Response.Data.Orders.OrderBy(o => o.CreatedAt).Last();

            // Withdrawal is allowed when the latest order is Succeeded, Flagged, Failed or
            // Refunded. Any other status keeps the button disabled, which also shows the info
            // button.
            var canWithdraw = 
                order.TransactionStatus is PaymentTransactionStatus.Succeeded or PaymentTransactionStatus.Flagged or PaymentTransactionStatus.Failed
                    or PaymentTransactionStatus.Refunded;

            View.SetWithdrawalButtonInteractable(canWithdraw);
        }

        private void OnEditProfileClicked()
        {
            Analytics.Instance.LogEvent("clicked", @object: "edit", screen: "profile");
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            
            // The sprite comes from the view, so it is whatever the avatar load has set so far, or
            // null.
            PopupNavManager.Instance.ShowPopup<EditProfilePopupController>(new EditProfilePopupControllerIntent
            {
                UpdateProfileData = UpdateProfileDataUi,
                UserName = LazySingleton<UserManager>.Instance.UserData.UserName,
                AvatarSprite = View.CurrentAvatarSprite
            });
        }
        
        private void OnDepositClicked()
        {
            Analytics.Instance.IdentifyUserInsideApp();
            
            Analytics.Instance.LogEvent("clicked", @object: "deposit", screen: "profile");
            
            // Deposit switches to the store tab instead of opening a popup.
            HomeTabEvents.OpenTabRequested(HomeScreenTab.Store);
        }
        
        private void OnSignInClicked()
        {
            Analytics.Instance.LogEvent("clicked", @object: "sign_in", screen: "profile");
            
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            
            PopupNavManager.Instance.ShowPopup<SignInPopupController>(new SignInPopupControllerIntent
            {
                SourceScreenForEvents = "profile",
                OnLogin = PostUserSignedIn
            });
        }
        
        private void OnRegisterClicked()
        {
            Analytics.Instance.LogEvent("clicked", @object: "register", screen: "profile");
            
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();

            PopupNavManager.Instance.ShowPopup<RegistrationPopupController>(new RegistrationPopupControllerIntent
            {
                ShowCloseButton = true,
                SourceForEvents = "profile",
                OnCloseTouched = () => PopupNavManager.Instance.ClosePopup<RegistrationPopupController>(),
                OnUserSignedIn = PostUserSignedIn,
                OnUserRegistered = PostUserSignedIn
            });
        }
        
        /// <summary>
        /// Shared by the sign-in and registration popups. Clear(false) runs first. The manager
        /// refreshes are started without awaiting them, so the home tab update requested last does
        /// not wait for them to finish.
        /// </summary>
        private void PostUserSignedIn()
        {
            GameServiceManager.Instance.Clear(false);
            
            LazySingleton<UserOnboardingManager>.Instance.UpdateOnboardingStates().FireAndForget();
            LazySingleton<UserWalletManager>.Instance.UpdateUserWallet(false, "profile").FireAndForget();
            LazySingleton<ProgressionManager>.Instance.UpdateUserProgression(false, "profile").FireAndForget();
            LazySingleton<DailyBonusManager>.Instance.UpdateDailyBonusStatus().FireAndForget();
            LazySingleton<TrophyRoyaleManager>.Instance.UpdateTrophyRoyaleStatus(true).FireAndForget();
            
            HomeTabController.UpdateHomeTabRequestedExternally.Invoke();
        }
        
        private void OnWithdrawClicked()
        {
            Analytics.Instance.LogEvent("clicked", @object: "withdraw", screen: "profile");
            
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            
            PopupNavManager.Instance.ShowPopup<WithdrawalPopupController>(new WithdrawalPopupControllerIntent
            {
                OnRequestSucceeded = () =>
                {
                    // Disabled at once; the unawaited tab reload then re-checks payment history
                    // and sets the button again.
                    View.SetWithdrawalButtonInteractable(false);
                    UpdateTabContent().FireAndForget();
                    LazySingleton<UserWalletManager>.Instance.UpdateUserWallet(false, "profile").FireAndForget();
                }
            });
        }
    }
}
