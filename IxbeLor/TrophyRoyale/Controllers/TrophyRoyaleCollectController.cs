/*
 * Shows a trophy royale prize and claims it when the user presses collect. A server error or an
 * empty response opens the shared error dialog, whose retry runs the whole claim again. A
 * successful claim logs analytics, closes the view, refreshes the trophy royale status in the
 * background, reloads the wallet and completes with true. An exception completes with false. The
 * _canCollect flag stops repeated clicks from starting overlapping claims.
 */
using System.Linq;
using System.Threading.Tasks;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Utils;
using IxbeLor.Managers;
using IxbeLor.TrophyRoyale.Communication;
using IxbeLor.TrophyRoyale.Managers;
using IxbeLor.TrophyRoyale.Views;
using IxbeLor.Tournaments.Data;
using IxbeLor.User.Managers;
using IxbeLor.UserWallet.Managers;
using System.Text;
using TrophyRoyaleManager = IxbeLor.TrophyRoyale.Managers.TrophyRoyaleManager;

namespace IxbeLor.TrophyRoyale.Controllers
{
    public class TrophyRoyaleCollectControllerIntent
    {
        public Reward.InnerReward Reward;
        public int Rank;
        public bool IsConsolationPrize;
    }
    
    public class TrophyRoyaleCollectController : NavViewControllerWithResult<TrophyRoyaleCollectView, TrophyRoyaleCollectControllerIntent, TrophyRoyaleCollectViewIntent, bool>
    {
        /// <summary>
        /// Guards against double claims. It is false while a claim runs, and it is reset by Show,
        /// by the error paths before the dialog is answered, and after success or an exception.
        /// </summary>
        private bool _canCollect = true;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.CollectClicked += OnCollectClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.CollectClicked -= OnCollectClicked;
        }

        public override void Show(object intent)
        {
            // Reset on every show so a reused controller instance accepts clicks again.
            _canCollect = true;
            SetControllerIntent(intent);

            ShowView(new TrophyRoyaleCollectViewIntent()
            {
                Reward = Intent.Reward, 
                Rank = Intent.Rank, 
                IsConsolationPrize = Intent.IsConsolationPrize
            });
        }
  
        private async void OnCollectClicked()
        {
            if (!_canCollect)
            {
                return;
            }

            // Set before the first await, so a second click during the request returns early at
            // the check above.
            _canCollect = false;

            try
            {
                ServerResponseMessage<TrophyRoyaleClaimResponse> claimResponse = await TrophyRoyaleManager.Instance.ClaimTrophyRoyal();
                
                if (claimResponse.InternalError != null)
                {
                    // The dialog's retry and close callbacks resolve this source, which turns the
                    // dialog into an awaitable yes/no answer. TrySetResult ignores whichever
                    // callback fires second.
                    TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
                    ErrorHandler.HandleError(claimResponse.InternalError.Value,
                        retryAction: () => tcs.TrySetResult(true),
                        closeAction: () => tcs.TrySetResult(false),
                        sourceForEvents: "trophy_royale");
                    // Cleared before waiting on the dialog, so the user can press collect again
                    // instead of retrying. On retry the method calls itself, which starts a fresh
                    // claim that passes its own guard.
                    _canCollect = true;
                    if (await tcs.Task)
                    {
                        OnCollectClicked();
                    }
                    return;
                }
                
                if (claimResponse.Response?.Data == null)
                {
                    TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
                    // A response without data is handled like a server error, using the humanized
                    // internal error for code -1.
                    ErrorHandler.HandleError(ErrorCodeHelper.GetHumanizedInternalError(-1),
                        retryAction: () => tcs.TrySetResult(true),
                        closeAction: () => tcs.TrySetResult(false),
                        sourceForEvents: "trophy_royale");
                    _canCollect = true;
                    if (await tcs.Task)
                    {
                        OnCollectClicked();
                    }
                    return;
                }
                
                if (claimResponse.Response?.Data?.Rewards != null)
                {
                    // Only the first reward in the list is reported.
                    SendAnalytics(claimResponse.Response.Data.Rewards.FirstOrDefault());
                }

                // Close runs before the wallet refresh. Complete runs only after the wallet update
                // has been awaited, so the caller gets the result after the balance reload.
                Close();
                TrophyRoyaleManager.Instance.UpdateTrophyRoyaleStatus(false).FireAndForget();
                await UserWalletManager.Instance.UpdateUserWallet(true, Analytics.SlugNames.TrophyRoyalePrize);
                Complete(true);
            }
            catch (System.Exception e)
            {
                Complete(false);
                UnityEngine.Debug.LogError("Exception on trophy royale collect : " + e.Message);
            }
            
            _canCollect = true;
        }
        
        /// <summary>
        /// Puts the reward amount into the one analytics slot that matches its type (Cash,
        /// BonusCash, VirtualCurrency or Xp). The other three slots stay 0, and any other type
        /// leaves all four at 0. For example, BonusCash 25 sends "0", "25", "0", "0". A second
        /// collected-prize event with no extra fields follows.
        /// </summary>
        private void SendAnalytics(Reward.InnerReward reward)
        {
            var inGameCurrencyValue = default(decimal);
            var bonusCurrencyValue = default(decimal);
            var tokenValue = default(decimal);
            var xpValue = default(decimal);
            switch (reward.RewardType)
            {
                case RewardType.Cash:
                    inGameCurrencyValue = reward.Amount;
                    break;
                case RewardType.BonusCash:
                    bonusCurrencyValue = reward.Amount;
                    break;
                case RewardType.VirtualCurrency:
                    tokenValue = reward.Amount;
                    break;
                case RewardType.Xp: 
                    xpValue = reward.Amount; 
                    break;
            }
            
            MonoSingleton<Analytics>.Instance.LogEvent(
                Analytics.LogEvents.Collected, 
                Analytics.SlugNames.TrophyRoyalePrize, 
                Analytics.SlugNames.Home, 
                Analytics.SlugNames.TrophyRoyale, 
                null,
                Analytics.SlugNames.Credit,
                null, 
                $"{inGameCurrencyValue}",  
                $"{bonusCurrencyValue}",  
                $"{tokenValue}",  
                $"{xpValue}",
                new StringBuilder("")
                    .Append(Analytics.ToKvpFormat(Analytics.SlugNames.TrophyRoyaleRank, Intent.Rank))
                    .Append(Analytics.ToKvpFormat(Analytics.SlugNames.VipOnly, LazySingleton<UserManager>.Instance.UserData.IsVip))
                    .ToString()
            );
            
            MonoSingleton<Analytics>.Instance.LogEvent(Analytics.LogEvents.CollectedTrophyRoyalePrize);
        }
    }
}
