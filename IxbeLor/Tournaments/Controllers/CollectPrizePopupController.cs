/*
 * Shows the popup that collects every pending tournament prize and reports whether any cash was
 * among them. The intent carries the tournament ids and rewards to claim, and Show sums those
 * rewards to set the cash flag before the view appears. Clicking collect all claims through the
 * tournaments manager under a loading overlay, logs how much each wallet currency changed, and
 * closes the popup. The flag is handed to the caller only once the view has finished unloading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.LoadingHUD.Managers;
using IxbeLor.Tournaments.Data;
using IxbeLor.Tournaments.Managers;
using IxbeLor.Tournaments.Views;
using IxbeLor.User.Managers;
using IxbeLor.UserWallet.Data;
using IxbeLor.UserWallet.Managers;
using UnityEngine;

namespace IxbeLor.Tournaments.Controllers
{
    public class CollectPrizePopupIntent
    {
        public ClaimTournamentsCommonData TournamentsToClaim;

        /// <summary>
        /// Accumulates ids and rewards in separate lists; Count follows the id list alone, so
        /// adding rewards without ids does not change it.
        /// </summary>
        public class ClaimTournamentsCommonData
        {
            public List<string> TournamentIds { get; }
            public List<Reward> Rewards { get; }
            public int Count => TournamentIds.Count;

            public ClaimTournamentsCommonData()
            {
                TournamentIds = new List<string>();
                Rewards = new List<Reward>();
            }

            public void AddId(string id)
            {
                TournamentIds.Add(id);
            }

            public void AddReward(Reward reward)
            {
                Rewards.Add(reward);
            }

            /// <summary>
            /// Sums inner reward amounts by type across every reward, e.g. [{Cash 5, VC 100}, {Cash
            /// 2.5}] gives (7.5, 100); other reward types add nothing and an empty list gives (0,
            /// 0).
            /// </summary>
            public (decimal cash, decimal vc) SplitRewardToInner()
            {
                decimal cashSum = default;
                decimal vcSum = default;

                foreach (var reward in Rewards)
                {
                    foreach (var innerReward in reward.InnerRewards)
                    {
                        cashSum += innerReward.RewardType == RewardType.Cash ? innerReward.Amount : decimal.Zero;
                        vcSum += innerReward.RewardType == RewardType.VirtualCurrency ? innerReward.Amount : decimal.Zero;
                    }
                }

                return (cashSum, vcSum);
            }
        }
    }

    public class CollectPrizePopupController : NavViewControllerWithResult<CollectPrizePopupView, CollectPrizePopupIntent, bool>
    {
        /// <summary>
        /// Set in Show from the intent's rewards rather than from the claim result, and used as the
        /// popup's result.
        /// </summary>
        private bool _isUserWinCash;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.CollectAllClicked += OnCollectAllClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.CollectAllClicked -= OnCollectAllClicked;
        }

        protected override void OnViewUnloadFinished()
        {
            base.OnViewUnloadFinished();
            // Completing here means the awaiting caller resumes after the view has unloaded, not
            // at the moment of the click.
            Complete(_isUserWinCash);
        }

        public override void Show(object intent)
        {
            SetControllerIntent(intent);
            // Any non-zero cash sum counts as a cash win; virtual currency alone leaves the flag
            // false.
            _isUserWinCash = Intent.TournamentsToClaim.SplitRewardToInner().cash != decimal.Zero;
            ShowView(Intent);
        }

        /// <summary>
        /// Nothing awaits this async void handler, so the catch below keeps failures from escaping;
        /// both paths hide the overlay and close the popup, whether or not the claim succeeded.
        /// </summary>
        private async void OnCollectAllClicked()
        {
            try
            {
                LazySingleton<LoadingHUDManager>.Instance.Show();
                var result = await LazySingleton<TournamentsManager>.Instance.ClaimAllTournamentAsync(LazySingleton<UserManager>.Instance.UserData.UserId);
                LazySingleton<LoadingHUDManager>.Instance.Hide();
                // A claim with an internal error or without data skips analytics but still closes
                // the popup.
                if (!result.InternalError.HasValue && result.Response.Data != null)
                {
                    var wallets = result.Response.Data.Wallets;
                    var walletManager = LazySingleton<UserWalletManager>.Instance;
                    // Each win is the absolute difference between GetUserWallet for the type alone
                    // and for the type within the returned wallets, e.g. 10 and 15 gives 5, as
                    // does 15 and 10.
                    var cashWin = Math.Abs(walletManager.GetUserWallet(CurrencyType.Cash) - walletManager.GetUserWallet(CurrencyType.Cash, wallets));
                    var bonusCashWin = Math.Abs(walletManager.GetUserWallet(CurrencyType.BonusCash) - walletManager.GetUserWallet(CurrencyType.BonusCash, wallets));
                    var vcWin = Math.Abs(walletManager.GetUserWallet(CurrencyType.VirtualCurrency) - walletManager.GetUserWallet(CurrencyType.VirtualCurrency, wallets));
                    // Logs the claimed tournament ids joined by commas and the three differences
                    // as strings; the remaining slots are null.
                    MonoSingleton<Core.Analytics.Analytics>.Instance.LogEvent("collected", "tournament_prize", "results", null, null, "credit",
                        string.Join(",", Intent.TournamentsToClaim.TournamentIds.ToArray()),
                        string.Format("{0}", cashWin), string.Format("{0}", bonusCashWin), string.Format("{0}", vcWin), null, null, null);
                }

                Close();
            }
            catch (Exception ex)
            {
                // Hides the overlay again in case the exception was thrown by the claim before the
                // Hide above ran.
                LazySingleton<LoadingHUDManager>.Instance.Hide();
                Debug.LogError("Exception while claiming rewards : " + ex.Message);
                Close();
            }
        }
    }
}
