/*
 * Runs the delete-account popup, where "not now" reports through the intent and closes, and delete
 * runs a two-step server sequence. Active tournaments are deleted first, and only after that
 * succeeds is the user deleted. On success the popup reports logout through the intent, closes and
 * logs out of the game service.
 */
using System;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.LoadingHUD.Managers;
using IxbeLor.Managers;
using IxbeLor.Tournaments.Managers;
using IxbeLor.User.Managers;
using IxbeLor.User.Views;
using UnityEngine;

namespace IxbeLor.User.Controllers
{
    public class DeleteAccountControllerIntent
    {
        /// <summary>
        /// Both callbacks are optional and null-checked before use.
        /// </summary>
        public Action OnNotNowClicked;
        public Action OnLogout;
    }
    
    public class DeleteAccountPopupController : NavViewController<DeleteAccountPopupView, DeleteAccountControllerIntent, EmptyIntent>
    {
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            
            View.OnNotNowClicked += OnNotNowClicked;
            View.OnDeleteClicked += DeleteUser;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            
            View.OnNotNowClicked -= OnNotNowClicked;
            View.OnDeleteClicked -= DeleteUser;
        }
        
        private void OnNotNowClicked()
        {
            Intent.OnNotNowClicked?.Invoke();
            Close();
        }
        
        /// <summary>
        /// async void, so failures are caught here, where the loading HUD is hidden and the error
        /// logged. Each server error goes to ErrorHandler with DeleteUser as the retry action, and
        /// a retry restarts from the tournament step. The HUD is hidden after each await so the
        /// error UI is not covered.
        /// </summary>
        private async void DeleteUser()
        {
            LazySingleton<LoadingHUDManager>.Instance.Show();
            try
            {
                var activeTournaments = await LazySingleton<TournamentsManager>.Instance.DeleteActiveTournaments();
                LazySingleton<LoadingHUDManager>.Instance.Hide();
                
                if (activeTournaments.InternalError != null)
                {
                    ErrorHandler.HandleError(activeTournaments.InternalError.Value, DeleteUser, null, "settings");
                    return;
                }

                LazySingleton<LoadingHUDManager>.Instance.Show();
                var deleteUserResult = await LazySingleton<UserManager>.Instance.DeleteUser();
                LazySingleton<LoadingHUDManager>.Instance.Hide();

                if (deleteUserResult.InternalError != null)
                {
                    ErrorHandler.HandleError(deleteUserResult.InternalError.Value, DeleteUser, null, "settings");
                    return;
                }
                
                Intent.OnLogout?.Invoke();
                Close();
                GameServiceManager.Instance.Logout();
            }
            catch (Exception ex)
            {
                LazySingleton<LoadingHUDManager>.Instance.Hide();
                Debug.LogError(ex);
            }
        }
    }
}
