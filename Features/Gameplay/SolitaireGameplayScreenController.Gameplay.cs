/*
 * Starts a solitaire session for the tournament in Intent. Behind the loading HUD it loads the
 * board, prepares cards only for a new game, builds the pause helper, subscribes to app focus
 * changes and shows the view, then re-applies a saved pause. On any exception it hides the HUD,
 * logs the error, resets flags, completes the parent task source with false and closes the screen.
 * The focus handler added here is removed when the view finishes unloading.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.LoadingHUD.Managers;
using Managers;
using UnityEngine;

namespace Features.Gameplay
{
    public partial class SolitaireGameplayScreenController
    {
        private async Task StartGameplay()
        {
            try
            {
                LazySingleton<LoadingHUDManager>.Instance.Show();
                var tournamentId = Intent.Tournament.TournamentId;
                var boardData = await LazySingleton<SolitaireGameplayManager>.Instance.GetBoardData(tournamentId, Intent.IsNewGame);
                _currentScore = boardData.Score;

                // Only a new game runs card preparation; a resumed game is shown with the board
                // exactly as loaded.
                if (Intent.IsNewGame)
                {
                    PrepareCardsForNewGame(boardData);
                }

                _isGamePaused = false;
                _pauseGameplayHelper = new SolitairePauseGameplayHelper(tournamentId,
                    Intent.GameplayUserData.PauseTimeLeft,
                    ReinitTimerForActiveTournament,
                    ResumeGameplayAndTournament);

                // Removing before adding keeps a single subscription if StartGameplay runs more
                // than once on the same controller.
                Application.focusChanged -= OnAppStateChange;
                Application.focusChanged += OnAppStateChange;

                ShowView(new SolitaireGameplayScreenViewIntent
                {
                    BoardData = boardData,
                    TimeLeft = Intent.GameplayUserData.TimeLeft,
                    IsNewGame = Intent.IsNewGame,
                    IsOnPause = Intent.GameplayUserData.IsOnPause
                });

                // The saved pause is applied after ShowView, so the view already exists when the
                // helper pauses it with the stored pause time left.
                if (Intent.GameplayUserData.IsOnPause)
                {
                    _isGamePaused = true;
                    _pauseGameplayHelper.PauseTournamentGame(Intent.GameplayUserData.PauseTimeLeft);
                }

                LazySingleton<LoadingHUDManager>.Instance.Hide();
            }
            catch (System.Exception e)
            {
                LazySingleton<LoadingHUDManager>.Instance.Hide();
                Debug.LogError(e);
                ResetFlags();
                // ParentTcs may be null. TrySetResult does not throw when the task is already
                // completed.
                Intent.ParentTcs?.TrySetResult(false);
                Close();
            }
        }

        protected override void OnViewUnloadFinished()
        {
            base.OnViewUnloadFinished();

            Application.focusChanged -= OnAppStateChange;
        }
    }
}
