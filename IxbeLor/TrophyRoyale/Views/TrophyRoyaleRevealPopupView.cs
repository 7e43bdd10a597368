/*
 * Leaderboard popup that reuses the base participant list and adds a continue button, raised as
 * ContinueClicked, and VIP content toggled from the intent.
 */
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.TrophyRoyale.Views
{
    public class TrophyRoyaleRevealPopupView : IxbeLor.TrophyRoyale.Views.TrophyRoyalePopupsBaseView
    {
        /// <summary>
        /// The empty default handler lets OnContinueClicked raise it with no subscribers.
        /// </summary>
        public event Action ContinueClicked = () => { };

        [SerializeField]
        private Button continueButton;
        
        [SerializeField]
        private GameObject vipContent;

        private CancellationToken _animationCt;

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            continueButton.onClick.AddListener(OnContinueClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            continueButton.onClick.RemoveListener(OnContinueClicked);
        }

        private void OnContinueClicked()
        {
            ContinueClicked();
        }

        public override void Initialize()
        {
            base.Initialize();
            // The base Initialize builds the rows first; only the VIP flag is applied here.
            vipContent.SetActive(Intent.IsVip);
        }
    }
}
