/*
 * A tournament gameplay screen where the player types a score into an input field while a
 * once-a-second countdown runs. Show copies the tournament and player state, builds a
 * PauseGameplayHelper with a submit callback and a resume callback, and starts the countdown. When
 * the app loses focus, the typed score is posted and the tournament is paused; when focus returns,
 * the helper resumes. A submit can come from the button, the countdown or the helper's callback.
 * It posts the score, refreshes streaks unless this is a replay, submits the tournament and opens
 * the leaderboard popup, while _canSubmit blocks overlapping submits.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.LoadingHUD.Managers;
using IxbeLor.Leaderboard.Controllers;
using IxbeLor.Managers;
using IxbeLor.PausedGameplay;
using IxbeLor.Streaks.Managers;
using TMPro;
using UnityEngine;
using IxbeLor.Core.Sound;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.Managers;
using IxbeLor.User.Managers;

namespace NorriTro
{
    public class TestGameplayDisplayController : MonoBehaviour
    {
        /// <summary>
        /// Parsed with int.Parse on pause, on submit and on timeout; an empty field counts as 0,
        /// except on the submit button, where it submits nothing.
        /// </summary>
        [SerializeField] private TMP_InputField scoreAmountInputField;

        [SerializeField] private TextMeshProUGUI timerText;

        [SerializeField] private TextMeshProUGUI currentScoreText;

        private string _tournamentId;
        /// <summary>
        /// Set by Show and reduced by one each second while the game is not paused.
        /// </summary>
        private long currentTimeInSecLeft;
        /// <summary>
        /// Caller's completion source; it is passed to the leaderboard popup on success and set to
        /// false if submission throws.
        /// </summary>
        private TaskCompletionSource<bool> _parentTcs;
        private bool _isPlayAgain;
        private string _streakId;
        /// <summary>
        /// Pause time handed to each new PauseGameplayHelper; on resume it is refreshed from the
        /// old helper and then from the server.
        /// </summary>
        private long _defaultPauseTimeLeft;
        private PauseGameplayHelper _pauseGameplayHelper;
        /// <summary>
        /// Cleared when SubmitScore starts; set again by Show, after an error, or when a submit
        /// finishes.
        /// </summary>
        private bool _canSubmit = true;

        private void OnEnable()
        {
            // OnDisable removes this handler, so focus changes only reach the screen while it is
            // enabled.
            Application.focusChanged += OnAppStateChange;
        }

        private void OnDisable()
        {
            Application.focusChanged -= OnAppStateChange;
        }

        /// <summary>
        /// Pauses the helper only if the game is not already paused.
        /// </summary>
        private void OnCalling((string data, bool isMusicEnabled, bool isSoundEnabled, bool isVibrationEnabled, bool) obj)
        {
            if (!_pauseGameplayHelper.IsGamePaused) _pauseGameplayHelper?.OnAppPause();
        }

        /// <summary>
        /// Losing focus goes through PauseTournamentGame so the score and the pause reach the
        /// server; regaining focus only resumes the local helper.
        /// </summary>
        private void OnAppStateChange(bool hasFocus)
        {
            if (!hasFocus)
                PauseTournamentGame();
            else
                _pauseGameplayHelper?.OnAppResume();
        }

        /// <summary>
        /// Both server calls are fire-and-forget, so the helper pauses without waiting for them.
        /// </summary>
        private void PauseTournamentGame()
        {
            LazySingleton<TournamentsManager>.Instance
                .PostTournamentScoreAsync(_tournamentId, LazySingleton<UserManager>.Instance.UserData.UserId,
                    int.Parse(scoreAmountInputField.text.IsNullOrEmpty() ? "0" : scoreAmountInputField.text))
                .FireAndForget();
            LazySingleton<TournamentsManager>.Instance.PauseTournament(_tournamentId).FireAndForget();
            _pauseGameplayHelper?.OnAppPause();
        }


        /// <summary>
        /// The tournament ID and pause time must be set before InitPauseGameplayHelper, because the
        /// helper is built from them.
        /// </summary>
        public void Show(Tournament tournament, GameplayUserData gameplayUserData, bool isPlayAgain,
            TaskCompletionSource<bool> parentTcs = null)
        {
            _tournamentId = tournament.TournamentId;
            _isPlayAgain = isPlayAgain;
            _defaultPauseTimeLeft = gameplayUserData.PauseTimeLeft;
            InitPauseGameplayHelper();
            _parentTcs = parentTcs;

            currentScoreText.text = $"{gameplayUserData.Score}";
            currentTimeInSecLeft = gameplayUserData.TimeLeft;
            // Activated before StartCoroutine, since Unity cannot start a coroutine on an inactive
            // object.
            gameObject.SetActive(true);

            StartCoroutine(CountDownTimer());

            // Reset each time the screen is shown.
            _canSubmit = true;

            // If the server reports the game as already paused, it is paused again here, after the
            // countdown has started.
            if (gameplayUserData.IsOnPause)
                PauseTournamentGame();
        }

        private void InitPauseGameplayHelper()
        {
            // Submit callback is SubmitGameplayScore; the resume callback starts a fire-and-forget
            // server resume.
            _pauseGameplayHelper = new PauseGameplayHelper(_tournamentId, _defaultPauseTimeLeft, SubmitGameplayScore, () =>
            {
                ResumeTournamentAndUpdatePauseTimeLeft().FireAndForget();
                return;
            });
        }

        /// <summary>
        /// Takes the pause time left from the old helper, replaces it with the server's value when
        /// the response carries one, and then builds a new helper.
        /// </summary>
        private async Task ResumeTournamentAndUpdatePauseTimeLeft()
        {
            _defaultPauseTimeLeft = _pauseGameplayHelper.CurrentPauseTimeLeft;
            var serverMessage = await LazySingleton<TournamentsManager>.Instance.ResumeTournamentAsync(_tournamentId);
            if (serverMessage.Response?.Data?.PauseTimeLeft != null)
                _defaultPauseTimeLeft = serverMessage.Response.Data.PauseTimeLeft;
            // If the game was paused again during the await, the current helper is kept.
            if (!_pauseGameplayHelper.IsGamePaused) 
                InitPauseGameplayHelper();
        }

        public void OnSubmitClicked()
        {
            // Ignored while a submit is running.
            if (!_canSubmit) return;
            if (!string.IsNullOrEmpty(scoreAmountInputField.text))
                SubmitScore(int.Parse(scoreAmountInputField.text), true, _isPlayAgain);
        }


        public void OnAddOnePointClicked()
        {
            UpdateScore();
        }

        /// <summary>
        /// Posts one point to the server and logs any failure; the local score text is not changed.
        /// </summary>
        async void UpdateScore()
        {
            try
            {
                await LazySingleton<TournamentsManager>.Instance
                    .PostTournamentScoreAsync(_tournamentId, LazySingleton<UserManager>.Instance.UserData.UserId, 1);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// Each server error shows ErrorHandler with a retry that calls this method again with the
        /// same arguments, and re-enables submitting.
        /// </summary>
        private async void SubmitScore(int scoreAmount, bool isNeedOpenResults, bool isPlayAgain)
        {
            _canSubmit = false;
            // Stops the countdown so it cannot start a second submit while this one runs.
            StopAllCoroutines();

            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            LazySingleton<LoadingHUDManager>.Instance.Show();
            try
            {
                var serverMessage = await LazySingleton<TournamentsManager>.Instance
                    .PostTournamentScoreAsync(_tournamentId, LazySingleton<UserManager>.Instance.UserData.UserId,
                        scoreAmount);
                LazySingleton<LoadingHUDManager>.Instance.Hide();
                if (serverMessage.InternalError.HasValue)
                {
                    ErrorHandler.HandleError(serverMessage.InternalError.Value,
                        () => { SubmitScore(scoreAmount, isNeedOpenResults, isPlayAgain); }, null,
                        "debug_screen");
                    _canSubmit = true;
                    return;
                }

                LazySingleton<LoadingHUDManager>.Instance.Show();

                if (!isPlayAgain) // to avoid 2 rewards for one tournament play
                {
                    await LazySingleton<StreaksManager>.Instance.UpdateStreaksStatus();
                    // On replays, _streakId keeps whatever an earlier submit on this instance
                    // stored, or null.
                    _streakId = LazySingleton<StreaksManager>.Instance.StreakId;
                }

                var serverMessageSubmit = await LazySingleton<TournamentsManager>.Instance
                    .TournamentSubmitAsync(_tournamentId, isPlayAgain, _streakId);
                LazySingleton<LoadingHUDManager>.Instance.Hide();
                if (serverMessageSubmit.InternalError != null)
                {
                    ErrorHandler.HandleError(serverMessageSubmit.InternalError.Value,
                        () => { SubmitScore(scoreAmount, isNeedOpenResults, isPlayAgain); }, null,
                        "debug_screen");
                    _canSubmit = true;
                    return;
                }

                // Popup fields are copied from the submit response; ClaimReward falls back to
                // false when data is missing.
                var templateId = serverMessageSubmit.Response?.Data?.Tournament.Settings.TemplateId;
                var winnerData = new LeaderboardPopupIntent
                {
                    TournamentId = serverMessageSubmit.Response?.Data?.Tournament.TournamentId,
                    ClaimReward = serverMessageSubmit.Response?.Data?.Tournament.NeedToClaimRewards ?? false,
                    IsPostTournament = true,
                    TrophyRoyalePoints = serverMessageSubmit.Response?.Data?.Tournament.TrophyRoyalePoints,
                    PlayAgainData = serverMessageSubmit.Response?.Data?.PlayAgainData,
                    ParentTcs = _parentTcs,
                    TemplateId = templateId,
                    ReplayData = serverMessageSubmit.Response?.Data?.Tournament.Settings.Replay
                };

                PopupNavManager.Instance.ShowPopup<LeaderboardPopupController>(winnerData);
                // Clears the input and hides the screen once the popup has been shown.
                scoreAmountInputField.text = "";
                gameObject.SetActive(false);
            }
            catch (Exception e)
            {
                // Any exception hides the HUD, logs the message and completes the caller's task
                // with false; _canSubmit is then reset below.
                LazySingleton<LoadingHUDManager>.Instance.Hide();
                Debug.LogError(e.Message);
                _parentTcs?.TrySetResult(false);
            }

            _canSubmit = true;
        }

        /// <summary>
        /// Paused seconds are not counted. With TimeLeft 3, three unpaused ticks show 2, 1, 0 and
        /// then submit; with TimeLeft 0 the loop is skipped and the submit happens at once.
        /// </summary>
        private IEnumerator CountDownTimer()
        {
            while (currentTimeInSecLeft != 0)
            {
                yield return new WaitForSeconds(1f);

                if (!_pauseGameplayHelper.IsGamePaused)
                {
                    currentTimeInSecLeft--;
                    timerText.text = $"{currentTimeInSecLeft}";
                }
            }

            SubmitGameplayScore();
        }

        /// <summary>
        /// Used by the countdown and by the pause helper; empty input submits 0, and
        /// isNeedOpenResults is false.
        /// </summary>
        private void SubmitGameplayScore()
        {
            SubmitScore(!string.IsNullOrEmpty(scoreAmountInputField.text) ? int.Parse(scoreAmountInputField.text) : 0,
                false, _isPlayAgain);
        }
    }
}
