/*
 * Drives the popup that asks a player to give up a streak bonus or keep playing. Show stores the
 * intent, works out how many games remain and hands that to the view; the view's three buttons
 * come back here as events. Give up sends the forfeit request first, while play again skips it.
 * Each path then runs the caller's matching callback, closes the popup and completes its result
 * with false.
 */
using System;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Navigation;
using IxbeLor.Streaks.Managers;
using IxbeLor.Streaks.Views;
using IxbeLor.Tournaments.Communication;
using UnityEngine;

namespace IxbeLor.Streaks.Controllers
{
    /// <summary>
    /// Both actions are invoked without a null check, so callers must set them.
    /// </summary>
    public class ForfeitingStreakBonusPopupControllerIntent
    {
        public PlayAgainData PlayAgainData;
        public string EntryFee;
        public Action PlayAgainClicked;
        public Action GiveUpClicked;
    }
    
    public class ForfeitingStreakBonusPopupController  : NavViewControllerWithResult<ForfeitingStreakBonusPopupView, ForfeitingStreakBonusPopupControllerIntent, ForfeitingStreakBonusPopupViewIntent, bool>
    {
        private int _gamesAmountLeft;
        
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();

            View.GiveUpClicked += OnGiveUpClicked;
            View.PlayAgainClicked += OnPlayAgainClicked;
            View.CloseClicked += OnCloseClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();

            View.GiveUpClicked -= OnGiveUpClicked;
            View.PlayAgainClicked -= OnPlayAgainClicked;
            View.CloseClicked -= OnCloseClicked;
        }

        public override void Show(object intent)
        {
            SetControllerIntent(intent);
            // Games left is the target minus progress; for example, CountGames 5 and
            // ProgressCountGames 3 give 2.
            _gamesAmountLeft = Intent.PlayAgainData.CountGames - Intent.PlayAgainData.ProgressCountGames;
            
            ShowView(new ForfeitingStreakBonusPopupViewIntent
            {
                PlayAgainData = Intent.PlayAgainData,
                EntryFee =  Intent.EntryFee,
                GamesAmountLeft =  _gamesAmountLeft
                
            });
        }

        private async void OnGiveUpClicked()
        {
            try
            {
                // A thrown exception is only logged, so the callback and close below run whether
                // or not the call succeeded.
                await LazySingleton<StreaksManager>.Instance.ForfeitStreakBonus();
            }
            catch (Exception exception)
            {
                Debug.LogError("Exception on forfeitting streak bonus " + exception.Message);
            }
            
            Intent.GiveUpClicked();
            OnCloseClicked();
        }

        private void OnPlayAgainClicked()
        {
            Intent.PlayAgainClicked();
            OnCloseClicked();
        }
        
        private async void OnCloseClicked()
        {
            await CloseAsync();
            // The result is completed only after the close animation finishes.
            Complete(false);
        }
    }
}
