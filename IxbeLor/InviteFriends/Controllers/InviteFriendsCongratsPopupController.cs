/*
 * Shows the reward popup for an invite code, either for the user's own claim or for friends who
 * entered the user's code, and claims the reward on continue. Show turns the intent into three
 * text lines and logs a "viewed" event; isSelfClaim picks the wording, the event object and which
 * promo code goes into the analytics. Continue starts closing and awaits ClaimReward. ClaimReward
 * calls the manager, and on error offers a retry alert; on success it logs a "collected" event,
 * refreshes the wallet and completes with true.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Navigation;
using IxbeLor.InviteFriends.Data;
using IxbeLor.InviteFriends.Managers;
using IxbeLor.InviteFriends.Views;
using IxbeLor.Tournaments.Data;
using IxbeLor.UserWallet.Data;
using System;
using IxbeLor.Alert.Popups;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.UserWallet.Managers;

namespace IxbeLor.InviteFriends.Controllers
{
    /// <summary>
    /// isSelfClaim selects own-claim versus friend-joined text and events; PromoCode is logged only
    /// for friends joining, ReferrerPromoCode only for a self claim, and countOfInvites only feeds
    /// the friend wording.
    /// </summary>
    public class InviteFriendsCongratsPopupControllerIntent
    {
        public bool isSelfClaim;
        public RewardType RewardType;
        public int countOfInvites;
        public decimal RewardAmount;
        public string SourceForEvents;
        public string PromoCode;
        public string ReferrerPromoCode;
    }
    
    public class InviteFriendsCongratsPopupController : NavViewControllerWithResult<InviteFriendsCongratsPopupView,
        InviteFriendsCongratsPopupControllerIntent, InviteFriendsCongratsPopupViewIntent, bool>
    {
        /// <summary>
        /// Words for counts one to ten, indexed by count minus one.
        /// </summary>
        private static readonly string[] NumberWords = new string[]
        {
            "One","Two","Three","Four","Five","Six","Seven","Eight","Nine","Ten"
        };
        
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.ContinueClicked += OnContinueClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.ContinueClicked -= OnContinueClicked;
        }

        public override void Show(object intent)
        {
            // The intent must be stored before any Intent field below is read.
            SetControllerIntent(intent);
            
            var rewardAmount = Intent.RewardAmount;
            var rewardType = Intent.RewardType;
            
            string countWord;
            // For example, countOfInvites 3 gives index 2 and "Three"; 0, a negative count or
            // anything above 10 falls outside 0..9 and gives "Some".
            int index = Intent.countOfInvites - 1;
            if (index >= 0 && index < NumberWords.Length)
                countWord = NumberWords[index];
            else 
                countWord = "Some";
            
            if (Intent.isSelfClaim)
            {
                Analytics.Instance.LogEvent(
                    action: "viewed",
                    @object: "entered_promo_code",
                    screen: Intent.SourceForEvents,
                    value1: "promo_code",
                    value2: $"{Intent.RewardAmount}",
                    misc: Analytics.ToKvpFormat("promo_code_used", Intent.ReferrerPromoCode));
            }
            else
            {
                Analytics.Instance.LogEvent(
                    action: "viewed",
                    @object: "friend_joined",
                    screen: Intent.SourceForEvents,
                    value1: "promo_code",
                    value2: $"{Intent.RewardAmount}",
                    misc: Analytics.ToKvpFormat("invite_code", Intent.PromoCode));
            }

            // With isSelfClaim false and three invites, the lines read "Three of your friends just
            // entered" and "your invite code! You get:"; the count word is unused for a self
            // claim.
            string text1 = Intent.isSelfClaim ? "You just claimed your" :  countWord + " of your friends just entered";
            string text2 = Intent.isSelfClaim ? "friend’s invite! You get:": "your invite code! You get:";
            // The flag passed is true for every type except BonusCash and Cash; its effect lies in
            // GetHumanizedBalanceAmountText. A space is appended before the type label, and a type
            // other than the four below gets no label, keeping just the trailing space.
            var text3 = rewardType.GetHumanizedBalanceAmountText(rewardAmount,
                    rewardType != RewardType.BonusCash && rewardType != RewardType.Cash) + " ";
                
            if (rewardType == RewardType.Cash)
                text3 +=  "Cash";
            else if (rewardType == RewardType.VirtualCurrency)
                text3 +=  "Tokens";
            else  if (rewardType == RewardType.BonusCash)
                text3 +=  "Bonus Cash";
            else if (rewardType == RewardType.Xp)
                text3 +=  "XP";

            var view = new InviteFriendsCongratsPopupViewIntent()
            {
                topText = text1,
                middleText = text2,
                amountText = text3,
            };

            ShowView(view);
        }

        /// <summary>
        /// A non-null InternalError shows an alert where Retry runs this method again without
        /// awaiting it, and closing ends the flow with true anyway. Analytics, the wallet refresh
        /// and completion run only when the call returns no error.
        /// </summary>
        private async Task ClaimReward()
        {
            var response = await LazySingleton<InviteFriendsManager>.Instance.ClaimRewardsAsync(Intent.isSelfClaim);
            if (response.InternalError != null)
            {
                PopupNavManager.Instance.ShowPopup<AlertPopupController>(new AlertPopupIntent
                {
                    TitleText = "Oops...",
                    DescriptionText = "Rewards claim failed.",
                    AcceptButtonText = "Retry",
                    EnableCloseButton = true,
                    AcceptClicked = () => ClaimReward().FireAndForget(),
                    CloseClicked = () =>
                    {
                        FinishFlow();
                    }
                });
                return;
            }
            
            if (Intent.isSelfClaim)
            {
                Analytics.Instance.LogEvent(
                    action: "collected",
                    @object: "entered_promo_code",
                    screen: Intent.SourceForEvents,
                    value1: "promo_code",
                    direction: "debit",
                    value2: $"{Intent.RewardAmount}",
                    misc: Analytics.ToKvpFormat("promo_code_used", Intent.ReferrerPromoCode));
            }
            else
            {
                Analytics.Instance.LogEvent(
                    action: "collected",
                    @object: "friend_joined",
                    screen: Intent.SourceForEvents,
                    value1: "promo_code",
                    direction: "debit",
                    value2: $"{Intent.RewardAmount}",
                    misc: Analytics.ToKvpFormat("invite_code", Intent.PromoCode));
            }

            // The wallet update is awaited so the flow completes only after it returns.
            await LazySingleton<UserWalletManager>.Instance.UpdateUserWallet(true, "invite_friends");
            FinishFlow();
        }

        /// <summary>
        /// CloseAsync is not awaited, so the popup closes while the claim runs; a failure alert can
        /// appear during that close.
        /// </summary>
        private async void OnContinueClicked()
        {
            CloseAsync().FireAndForget();
            
            await ClaimReward();
        }

        /// <summary>
        /// True is the only result this controller completes with, both after a successful claim
        /// and after the failure alert is closed.
        /// </summary>
        private void FinishFlow()
        {
            Complete(true);
        }
    }
}
