/*
 * Runs a timed solitaire tournament round on the gameplay screen, from building the board through
 * scoring to submitting the final score and showing a leaderboard. Show picks one of three start
 * paths by onboarding status: a fixed tutorial board, a welcome board fetched from the onboarding
 * manager, or the regular game. FinishGame later branches on the same status to the matching
 * finish path. Score and time bonus live in fields updated by the board and timer events attached
 * in SubscribeToEvents, and the timer tick also drives periodic progress saves. When the board can
 * auto-resolve, the finish flow starts early and parks its submit response in a field that
 * FinishDefaultGame polls for.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.Navigation.Managers;
using Features.Gameplay.Data;
using Managers;
using Features.GameplayFinalScore;
using Features.GameplayHowToPlay;
using Features.GameplayOnboarding;
using Features.GameplaySettings;
using Features.GameplaySubmit;
using Features.Leaderboard;
using IxbeLor;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Utils;
using IxbeLor.Leaderboard.Controllers;
using IxbeLor.LoadingHUD.Managers;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.Controllers;
using IxbeLor.Tournaments.Managers;
using UnityEngine;

namespace Features.Gameplay{
    public partial class SolitaireGameplayScreenController : NavViewController<
            SolitaireGameplayScreenView,
            SolitaireGameplayScreenControllerIntent,
            SolitaireGameplayScreenViewIntent>
    {
        /// <summary>
        /// Number of timer ticks between automatic progress saves in OnTimerTick; also the reset
        /// value of _timeLeftToSaveProgress.
        /// </summary>
        private const int PeriodOfSavingProgressSec = 30;
        /// <summary>
        /// Round length in seconds for tutorial and welcome boards, used both as the view's
        /// starting TimeLeft and as the divisor in GetTimeBonusAmount.
        /// </summary>
        private const int DurationForTutorialTournament = 299;

        /// <summary>
        /// Once the time left falls to this many seconds or fewer, OnTimerTick stops counting
        /// toward periodic saves.
        /// </summary>
        public const int MaxPossibleDelayInSeconds = 30;

        /// <summary>
        /// Score before the last accepted change. It is passed to the view so it can show the move
        /// from old to new, and OnScoreUpdated drops positive undo amounts while it is zero.
        /// </summary>
        private int _prevScore;
        private int _currentScore;
        /// <summary>
        /// Bonus computed from remaining time by OnBoardResolved; added to _currentScore for the
        /// displayed and logged totals.
        /// </summary>
        private int _timeBonusScore;
        /// <summary>
        /// Countdown in timer ticks until the next periodic save.
        /// </summary>
        private int _timeLeftToSaveProgress;
        private bool IsFirstMoveDone => View.IsFirstMoveDone;

        /// <summary>
        /// Set once any finish path begins. It blocks pause handling, periodic saves and
        /// SaveGameResults. It also tells FinishDefaultGame whether OnBoardReadyToResolve has
        /// already started a submit.
        /// </summary>
        private bool _isFinishFlowStarted;
        private bool _isGamePaused;
        private bool _isEventsSubscribed;
        /// <summary>
        /// Guards Show against starting a second game while one runs; cleared by FinishGame and
        /// ResetFlags.
        /// </summary>
        private bool _isGameStarted;

        private SolitairePauseGameplayHelper _pauseGameplayHelper;

        /// <summary>
        /// Submit result produced by OnBoardReadyToResolve while the resolve animation plays.
        /// FinishDefaultGame waits for it to become non-null instead of submitting again. Show
        /// resets it to null.
        /// </summary>
        private ServerResponseMessage<SubmitTournamentScoreResponse> _submitTournamentResponseDuiringAnimation;


        /// <summary>
        /// The _isEventsSubscribed flag makes repeated calls harmless, so each handler is attached
        /// once and runs once per event.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            if (!_isEventsSubscribed)
            {
                _isEventsSubscribed = true;
                base.SubscribeToEvents();
                View.SubmitClicked += SubmitClicked;

                View.SettingsClicked += SettingsClicked;
                View.TimerFinished += OnTimerFinished;
                View.TimerTick += OnTimerTick;
                View.SkipOnboardingClicked += SkipOnboardingClicked;

                BoardView.ScoreUpdated += OnScoreUpdated;
                BoardView.BoardResolved += OnBoardResolved;
                BoardView.ReadyToFinish += OnReadyToFinish;

                BoardView.BoardReadyToResolve += OnBoardReadyToResolve;
            }
        }

        /// <summary>
        /// Detaches every handler attached in SubscribeToEvents and clears the flag, so a later
        /// SubscribeToEvents attaches them again. Unlike subscribing, this runs without checking
        /// the flag.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();

            View.SubmitClicked -= SubmitClicked;

            View.SettingsClicked -= SettingsClicked;
            View.TimerFinished -= OnTimerFinished;
            View.TimerTick -= OnTimerTick;
            View.SkipOnboardingClicked -= SkipOnboardingClicked;

            BoardView.ScoreUpdated -= OnScoreUpdated;
            BoardView.BoardResolved -= OnBoardResolved;
            BoardView.ReadyToFinish -= OnReadyToFinish;
            BoardView.BoardReadyToResolve -= OnBoardReadyToResolve;
            _isEventsSubscribed = false;
        }

        /// <summary>
        /// Acts only in a regular game that has not started finishing. Losing focus pauses once,
        /// guarded by _isGamePaused, and saves progress through PauseGameplay. Regaining focus only
        /// notifies the helper and does not clear the paused flag here.
        /// </summary>
        private void OnAppStateChange(bool hasFocus)
        {
            if (Intent.GameplayOnboardingStatus == GameplayOnboardingStatus.Completed && !_isFinishFlowStarted)
            {
                if (!hasFocus)
                {
                    if (!_isGamePaused)
                    {
                        _pauseGameplayHelper?.OnAppPause();
                        PauseGameplay();
                    }
                }
                else
                {
                    _pauseGameplayHelper?.OnAppResume();
                }
            }
        }

        /// <summary>
        /// Returns at once if a game is already running; otherwise it resets per-game state and the
        /// manager's data before dispatching on onboarding status. The reset must come before the
        /// start methods because StartWelcomeTournament overwrites _currentScore with the fetched
        /// board's score.
        /// </summary>
        public override void Show(object intent)
        {
            if (_isGameStarted)
            {
                return;
            }

            _isGameStarted = true;

            _isFinishFlowStarted = false;
            _submitTournamentResponseDuiringAnimation = null;

            SetControllerIntent(intent);

            _prevScore = 0;
            _currentScore = 0;
            _timeBonusScore = 0;
            _timeLeftToSaveProgress = PeriodOfSavingProgressSec;

            LazySingleton<SolitaireGameplayManager>.Instance.ResetDataForNewGame();

            switch (Intent.GameplayOnboardingStatus)
            {
                // An Undefined status ends the screen and reports false to the caller's task
                // source.
                case GameplayOnboardingStatus.Undefined:
                    Debug.LogError("unknown GameplayOnboardingStatus");
                    Intent.ParentTcs?.SetResult(false);
                    Close();
                    break;
                case GameplayOnboardingStatus.TutorialTournament:
                    StartTutorialTournament();
                    break;
                case GameplayOnboardingStatus.WelcomeTournament:
                    StartWelcomeTournament();
                    break;
                case GameplayOnboardingStatus.Completed:
                    StartDefaultGameplay();
                    break;
                // Values outside the enum throw.
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Lets Show start the regular path without awaiting it.
        /// </summary>
        private async void StartDefaultGameplay()
        {
            await StartGameplay();
        }

        /// <summary>
        /// Builds a fixed tutorial board: four empty columns, a deck of filler cards ending in
        /// three named cards, three empty hand piles, and seven foundation piles, each ending in a
        /// card created with the third argument true. Because the columns are empty,
        /// PrepareCardsForNewGame leaves the deck as built. The view starts paused with TimeLeft
        /// 299, and the start is logged to analytics.
        /// </summary>
        private void StartTutorialTournament()
        {
            var columnsCards = new List<List<CardData>>();
            columnsCards.Add(new List<CardData>());
            columnsCards.Add(new List<CardData>());
            columnsCards.Add(new List<CardData>());
            columnsCards.Add(new List<CardData>());

            var deckCards = new List<CardData>();
            deckCards.Add(new CardData(CardType.Clubs, CardValue.Two));
            deckCards.Add(new CardData(CardType.Clubs, CardValue.Two));
            deckCards.Add(new CardData(CardType.Clubs, CardValue.Two));
            deckCards.Add(new CardData(CardType.Clubs, CardValue.Two));
            deckCards.Add(new CardData(CardType.Clubs, CardValue.Two));
            deckCards.Add(new CardData(CardType.Clubs, CardValue.Two));
            deckCards.Add(new CardData(CardType.Clubs, CardValue.Two));
            deckCards.Add(new CardData(CardType.Clubs, CardValue.Two));
            deckCards.Add(new CardData(CardType.Clubs, CardValue.Two));
            deckCards.Add(new CardData(CardType.Clubs, CardValue.Two));
            deckCards.Add(new CardData(CardType.Clubs, CardValue.Two));
            deckCards.Add(new CardData(CardType.Clubs, CardValue.Two));
            deckCards.Add(new CardData(CardType.Clubs, CardValue.Two));
            deckCards.Add(new CardData(CardType.Clubs, CardValue.Two));
            deckCards.Add(new CardData(CardType.Clubs, CardValue.Two));
            deckCards.Add(new CardData(CardType.Clubs, CardValue.Two));
            deckCards.Add(new CardData(CardType.Clubs, CardValue.Two));
            deckCards.Add(new CardData(CardType.Clubs, CardValue.Two));
            deckCards.Add(new CardData(CardType.Clubs, CardValue.Two));
            deckCards.Add(new CardData(CardType.Clubs, CardValue.Two));
            deckCards.Add(new CardData(CardType.Clubs, CardValue.Two));
            deckCards.Add(new CardData(CardType.Hearts, CardValue.Jack));
            deckCards.Add(new CardData(CardType.Spades, CardValue.King));
            deckCards.Add(new CardData(CardType.Diamonds, CardValue.King));

            var handCards = new List<List<CardData>>();
            handCards.Add(new List<CardData>());
            handCards.Add(new List<CardData>());
            handCards.Add(new List<CardData>());

            var foundationCards = new List<List<CardData>>();
            foundationCards.Add(new List<CardData>
            {
                new CardData(CardType.Diamonds, CardValue.Ace, true)
            });
            foundationCards.Add(new List<CardData>
            {
                new CardData(CardType.Clubs, CardValue.Two),
                new CardData(CardType.Clubs, CardValue.Ace, true)
            });
            foundationCards.Add(new List<CardData>
            {
                new CardData(CardType.Clubs, CardValue.Two),
                new CardData(CardType.Hearts, CardValue.Three),
                new CardData(CardType.Hearts, CardValue.King, true),
            });
            foundationCards.Add(new List<CardData>
            {
                new CardData(CardType.Clubs, CardValue.Two),
                new CardData(CardType.Clubs, CardValue.Two),
                new CardData(CardType.Clubs, CardValue.Four),
                new CardData(CardType.Diamonds, CardValue.Two, true),
            });
            foundationCards.Add(new List<CardData>
            {
                new CardData(CardType.Clubs, CardValue.Two),
                new CardData(CardType.Clubs, CardValue.Two),
                new CardData(CardType.Clubs, CardValue.Two),
                new CardData(CardType.Clubs, CardValue.Two),
                new CardData(CardType.Spades, CardValue.Queen, true),
            });
            foundationCards.Add(new List<CardData>
            {
                new CardData(CardType.Clubs, CardValue.Two),
                new CardData(CardType.Clubs, CardValue.Two),
                new CardData(CardType.Clubs, CardValue.Two),
                new CardData(CardType.Clubs, CardValue.Two),
                new CardData(CardType.Clubs, CardValue.Two),
                new CardData(CardType.Spades, CardValue.Jack, true),
            });
            foundationCards.Add(new List<CardData>
            {
                new CardData(CardType.Clubs, CardValue.Two),
                new CardData(CardType.Clubs, CardValue.Two),
                new CardData(CardType.Clubs, CardValue.Two),
                new CardData(CardType.Clubs, CardValue.Two),
                new CardData(CardType.Clubs, CardValue.Two),
                new CardData(CardType.Clubs, CardValue.Two),
                new CardData(CardType.Diamonds, CardValue.Queen, true),
            });
            var boardData = new BoardData(columnsCards, deckCards, handCards, foundationCards, 0);

            PrepareCardsForNewGame(boardData);

            // IsOnPause true starts the round with the timer stopped.
            ShowView(new SolitaireGameplayScreenViewIntent
            {
                BoardData = boardData,
                TimeLeft = DurationForTutorialTournament,
                IsOnPause = true,
                IsNewGame = true,
                GameplayOnboardingStatus = GameplayOnboardingStatus.TutorialTournament
            });

            MonoSingleton<Analytics>.Instance.LogEvent(action: "started",
                @object: "tutorial",
                screen: "onboarding");
        }


        /// <summary>
        /// Shows the loading HUD while the welcome board is fetched, seeds _currentScore with the
        /// board's stored score, and shows the view unpaused with the tutorial duration. On any
        /// failure it hides the HUD and clears the game-started flag so Show can run again. It then
        /// reports false to the caller's task source and closes the screen.
        /// </summary>
        private async void StartWelcomeTournament()
        {
            try
            {
                LazySingleton<LoadingHUDManager>.Instance.Show();
                var boardData = await LazySingleton<SolitaireOnboardingManager>.Instance.GetWelcomeTournamentBoardData();
                _currentScore = boardData.Score;
                PrepareCardsForNewGame(boardData);

                ShowView(new SolitaireGameplayScreenViewIntent
                {
                    BoardData = boardData,
                    TimeLeft = DurationForTutorialTournament,
                    IsOnPause = false,
                    IsNewGame = true,
                });

                LazySingleton<LoadingHUDManager>.Instance.Hide();
            }
            catch (System.Exception e)
            {
                LazySingleton<LoadingHUDManager>.Instance.Hide();
                Debug.LogError(e);
                ResetFlags();
                Intent.ParentTcs?.SetResult(false);
                Close();
            }
        }
        
        /// <summary>
        /// Moves every column card into the deck, face down, changing the lists in place. The
        /// column list is reversed first, and then each column's cards are reversed before
        /// appending. With columns [A1,A2] and [B1,B2], the deck gains B2,B1,A2,A1 in that order,
        /// and every column ends empty.
        /// </summary>
        private void PrepareCardsForNewGame(BoardData boardData)
        {
            boardData.ColumnsCards.Reverse();
            foreach (var cards in boardData.ColumnsCards)
            {
                foreach (var card in cards)
                {
                    card.IsOpened = false;
                }

                cards.Reverse();
                boardData.DeckCards.AddRange(cards);
                cards.Clear();
            }
        }

        /// <summary>
        /// Clears _isGameStarted so Show can start a new game, logs the total of score plus bonus
        /// with the tournament id, then runs the finish path matching the onboarding status. Only
        /// the regular path receives isTimeBonusAlreadyCalculated.
        /// </summary>
        private void FinishGame(bool isTimeBonusAlreadyCalculated = false)
        {
            _isGameStarted = false;

            MonoSingleton<Analytics>.Instance.LogEvent("completed", "tournament", "home", null, null, null,
                Intent.Tournament.TournamentId, null, null, null, null,
                $"final_score = {_currentScore + _timeBonusScore}");

            switch (Intent.GameplayOnboardingStatus)
            {
                case GameplayOnboardingStatus.Undefined:
                    Debug.LogError("unknown GameplayOnboardingStatus");
                    Intent.ParentTcs?.SetResult(false);
                    Close();
                    break;
                case GameplayOnboardingStatus.TutorialTournament:
                    FinishTutorialGame();
                    break;
                case GameplayOnboardingStatus.WelcomeTournament:
                    FinishWelcomeGame();
                    break;
                case GameplayOnboardingStatus.Completed:
                    FinishDefaultGame(isTimeBonusAlreadyCalculated);
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Saves the final board and score through the game manager, then submits the tournament
        /// score. It waits for both the submit and uiTask before returning the submit result. When
        /// isBoardPreResolved is true, the saved board is synthesized: an empty deck, seven empty
        /// columns and a complete foundation from GetResolvedFoundationCards. Hand cards still come
        /// from the view.
        /// </summary>
        private async Task<ServerResponseMessage<SubmitTournamentScoreResponse>> SubmitFinalScore(Task uiTask, int scoreSum, bool isBoardPreResolved)
        {
            var gameManager = LazySingleton<SolitaireGameplayManager>.Instance;
            var tournamentId = Intent.Tournament.TournamentId;
            var score = scoreSum;
            var deck = isBoardPreResolved ? new List<CardData>() : View.DeckCards;
            var columns = isBoardPreResolved
                ? new List<List<CardData>> { new(), new(), new(), new(), new(), new(), new() }
                : View.ColumnCards;
            var foundaitionCards = isBoardPreResolved ? GetResolvedFoundationCards() : View.FoundationCards;
            await gameManager.UpdateGameResults(tournamentId, score, deck, columns, foundaitionCards, View.HandCards, true);
            // The submit starts only after the save above has completed.
            var tournamentSubmitTask = SubmitTournemantScore();
            
            // Waiting on uiTask as well means callers get the result only after the popup task
            // they passed has finished.
            await Task.WhenAll(uiTask,tournamentSubmitTask);
            
            return tournamentSubmitTask.Result;
        }

        /// <summary>
        /// Regular finish. It starts the final score popup first. Then it either reuses the submit
        /// started by OnBoardReadyToResolve, when the finish flow was already running, or stops
        /// dragging, waits for card motion to end and submits itself. It then shows the leaderboard
        /// and closes; any exception reports false to the caller and closes.
        /// </summary>
        private async void FinishDefaultGame(bool isTimeBonusAlreadyCalculated)
        {
            // Captures the flag before setting it, so the first caller to reach a finish submits
            // and a later one waits for the parked result.
            var isFinishFlowAlreadyStarted = _isFinishFlowStarted;
            _isFinishFlowStarted = true;
            try
            {
                var showResultsTask = GameplayPopupNavManager.Instance.ShowPopupAndWaitResultAsync<GameplayFinalScorePopupController, bool>(
                    new GameplayFinalScoreIntent
                    {
                        ScoreAmount = _currentScore,
                        TimeBonusAmount = isTimeBonusAlreadyCalculated ? 0 : _timeBonusScore,
                        BestTodayAmount = Intent.BestScore.BestTodayScore,
                        BestAllTimeAmount = Intent.BestScore.BestEverScore,
                    });

                ServerResponseMessage<SubmitTournamentScoreResponse> submitResults;
                if (isFinishFlowAlreadyStarted)
                {
                    // Polls every 100 ms and continues only once OnBoardReadyToResolve has stored
                    // its submit result.
                    while (_submitTournamentResponseDuiringAnimation == null)
                    {
                        await Task.Delay(100);
                    }
                    submitResults = _submitTournamentResponseDuiringAnimation;
                    await showResultsTask;
                }
                else
                {
                    View.StopCardDrag();
                    // Polling until movement ends means the piles read for the submit are not
                    // taken mid-move.
                    while (View.IsCardMovementInProgress) //stop card movement
                    {
                        await Task.Delay(100);
                    }

                    // Example: score 500 with bonus 120 submits 620, or 500 if the bonus is
                    // flagged as already counted. The same flag also makes SubmitFinalScore send
                    // the synthetic resolved board.
                    var scoreForSubmit = isTimeBonusAlreadyCalculated ? _currentScore : _currentScore + _timeBonusScore;
                    submitResults = await SubmitFinalScore(showResultsTask, scoreForSubmit, isTimeBonusAlreadyCalculated);
                }
                
                await ShowLeaderboard(submitResults);

                Close();
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
                Intent.ParentTcs?.SetResult(false);
                Close();
            }
        }

        /// <summary>
        /// Tutorial finish. It shows the final score popup with the round total as both best scores
        /// and saves that total through the onboarding manager. It then opens the tutorial
        /// leaderboard popup with a fixed player count of 5 and closes the screen. No tournament
        /// submit call is made here, and collecting the reward finishes the tutorial and opens the
        /// welcome-tournament onboarding popup.
        /// </summary>
        private async void FinishTutorialGame()
        {
            await GameplayPopupNavManager.Instance.ShowPopupAndWaitResultAsync<GameplayFinalScorePopupController, bool>(
                new GameplayFinalScoreIntent
                {
                    ScoreAmount = _currentScore,
                    TimeBonusAmount = _timeBonusScore,
                    BestTodayAmount = _currentScore + _timeBonusScore,
                    BestAllTimeAmount = _currentScore + _timeBonusScore,
                });
            LazySingleton<SolitaireOnboardingManager>.Instance.SaveScoreForTutorialTournament(_currentScore +
                _timeBonusScore);
            // ShowPopup is not awaited, so Close runs right after the leaderboard opens; the
            // caller's task source goes to the popup through ParentTcs.
            PopupNavManager.Instance.ShowPopup<SolitaireLeaderboardPopupController>(new LeaderboardPopupIntent
            {
                TournamentId = "TutorialTournament",
                TemplateId = "TutorialTournament",
                ClaimReward = true,
                ParentTcs = Intent.ParentTcs,
                IsPostTournament = true,
                CurrentPlayerAmount = 5,
                OnCollect = () =>
                {
                    LazySingleton<SolitaireOnboardingManager>.Instance.FinishTutorialTournament();
                    PopupNavManager.Instance.ShowPopup<GameplayWelcomeTournamentOnboardingPopupController>();
                }
            });
            Close();
        }

        /// <summary>
        /// Same shape as the tutorial finish but for the welcome round: it logs completion first,
        /// and collecting the reward calls FinishWelcomeTournament. It is reached from
        /// OnBoardReadyToResolve as well as from FinishGame.
        /// </summary>
        private async void FinishWelcomeGame()
        {
            MonoSingleton<Analytics>.Instance.LogEvent(action: "completed",
                @object: "welcome_tournament",
                screen: "onboarding");

            await GameplayPopupNavManager.Instance.ShowPopupAndWaitResultAsync<GameplayFinalScorePopupController, bool>(
                new GameplayFinalScoreIntent
                {
                    ScoreAmount = _currentScore,
                    TimeBonusAmount = _timeBonusScore,
                    BestTodayAmount = _currentScore + _timeBonusScore,
                    BestAllTimeAmount = _currentScore + _timeBonusScore,
                });
            LazySingleton<SolitaireOnboardingManager>.Instance.SaveScoreForWelcomeTournament(_currentScore + _timeBonusScore);
            PopupNavManager.Instance.ShowPopup<SolitaireLeaderboardPopupController>(new LeaderboardPopupIntent
            {
                TournamentId = "WelcomeTournament",
                TemplateId = "WelcomeTournament",
                ClaimReward = true,
                ParentTcs = Intent.ParentTcs,
                IsPostTournament = true,
                CurrentPlayerAmount = 5,
                OnCollect = LazySingleton<SolitaireOnboardingManager>.Instance.FinishWelcomeTournament
            });
            Close();
        }

        /// <summary>
        /// Handles a board that can finish itself; scoreForAutoResolvedCards is added to the
        /// current score. Setting _isFinishFlowStarted first stops periodic saves and makes a later
        /// FinishDefaultGame wait for the response stored here. Welcome rounds wait until the
        /// view's finish animation is running and then finish locally. Other rounds submit at once.
        /// Example: score 400 plus 100 with 150 of 300 seconds left submits 500 + 500*150/300 =
        /// 750.
        /// </summary>
        private async void OnBoardReadyToResolve(int scoreForAutoResolvedCards)
        {
            _isFinishFlowStarted = true;
            View.OnBoardReadyToResolve();

            var scorePreSubmit = _currentScore + scoreForAutoResolvedCards;
            View.ContinueResolveBoardAnimation();
            if (Intent.GameplayOnboardingStatus == GameplayOnboardingStatus.WelcomeTournament)
            {
                while (!View.IsFinishAnimationFlowInProgress)
                {
                    await Task.Delay(100);
                }

                FinishWelcomeGame();
            }
            else
            {
                // Submits with the synthetic resolved board and parks the result for
                // FinishDefaultGame.
                _submitTournamentResponseDuiringAnimation = await SubmitFinalScore(Task.CompletedTask, scorePreSubmit + GetTimeBonusAmount(scorePreSubmit), true);
            }
        }

        /// <summary>
        /// Stops the timer, marks the game paused, saves progress, and tells the tournament service
        /// to pause without waiting for it.
        /// </summary>
        private void PauseGameplay()
        {
            View.PauseTimer(true);
            _isGamePaused = true;
            SaveGameResults();
            LazySingleton<TournamentsManager>.Instance.PauseTournament(Intent.Tournament.TournamentId).FireAndForget();
        }

        /// <summary>
        /// Restarts only the view timer; ResumeGameplayAndTournament also resumes the tournament.
        /// </summary>
        private void ResumeGameplay()
        {
            View.ResumeTimer(true);
            _isGamePaused = false;
        }

        /// <summary>
        /// Saves the board and score only after the first move and before any finish flow. It first
        /// waits until the card counts across the four views' piles add up to the board's total. It
        /// rechecks every 100 ms up to 50 times, about 5 seconds, and returns without saving if the
        /// counts never match. The pile lists are copied before the unawaited save, though the card
        /// objects themselves are shared.
        /// </summary>
        private async void SaveGameResults()
        {
            if (!IsFirstMoveDone || _isFinishFlowStarted)
            {
                return;
            }

            var amountsOfRetry = 0;
            while (View.DeckCards.Count +
                   View.ColumnCards.Sum(cards => cards.Count) +
                   View.FoundationCards.Sum(cards => cards.Count) +
                   View.HandCards.Sum(cards => cards.Count) != BoardView.AmountOfCardsInGame)
            {
                await Task.Delay(100);
                amountsOfRetry++;
                if (amountsOfRetry >= 50)
                {
                    //one more try failed. Nothing to do.
                    return;
                }
            }

            LazySingleton<SolitaireGameplayManager>.Instance.UpdateGameResults(Intent.Tournament.TournamentId,
                _currentScore,
                new List<CardData>(View.DeckCards),
                CopyCardsInTable(View.ColumnCards),
                CopyCardsInTable(View.FoundationCards),
                CopyCardsInTable(View.HandCards)).FireAndForget();
        }
        
        /// <summary>
        /// A true result from the settings popup ends the round early through the submit flow.
        /// </summary>
        private async void SettingsClicked()
        {
            var result = await GameplayPopupNavManager.Instance.ShowPopupAndWaitResultAsync<GameplaySettingsPopupViewController, bool>();
            if (result)
            {
                View.OnBoardReadyToResolve();
                StartSubmitFlow();
            }
        }

        /// <summary>
        /// Confirming the submit popup ends the round early and logs the seconds left and the
        /// total. The total is read after StartSubmitFlow has set the time bonus, so it includes
        /// that bonus.
        /// </summary>
        private async void SubmitClicked()
        {
            var result = await GameplayPopupNavManager.Instance.ShowPopupAndWaitResultAsync<GameplaySubmitPopupController, bool>(new GameplaySubmitPopupIntent
            {
                GameplayOnboardingStatus = Intent.GameplayOnboardingStatus
            });
            if (result)
            {
                View.OnBoardReadyToResolve();
                StartSubmitFlow();

                MonoSingleton<Analytics>.Instance.LogEvent(action: "viewed",
                    @object: "pop_up",
                    screen: "game",
                    value1: "submit_early",
                    value2: View.GetTimeLeftSec().ToString(),
                    misc: $"final_score = {_currentScore + _timeBonusScore}");
            }
        }

        /// <summary>
        /// Skipping onboarding ends the round through the same submit flow as the submit button.
        /// </summary>
        private void SkipOnboardingClicked()
        {
            MonoSingleton<Analytics>.Instance.LogEvent(action: "clicked",
                @object: "skip",
                screen: "onboarding");
            View.OnBoardReadyToResolve();
            StartSubmitFlow();
        }

        /// <summary>
        /// Closes any open settings, how-to-play or submit popup before the submit flow starts its
        /// own popups.
        /// </summary>
        private void OnTimerFinished()
        {
            GameplayPopupNavManager.Instance.ClosePopup<GameplaySettingsPopupViewController>();
            GameplayPopupNavManager.Instance.ClosePopup<GamePlayHowToPlayPopupViewController>();
            GameplayPopupNavManager.Instance.ClosePopup<GameplaySubmitPopupController>();
            View.OnBoardReadyToResolve();
            StartSubmitFlow();
        }
        
        /// <summary>
        /// Order matters: OnBoardResolved fixes the time bonus from the remaining time before
        /// FinishGame reads it for analytics and the final popup.
        /// </summary>
        private void StartSubmitFlow()
        {
            OnBoardResolved();
            FinishGame();
        }

        /// <summary>
        /// Ignores zero changes, and positive undo amounts while _prevScore is zero, and clamps the
        /// score at zero. Example: score 30 with amount -50 becomes 0, and the view gets 30 as the
        /// previous score.
        /// </summary>
        private void OnScoreUpdated(int amount, bool isUndo)
        {
            if (amount == 0 || (amount > 0 && isUndo && _prevScore == 0))
            {
                return;
            }

            _prevScore = _currentScore;
            if (_currentScore + amount < 0)
            {
                _currentScore = 0;
            }
            else
            {
                _currentScore += amount;
            }

            View.UpdateScore(_prevScore, _currentScore);
        }

        /// <summary>
        /// Snapshots the time bonus from the current score and remaining time; it runs as a board
        /// event and at the start of the submit flow.
        /// </summary>
        private void OnBoardResolved()
        {
            _timeBonusScore = GetTimeBonusAmount(_currentScore);
        }

        /// <summary>
        /// Returns score times seconds left divided by the round duration, in integer math, or 0
        /// once no time is left. Example: score 600 with 90 seconds left in a 300-second round
        /// gives 600*90/300 = 180. Tutorial and welcome rounds divide by the fixed 299 seconds;
        /// others divide by the tournament's configured duration.
        /// </summary>
        private int GetTimeBonusAmount(int score)
        {
            var timeLeftSec = View.GetTimeLeftSec();
            if (timeLeftSec > 0)
            {
                var timeBonus = score * timeLeftSec;
                var duration = Intent.GameplayOnboardingStatus == GameplayOnboardingStatus.TutorialTournament || 
                    Intent.GameplayOnboardingStatus == GameplayOnboardingStatus.WelcomeTournament
                    ? DurationForTutorialTournament
                    : Intent.Tournament.Settings.Duration;
                return timeBonus / duration;
            }

            return 0;
        }

        /// <summary>
        /// Runs when the board is solved. It logs the total using the current bonus field and goes
        /// straight to FinishGame.
        /// </summary>
        private void OnReadyToFinish()
        {
            MonoSingleton<Analytics>.Instance.LogEvent(action: "solved",
                @object: "deck",
                screen: "game",
                misc: $"final_score = {_currentScore + _timeBonusScore}");
            FinishGame();
        }

        /// <summary>
        /// Only regular rounds save periodically. Saving stops in the last 30 seconds and once
        /// finishing starts; otherwise every 30 ticks call SaveGameResults and restart the
        /// countdown. The countdown counts calls, not changes in timeLeftSec.
        /// </summary>
        private void OnTimerTick(double timeLeftSec)
        {
            if (Intent.GameplayOnboardingStatus == GameplayOnboardingStatus.Completed)
            {
                if (timeLeftSec <= MaxPossibleDelayInSeconds || _isFinishFlowStarted)
                {
                    return;
                }

                _timeLeftToSaveProgress--;

                if (_timeLeftToSaveProgress <= 0)
                {
                    SaveGameResults();
                    _timeLeftToSaveProgress = PeriodOfSavingProgressSec;
                }
            }
        }

        /// <summary>
        /// Lets Show start a new game after a failed start or a tournament with no time left.
        /// </summary>
        private void ResetFlags()
        {
            _isGameStarted = false;
        }

        /// <summary>
        /// Fetches the tournament's remaining time behind the loading HUD. A positive value
        /// restarts the view timer; otherwise the game-started flag is cleared and the screen
        /// closes. In both cases the paused flag is cleared and the HUD is hidden.
        /// </summary>
        private async void ReinitTimerForActiveTournament()
        {
            LazySingleton<LoadingHUDManager>.Instance.Show();
            var timeLeft = await LazySingleton<SolitaireGameplayManager>.Instance.TryToGetTimeLeftForActiveTournament();
            if (timeLeft > 0)
            {
                View.ReInitTimer(timeLeft);
            }
            else
            {
                ResetFlags();
                Close();
            }

            _isGamePaused = false;
            LazySingleton<LoadingHUDManager>.Instance.Hide();
        }

        /// <summary>
        /// Resumes the view timer and the tournament; the tournament call is not awaited.
        /// </summary>
        private void ResumeGameplayAndTournament()
        {
            ResumeGameplay();
            LazySingleton<TournamentsManager>.Instance.ResumeTournamentAsync(Intent.Tournament.TournamentId).FireAndForget();
        }
        
        /// <summary>
        /// Submits the tournament score. Errors for an already negative score or a duplicate save
        /// return the response unchanged. Other errors, and a response without data, go to the
        /// error handler, which is given this method to retry. Being static, it reads no controller
        /// state.
        /// </summary>
        private static async Task<ServerResponseMessage<SubmitTournamentScoreResponse>> SubmitTournemantScore()
        {
            var tournamentSubmitResponse = await MonoSingleton<SolitaireGameManager>.Instance.TournamentSubmitAsync();
            if (tournamentSubmitResponse.InternalError != null)
            {
                if(tournamentSubmitResponse.InternalError.Value.ErrorCode == (int) ServerResponseErrorCode.TournamentAlreadyNegativeScore || 
                   tournamentSubmitResponse.InternalError.Value.ErrorCode == (int) ServerResponseErrorCode.TournamentSaveScoreDuplicate)
                {
                    return tournamentSubmitResponse;
                }
                return await SolitaireErrorHandler.HandleErrorAndRetryAsync<ServerResponseMessage<SubmitTournamentScoreResponse>>(tournamentSubmitResponse.InternalError.Value, nameof(SolitaireGameplayScreenController),SubmitTournemantScore);
            }
            if(tournamentSubmitResponse.Response.Data == null)
            {
                return await SolitaireErrorHandler.HandleErrorAndRetryAsync<ServerResponseMessage<SubmitTournamentScoreResponse>>(ErrorCodeHelper.GetHumanizedInternalError(-1), nameof(SolitaireGameplayScreenController),SubmitTournemantScore);   
            }
            return tournamentSubmitResponse;
        }

        /// <summary>
        /// Builds the foundation of a fully solved game: four piles in the order clubs, hearts,
        /// spades, diamonds, each holding Ace to King. That is 52 cards in all, each created with
        /// the third argument true.
        /// </summary>
        private static List<List<CardData>> GetResolvedFoundationCards()
        {
            var cardTypes = new[] { CardType.Clubs, CardType.Hearts, CardType.Spades, CardType.Diamonds };
            var cardValues = new[]
            {
                CardValue.Ace, CardValue.Two, CardValue.Three, CardValue.Four, CardValue.Five, CardValue.Six,
                CardValue.Seven, CardValue.Eight, CardValue.Nine, CardValue.Ten, CardValue.Jack, CardValue.Queen,
                CardValue.King
            };

            var foundationCards = new List<List<CardData>>();
            foreach (var cardType in cardTypes)
            {
                var cards = new List<CardData>();
                foreach (var cardValue in cardValues)
                {
                    cards.Add(new CardData(cardType, cardValue, true));
                }

                foundationCards.Add(cards);
            }

            return foundationCards;
        }
        
        /// <summary>
        /// Fetches the user's tournament status and picks one outcome. Status errors or missing
        /// data go to the error handler, which retries this method. An expired tournament id opens
        /// that tournament's leaderboard, and a refund message opens the refund popup. A nonzero
        /// join-cancel code goes to the error handler. Otherwise the leaderboard for the submitted
        /// tournament opens.
        /// </summary>
        private async Task<bool> ShowLeaderboard(ServerResponseMessage<SubmitTournamentScoreResponse> tournamentSubmitResponse)
        {
            var userTournamentStatus = await LazySingleton<TournamentsManager>.Instance.GetUserTournamentStatusAsync();
            if (userTournamentStatus.InternalError != null)
            {
                return await SolitaireErrorHandler.HandleErrorAndRetryAsync(userTournamentStatus.InternalError.Value, nameof(SolitaireGameplayScreenController), () => ShowLeaderboard(tournamentSubmitResponse));
            }
            if(userTournamentStatus.Response.Data == null)
            {
                return await SolitaireErrorHandler.HandleErrorAndRetryAsync(ErrorCodeHelper.GetHumanizedInternalError(0), nameof(SolitaireGameplayScreenController),() => ShowLeaderboard(tournamentSubmitResponse));   
            }
            
            if (!string.IsNullOrEmpty(userTournamentStatus.Response.Data.ExpiredTournamentId))
            {
                PopupNavManager.Instance.ShowPopup<SolitaireLeaderboardPopupController>(new LeaderboardPopupIntent
                {
                    TournamentId = userTournamentStatus.Response.Data.ExpiredTournamentId,
                    TemplateId = userTournamentStatus.Response.Data.ActiveTournament.Settings.TemplateId,
                    ClaimReward = userTournamentStatus.Response.Data.NeedToClaimExpiredRewards,
                    ParentTcs = Intent.ParentTcs,
                    IsPostTournament = true,
                    TrophyRoyalePoints = tournamentSubmitResponse.Response?.Data?.Tournament.TrophyRoyalePoints,
                    PlayAgainData = tournamentSubmitResponse.Response?.Data?.PlayAgainData,
                    ReplayData = tournamentSubmitResponse.Response?.Data?.Tournament.Settings.Replay
                });
                return true;
            }
            
            if (!string.IsNullOrEmpty(userTournamentStatus.Response.Data.RefundMessage))
            {
                PopupNavManager.Instance.ShowPopup<EntryFeeRefundPopupController>(new EntryFeeRefundIntent { RefundMessage = userTournamentStatus.Response.Data.RefundMessage });
                return true;
            }
            if(userTournamentStatus.Response.Data.JoinCancelledCode != 0)
            {
                return await SolitaireErrorHandler.HandleErrorAndRetryAsync(ErrorCodeHelper.GetHumanizedInternalError(userTournamentStatus.Response.Data.JoinCancelledCode), nameof(SolitaireGameplayScreenController),() => ShowLeaderboard(tournamentSubmitResponse));   
            }
            
            // Submit-response fields are read null-conditionally, so a response without data still
            // opens a leaderboard, with null ids.
            var tournamentId = tournamentSubmitResponse.Response?.Data?.Tournament.TournamentId;
            var templateId = tournamentSubmitResponse.Response?.Data?.Tournament.Settings.TemplateId;
            // A missing response means no reward claim.
            var claimRewards = tournamentSubmitResponse.Response?.Data?.Tournament.NeedToClaimRewards ?? false;
            var trophyRoyalePoints = tournamentSubmitResponse.Response?.Data?.Tournament.TrophyRoyalePoints;
            var playAgainData = tournamentSubmitResponse.Response?.Data?.PlayAgainData;
            var replayData = tournamentSubmitResponse.Response?.Data?.Tournament.Settings.Replay;

            PopupNavManager.Instance.ShowPopup<SolitaireLeaderboardPopupController>(new LeaderboardPopupIntent
            {
                TournamentId = tournamentId,
                TemplateId = templateId,
                ClaimReward = claimRewards,
                ParentTcs = Intent.ParentTcs,
                IsPostTournament = true,
                TrophyRoyalePoints = trophyRoyalePoints,
                PlayAgainData = playAgainData,
                ReplayData = replayData
            });
            return true;
        }

        /// <summary>
        /// Copies the outer list and each inner list, so later changes to the source piles do not
        /// change the copy's shape; the CardData objects are shared, not cloned.
        /// </summary>
        private static List<List<CardData>> CopyCardsInTable(List<List<CardData>> cardsList)
        {
            var cardsCopy = new List<List<CardData>>();
            foreach (var cards in cardsList)
            {
                cardsCopy.Add(new List<CardData>(cards));
            }

            return cardsCopy;
        }
    }
}
