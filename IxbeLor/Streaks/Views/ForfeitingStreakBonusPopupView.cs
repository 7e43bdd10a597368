/*
 * Popup view for forfeiting a streak bonus. Initialize fills it from the intent: the progress item
 * gets the first reward with the progress and target counts, and the remaining-games number is set
 * with a singular or plural label. The entry fee row is shown only when a fee string is given.
 * ResetState clears the texts and makes the fee row visible again, so a row hidden during one
 * showing does not carry over to the next. The three buttons are relayed as events for the
 * controller.
 */
using System;
using System.Linq;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Streaks.UI;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Streaks.Views
{
    public class ForfeitingStreakBonusPopupViewIntent
    {
        public PlayAgainData PlayAgainData;
        public string EntryFee;
        public int GamesAmountLeft;
    }
    
    public class ForfeitingStreakBonusPopupView : NavView<ForfeitingStreakBonusPopupViewIntent>
    {
        [SerializeField] private TextMeshProUGUI gamesAmountLeftText;
        [SerializeField] private TextMeshProUGUI entryFeeText;
        [SerializeField] private TextMeshProUGUI gamesToClaimText;
        [SerializeField] private GameObject entryFeeParent;
        [SerializeField] private Button giveUpButton;
        [SerializeField] private Button playAgainButton;
        [SerializeField] private Button closeButton;
        [SerializeField] private StreakBonusProgressItem streakBonusProgressItem;

        /// <summary>
        /// These start with no-op handlers, so the relays need no null check.
        /// </summary>
        public event Action GiveUpClicked = () => { };
        public event Action PlayAgainClicked = () => { };
        public event Action CloseClicked = () => { };

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            
            giveUpButton.onClick.AddListener(OnGiveUpClicked);
            playAgainButton.onClick.AddListener(OnPlayAgainClicked);
            closeButton.onClick.AddListener(OnCloseClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            
            giveUpButton.onClick.RemoveListener(OnGiveUpClicked);
            playAgainButton.onClick.RemoveListener(OnPlayAgainClicked);
            closeButton.onClick.RemoveListener(OnCloseClicked);
        }

        public override void ResetState()
        {
            // Auto-size is switched off here and turned on again only when a fee is shown.
            entryFeeText.autoSizeTextContainer = false;
            gamesAmountLeftText.text = string.Empty;
            entryFeeText.text = string.Empty;
            streakBonusProgressItem.ResetState();
            
            entryFeeParent.SetActive(true);
        }

        public override void Initialize()
        {
            // FirstOrDefault gives null when Rewards is empty, and that null is passed to the
            // progress item.
            var innerReward =Intent.PlayAgainData.Rewards.FirstOrDefault();
            
            streakBonusProgressItem.Initialize(innerReward, Intent.PlayAgainData.ProgressCountGames, Intent.PlayAgainData.CountGames);
            gamesAmountLeftText.text = Intent.GamesAmountLeft.ToString();
            // Only counts above 1 are plural: 2 gives "games to claim", while 1 and 0 give "game
            // to claim".
            gamesToClaimText.text = Intent.GamesAmountLeft > 1 ? "games to claim" : "game to claim";

            if (Intent.EntryFee.IsNullOrEmpty())
            {
                entryFeeParent.SetActive(false);
            }
            else
            {
                entryFeeText.autoSizeTextContainer = true;
                entryFeeText.text = Intent.EntryFee;
            }
        }

        private void OnGiveUpClicked()
        {
            GiveUpClicked();
        }

        private void OnPlayAgainClicked()
        {
            PlayAgainClicked();
        }

        private void OnCloseClicked()
        {
            CloseClicked();
        }
    }
}
