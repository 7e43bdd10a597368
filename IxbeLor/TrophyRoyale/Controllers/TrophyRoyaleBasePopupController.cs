/*
 * Shared base for trophy royale popup controllers. It shows and hides item tooltips, owns two
 * cancellation scopes and picks the consolation prize to display. A tooltip request from any
 * TrophyRoyaleItem builds a fresh token linked to app close and passes it to View.ShowTooltip, and
 * a click on the view's input blocker cancels that token. Subclasses call
 * InitControllerCancellation before using ControllerCt, which then stops when they cancel
 * ControllerLocalCts or the app closes. Floating-status changes go to the app launch popup
 * ordering manager under the TrophyRoyale type.
 */
using System.Threading;
using IxbeLor.Core.Navigation;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using IxbeLor.Managers;
using IxbeLor.Core.Utils;
using IxbeLor.Tournaments.Data;
using IxbeLor.TrophyRoyale.Communication;
using IxbeLor.TrophyRoyale.UI;
using IxbeLor.TrophyRoyale.Views;
using IxbeLor.Core.Common;

namespace IxbeLor.TrophyRoyale.Controllers
{    
    /// <summary>
    /// Data supplied by the caller. The pending popup copies EndDate into the view's timer and its
    /// remaining-time analytics, and passes IsVip on to the view.
    /// </summary>
    public class TrophyRoyaleBaseControllerIntent
    {
        public System.DateTime EndDate;
        public bool IsVip;
    }
    
    public class TrophyRoyaleBasePopupController <TRView, TRControllerIntent, TRBaseViewIntent, TResult> : NavViewControllerWithResult<TRView, TRControllerIntent, TRBaseViewIntent, TResult>, IAppLaunchFloatingStatusUpdateTrigger
        where TRView : TrophyRoyalePopupsBaseView<TRBaseViewIntent>
        where TRControllerIntent : TrophyRoyaleBaseControllerIntent, new()
        where TRBaseViewIntent : TrophyRoyaleBaseViewIntent, new() 
    {
        private CancellationTokenSource _tooltipLocalCts;
        private CancellationTokenSource _tooltipLinkedCts;
        
        protected CancellationTokenSource ControllerLocalCts;
        protected CancellationTokenSource ControllerLinkedCts;

        /// <summary>
        /// Both tokens fall back to CancellationToken.None until their linked source is created:
        /// the first tooltip request for this one, InitControllerCancellation for ControllerCt.
        /// </summary>
        private CancellationToken TooltipCt => _tooltipLinkedCts?.Token ?? CancellationToken.None;
        protected CancellationToken ControllerCt => ControllerLinkedCts?.Token ?? CancellationToken.None;

        public AppLaunchPopupType TypeToNotify => AppLaunchPopupType.TrophyRoyale;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            // ShowTooltipRequested is reached through the type name, so it is a static event
            // shared by every item. The matching unsubscribe keeps a closed controller from
            // reacting to item taps.
            TrophyRoyaleItem.ShowTooltipRequested += OnTooltipShow;
            View.InputBlockerClicked += OnTooltipHide;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            TrophyRoyaleItem.ShowTooltipRequested -= OnTooltipShow;
            View.InputBlockerClicked -= OnTooltipHide;
        }

        protected override void OnViewLoadFinished()
        {
            base.OnViewLoadFinished();
            View.InitializeSelfElement();
        }

        private void OnTooltipShow(int itemId)
        {
            _tooltipLocalCts = new CancellationTokenSource();
            _tooltipLinkedCts = CancellationTokenSource.CreateLinkedTokenSource(_tooltipLocalCts.Token, GameServiceManager.Instance.AppCloseCT);
            View.ShowTooltip(TooltipCt, itemId);
        }

        /// <summary>
        /// Cancels only the local source, which through the link also cancels TooltipCt. Nothing
        /// happens if no tooltip has been requested yet.
        /// </summary>
        private void OnTooltipHide() => _tooltipLocalCts?.Cancel();
        
        protected void InitControllerCancellation()
        {
            ControllerLocalCts = new CancellationTokenSource();
            ControllerLinkedCts = CancellationTokenSource.CreateLinkedTokenSource(ControllerLocalCts.Token, GameServiceManager.Instance.AppCloseCT);
        }

        /// <summary>
        /// Picks the largest BonusCash amount if any BonusCash entry exists, and otherwise the
        /// largest VirtualCurrency amount. Other reward types are ignored. Null data, a null list
        /// or an empty list give null.
        /// </summary>
        protected TrophyRoyaleResultsResponse.RewardData GetConsolationReward(TrophyRoyaleResultsResponse.TrophyRoyaleConsolationPrizeData consolationPrizeData)
        {
            if (consolationPrizeData?.PossibleRewards == null || consolationPrizeData.PossibleRewards.Count == 0)
            {
                return null;
            }

            // A value of -1 marks "none seen", so a BonusCash entry of 0 still counts. For
            // example, BonusCash 5, VirtualCurrency 100 and BonusCash 10 give BonusCash 10.
            // VirtualCurrency 100 and 200 alone give VirtualCurrency 200.
            decimal bestCash = -1M;
            decimal bestVc = -1M;

            foreach (Reward.InnerReward innerReward in consolationPrizeData.PossibleRewards)
            {
                bool isCash = innerReward.RewardType == RewardType.BonusCash;
                if (isCash && bestCash < innerReward.Amount)
                {
                    bestCash = innerReward.Amount;
                }

                if (!isCash && innerReward.RewardType == RewardType.VirtualCurrency && bestVc < innerReward.Amount)
                {
                    bestVc = innerReward.Amount;
                }
            }

            // If there is no BonusCash or VirtualCurrency entry at all, both values stay -1 and
            // the result is a VirtualCurrency reward of -1.
            bool hasCash = bestCash > -1M;

            decimal amount = hasCash ? bestCash : bestVc;
            RewardType rewardType = hasCash ? RewardType.BonusCash : RewardType.VirtualCurrency;

            return new TrophyRoyaleResultsResponse.RewardData
            {
                Rewards = new() {new Reward.InnerReward()
                {
                    Amount = amount,
                    RewardType = rewardType
                }}
            };
        }
        
        public void NotifyAppLaunchFloatingStatusChanged(string id) =>
            LazySingleton<AppLaunchPopupOrderingManager>.Instance.NotifyFloatingStatusChanged(TypeToNotify, id);
    }
}
