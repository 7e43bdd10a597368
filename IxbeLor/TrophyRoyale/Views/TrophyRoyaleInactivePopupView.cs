/*
 * Shows a popup for a player who is either locked until a given level or inactive. Initialize
 * fills up to three reward preview items, switches between locked and inactive content, starts a
 * countdown to TimerEndDate with the view's Close method as its callback, and toggles VIP content.
 * The close and continue buttons both raise OnClose. The info button opens a how-to-win panel that
 * animates in and out inside this same view. The countdown is stopped both in ResetState and
 * whenever the object is disabled.
 */
using System;
using System.Collections.Generic;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.Core.UI;
using IxbeLor.TrophyRoyale.Communication;
using IxbeLor.TrophyRoyale.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.TrophyRoyale.Views
{
    public class TrophyRoyaleInactiveViewIntent
    {
        public bool IsLocked;
        public bool IsVip;
        public int Level;
        public DateTime TimerEndDate;
        public List<TrophyRoyaleResultsResponse.RewardData> Rewards;
    }

    public class TrophyRoyaleInactivePopupView : NavView<TrophyRoyaleInactiveViewIntent>
    {
        /// <summary>
        /// The number of preview slots filled from Rewards, so trophyRoyaleItems must hold at least
        /// this many items.
        /// </summary>
        private const int DisplayedItemsCount = 3;

        public event Action OnClose = () => { };

        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private Button continueButton;

        [SerializeField]
        private Button infoButton;

        [SerializeField]
        private TimerView timerView;

        [SerializeField]
        private GameObject lockedContent;

        [SerializeField]
        private GameObject inactiveContent;

        [SerializeField]
        private TextMeshProUGUI lockedLevelText;

        [SerializeField]
        private GameObject vipContent;

        [SerializeField]
        private TrophyRoyaleItem[] trophyRoyaleItems;

        [Header("HowToWinPopup")]
        [SerializeField]
        private Animator howToWinContentAnimator;

        [SerializeField]
        private GameObject howToWinContent;

        [SerializeField]
        private Button closeHowToWinButton;

        [SerializeField]
        private Button continueHowToWinButton;

        /// <summary>
        /// Stops the countdown whenever the object is disabled, even if ResetState never runs.
        /// </summary>
        private void OnDisable()
        {
            timerView.DisableTimerView();
        }

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            continueButton.onClick.AddListener(OnCloseClicked);
            infoButton.onClick.AddListener(OnInfoClicked);
            closeButton.onClick.AddListener(OnCloseClicked);
            closeHowToWinButton.onClick.AddListener(OnCloseHowToWinClicked);
            continueHowToWinButton.onClick.AddListener(OnCloseHowToWinClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            continueButton.onClick.RemoveListener(OnCloseClicked);
            infoButton.onClick.RemoveListener(OnInfoClicked);
            closeButton.onClick.RemoveListener(OnCloseClicked);
            closeHowToWinButton.onClick.RemoveListener(OnCloseHowToWinClicked);
            continueHowToWinButton.onClick.RemoveListener(OnCloseHowToWinClicked);
        }

        public override void ResetState()
        {
            base.ResetState();
            timerView.DisableTimerView();
        }

        public override void Initialize()
        {
            // Previews are filled only when at least three rewards exist. With fewer, the items
            // keep whatever they showed before.
            if (Intent.Rewards.Count >= DisplayedItemsCount)
            {
                for (int rank = 0; rank < DisplayedItemsCount; rank++)
                {
                    var reward = Intent.Rewards[rank];
                    // The list index doubles as the slot index, so reward 0 fills the first item
                    // and reward 2 fills the third.
                    trophyRoyaleItems[rank].SetItemReward(reward, false);
                }
            }

            if (Intent.IsLocked)
            {
                inactiveContent.SetActive(false);
                lockedContent.SetActive(true);
                // Level 12 renders as "Unlock at level 12 to win" and then "amazing prizes!" on a
                // second line, with the "level 12" part tinted by the color tag.
                lockedLevelText.text = $"Unlock at <color=#FFFF81>level {Intent.Level}</color> to win\namazing prizes!";
            }
            else
            {
                lockedContent.SetActive(false);
                inactiveContent.SetActive(true);
            }

            // Close is handed to the timer as a callback.
            timerView.Init(Intent.TimerEndDate, Close, null);
            // VIP content is toggled independently of the locked and inactive branches.
            vipContent.SetActive(Intent.IsVip);
        }

        private async void OnInfoClicked()
        {
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            // The panel is activated before the show animation is awaited, so it is visible while
            // the animation plays.
            howToWinContent.SetActive(true);
            await howToWinContentAnimator.ShowAnimation();
        }

        private void OnCloseClicked()
        {
            OnClose();
        }

        private async void OnCloseHowToWinClicked()
        {
            // Deactivation waits for the close animation, so the panel animates out before it
            // disappears. Both how-to-win buttons take this path.
            await howToWinContentAnimator.CloseAnimation();
            howToWinContent.SetActive(false);
        }
    }
}
