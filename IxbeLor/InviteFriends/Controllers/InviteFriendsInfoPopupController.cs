/*
 * Shows a popup describing the invite reward and tells the caller which button dismissed it. Show
 * builds one bonus line from the intent's reward data. Both buttons go through ClosePopupAsync,
 * which passes true for continue and false for close to OnClose, then closes the popup.
 */
using System;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.InviteFriends.Data;
using IxbeLor.InviteFriends.Views;
using Newtonsoft.Json;
using UnityEngine;

namespace IxbeLor.InviteFriends.Controllers
{
    /// <summary>
    /// InviteFriendsData is read in Show and has to be set; OnClose may be null.
    /// </summary>
    public class InviteFriendsInfoPopupControllerIntent
    {
        public InviteFriendsData InviteFriendsData;
        public Action<bool> OnClose;
    }
    
    /// <summary>
    /// Represents the invite friends info popup controller.
    /// </summary>
    public class InviteFriendsInfoPopupController :
        NavViewController<InviteFriendsInfoPopupView,
            InviteFriendsInfoPopupControllerIntent, InviteFriendsInfoPopupViewIntent>
    {
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents(); 
            View.ClosedClicked += OnClosedClicked;
            View.ContinueClicked += OnContinueClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.ClosedClicked -= OnClosedClicked;
            View.ContinueClicked -= OnContinueClicked;
        }
        
        private void OnContinueClicked()
        {
            ClosePopupAsync(true);
        }

        private void OnClosedClicked()
        {
            ClosePopupAsync(false);
        }
        
        /// <summary>
        /// With the reward text "X", the line becomes "1. Get X  when your friend" and then
        /// "installs the app." on a second line; the space added after the amount plus the leading
        /// space of the suffix give two spaces.
        /// </summary>
        public override void Show(object intent)
        {
            SetControllerIntent(intent);
            
            var rewardAmount = Intent.InviteFriendsData.RewardAmount;
            var rewardType = Intent.InviteFriendsData.RewardType;
            var rewardText = rewardType.GetHumanizedBalanceAmountText(rewardAmount,
                rewardType != Tournaments.Data.RewardType.BonusCash && rewardType != Tournaments.Data.RewardType.Cash) + " ";

            var viewData = new InviteFriendsInfoPopupViewIntent()
            {
                BonusInfoText = "1. Get " +  rewardText + " when your friend\ninstalls the app."
            };
            
            ShowView(viewData);
        }
        
        /// <summary>
        /// The callback runs before the close starts, so the caller receives the choice while the
        /// popup is still on screen; nothing awaits the close itself.
        /// </summary>
        private async void ClosePopupAsync(bool isContinueAction)
        {
            Intent.OnClose?.Invoke(isContinueAction);
            await CloseAsync();
        }
    }
}
