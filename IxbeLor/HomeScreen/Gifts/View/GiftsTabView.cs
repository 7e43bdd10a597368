/*
 * Backs the gifts tab: it turns button clicks into public events that other code subscribes to,
 * and it shows the bonus amounts and whether each bonus can be claimed. SubscribeToUiEvents and
 * UnsubscribeFromUiEvents are a pair: the second removes the same handlers the first added, and it
 * also disables the timer view. The daily and ad bonuses both go through InitializeBonus, so one
 * availability flag switches their cover, button, image and click area together. The daily bonus
 * also starts a countdown when it cannot be claimed.
 */
using System;
using IxbeLor.Core.UI;
using IxbeLor.HomeScreen.Naviagtion;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.HomeScreen.Gifts.View
{
    public class GiftsTabView : HomeScreenTabNavView<EmptyTabIntent>
    {
        [SerializeField] private Button collectButton;
        [SerializeField] private Button watchAdButton;
        [SerializeField] private Button inviteFriendsButton;
        [SerializeField] private RawImage collectButtonClickArea;
        [SerializeField] private RawImage watchAdButtonClickArea;
        [SerializeField] private RawImage inviteFriendsButtonClickArea;
        [SerializeField] private Image collectButtonImage;
        [SerializeField] private Image watchAdButtonImage;
        [SerializeField] private Image inviteFriendsButtonImage;

        [SerializeField] private Button promoCodeButton;
        [SerializeField] private Button fanPageButton;

        [SerializeField] private TextMeshProUGUI dailyBonusAmount;
        [SerializeField] private TextMeshProUGUI watchAdBonusAmount;
        [SerializeField] private TextMeshProUGUI inviteFriendsBonusAmount;

        [SerializeField] private GameObject inviteFriendsBonusContainer;
        [SerializeField] private GameObject dailyUnavailableCover;
        [SerializeField] private GameObject adUnavailableCover;

        [SerializeField] private TimerView timerView;

        /// <summary>
        /// Each event starts with an empty delegate, so the click handlers can call Invoke without
        /// a null check even when nothing has subscribed.
        /// </summary>
        public event Action CollectDailyBonusClicked = () => { };
        public event Action WatchAdClicked = () => { };
        public event Action InviteFriendsClicked = () => { };
        public event Action PromoCodeClicked = () => { };
        public event Action FanPageClicked = () => { };

        /// <summary>
        /// The handlers are named methods rather than lambdas, so UnsubscribeFromUiEvents can pass
        /// equal delegates to RemoveListener and detach them.
        /// </summary>
        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            collectButton.onClick.AddListener(OnCollectDailyBonusClick);
            watchAdButton.onClick.AddListener(OnWatchAdClick);
            inviteFriendsButton.onClick.AddListener(OnInviteFriendsClick);
            promoCodeButton.onClick.AddListener(OnPromoCodeClick);
            fanPageButton.onClick.AddListener(OnFanPageButtonClick);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            collectButton.onClick.RemoveListener(OnCollectDailyBonusClick);
            watchAdButton.onClick.RemoveListener(OnWatchAdClick);
            inviteFriendsButton.onClick.RemoveListener(OnInviteFriendsClick);
            promoCodeButton.onClick.RemoveListener(OnPromoCodeClick);
            fanPageButton.onClick.RemoveListener(OnFanPageButtonClick);
            // This also stops the timer view that SetDataForDailyBonus may have started, not just
            // the button listeners.
            timerView.DisableTimerView();
        }

        /// <summary>
        /// The countdown is set up only when the bonus cannot be claimed. The timer counts down to
        /// endDate and then calls timerEndAction. When the bonus is available, the timer is not
        /// touched here.
        /// </summary>
        public void SetDataForDailyBonus(string bonusText, bool isAvailable, DateTime endDate, Action timerEndAction)
        {
            InitializeBonus(isAvailable, bonusText, dailyBonusAmount, dailyUnavailableCover, collectButton,
                collectButtonImage, collectButtonClickArea);

            if (!isAvailable)
            {
                timerView.Init(endDate, timerEndAction, null);
            }
        }

        public void SetDataForAdBonus(string bonusText, bool isAvailable)
        {
            InitializeBonus(isAvailable, bonusText, watchAdBonusAmount, adUnavailableCover, watchAdButton,
                watchAdButtonImage, watchAdButtonClickArea);
        }

        /// <summary>
        /// Unlike the daily and ad bonuses, the invite button stays clickable either way.
        /// isAvailableBonus only shows or hides the amount and its container.
        /// </summary>
        public void SetDataForInviteFriends(string bonusText, bool isAvailableBonus)
        {
            inviteFriendsBonusContainer.gameObject.SetActive(isAvailableBonus);
            inviteFriendsBonusAmount.gameObject.SetActive(isAvailableBonus);
            inviteFriendsButton.interactable = true;
            inviteFriendsButtonImage.gameObject.SetActive(true);
            inviteFriendsButtonClickArea.raycastTarget = true;
            // The amount gets a plus prefix, so "50" shows as "+ 50". A null or empty bonusText
            // clears the label instead, which avoids showing a lone "+ ".
            inviteFriendsBonusAmount.text = string.IsNullOrEmpty(bonusText) ? string.Empty : "+ " + bonusText;
        }

        /// <summary>
        /// One flag drives four pieces. When the bonus is unavailable, the cover shows, the button
        /// is not interactable, its image is hidden and the click area stops receiving raycasts.
        /// When it is available, all four are reversed.
        /// </summary>
        private void InitializeBonus(bool isAvailable, string bonusText, TextMeshProUGUI textToFill,
            GameObject unavailableCover, Button bonusButton, Image buttonImage, RawImage clickArea)
        {
            unavailableCover.SetActive(!isAvailable);
            bonusButton.interactable = isAvailable;
            buttonImage.gameObject.SetActive(isAvailable);
            clickArea.raycastTarget = isAvailable;
            textToFill.text = string.IsNullOrEmpty(bonusText) ? string.Empty : "+ " + bonusText;
        }

        /// <summary>
        /// This and the other handlers only forward the click to the matching public event.
        /// </summary>
        private void OnCollectDailyBonusClick()
        {
            CollectDailyBonusClicked.Invoke();
        }

        private void OnWatchAdClick()
        {
            WatchAdClicked.Invoke();
        }

        private void OnFanPageButtonClick()
        {
            FanPageClicked.Invoke();
        }

        private void OnPromoCodeClick()
        {
            PromoCodeClicked.Invoke();
        }

        private void OnInviteFriendsClick()
        {
            InviteFriendsClicked.Invoke();
        }
    }
}
