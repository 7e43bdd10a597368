/*
 * Runs the tournament results leaderboard popup, from loading the standings to closing,
 * collecting, playing again or replaying. Show resets the per-showing state, creates a new
 * cancellation source and starts ShowPopup. ShowPopup fetches the winners, works out the
 * tournament kind (cash, ad, token, unlimited), may fetch templates and Trophy Royale results,
 * then builds the view intent and shows the view. It follows with the streaks popup, the
 * unclaimed-results check and the countdown. The close and collect flows both end in
 * ExecuteLeaderboardCommand, which posts a PostLeaderboardCommand carrying flags gathered during
 * ShowPopup and completes the parent task source.
 */
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Commands;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.Core.Timing;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.HomeScreen.Results.Controllers;
using IxbeLor.HowToWin.Controllers;
using IxbeLor.Leaderboard.Commands;
using IxbeLor.Leaderboard.Views;
using IxbeLor.LoadingHUD.Managers;
using IxbeLor.RateUs.Managers;
using IxbeLor.Streaks.Controllers;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.Controllers;
using IxbeLor.Tournaments.Data;
using IxbeLor.Tournaments.Managers;
using IxbeLor.TrophyRoyale.Communication;
using IxbeLor.TrophyRoyale.Managers;
using IxbeLor.UserWallet.Data;
using IxbeLor.UserWallet.Managers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace IxbeLor.Leaderboard.Controllers
{
  public class LeaderboardPopupController : NavViewController<LeaderboardPopupView, LeaderboardPopupIntent, LeaderboardViewIntent>
  {
    /// <summary>
    /// Passed as the timeout to FireWithScreenBlocker in the close and collect flows.
    /// </summary>
    private const int HideScreenTimeOutMils = 1500;
    /// <summary>
    /// Set by IsTournamentCompleted and the click analytics. It is true only when the full roster
    /// has finished and the player's rank is 1, and it is passed on to PostLeaderboardCommand.
    /// </summary>
    public bool _isUserAWinner;
    /// <summary>
    /// Cleared at the start of each ShowPopup. It is cleared again after the view is shown if the
    /// template fetch failed, and that later makes OnCollectClicked skip the re-show path.
    /// </summary>
    public bool _isPlayAgainAvailable;
    private bool _isCashTournament;
    private bool _isAdTournament;
    /// <summary>
    /// Holds the claim result during OnCollectClicked so that ExecuteLeaderboardCommand can report
    /// it; cleared when the handler finishes normally.
    /// </summary>
    private bool _isRewardClaimed;
    /// <summary>
    /// Created only for unlimited tournaments whose end date is still in the future.
    /// </summary>
    private CountDownHandler _cdh;
    private LeaderboardWinnersResponse.CommonData _responseData;
    /// <summary>
    /// Holds "results" when the popup is opened from the results list and "home" after a
    /// tournament; it is reused by the closed event.
    /// </summary>
    private string _screenSourceForEvents;
    /// <summary>
    /// Non-null only when play again is possible, no claim is pending and the fetched templates
    /// contain Intent.TemplateId. It drives the Play Again, Continue and Close buttons.
    /// </summary>
    private TournamentTemplate _tournamentTemplate;
    /// <summary>
    /// Guards OnCollectClicked against a second click while a claim is running.
    /// </summary>
    private bool _onCollectFlowStarted;
    /// <summary>
    /// Set when the deposit handler is attached and cleared when it is detached, so the
    /// not_enough_cash event is logged at most once per subscription.
    /// </summary>
    private bool _shouldTrackNotEnoughCashEvent;
    /// <summary>
    /// Starts completed on every Show. StartCloseFlow awaits it for results-screen popups, so
    /// closing waits until the results list refresh has finished.
    /// </summary>
    private Task _resultsUpdateTask;
    /// <summary>
    /// Set once Trophy Royale points have been handed to the view. It keeps those points out of the
    /// post-leaderboard command and keeps play again from storing them a second time.
    /// </summary>
    private bool _trPointsAlreadyAnimated;
    private bool _isPlayAgainStarted;
    /// <summary>
    /// A fresh source and token are made on every Show; they are cancelled when unloading starts
    /// and on Dispose.
    /// </summary>
    private CancellationTokenSource _cts;
    private CancellationToken _ct;

    protected override void SubscribeToEvents()
    {
      base.SubscribeToEvents();
      View.ContinueClicked += new Action(OnContinueClicked);
      View.CollectClicked += new Action(OnCollectClicked);
      View.InfoClicked += new Action(OnInfoClicked);
      View.PlayAgainClicked += new Action(OnPlayAgainClicked);
      View.CloseClicked += new Action(OnCloseClicked);
      View.ReplayClicked += new Action(OnReplayClicked);
    }

    /// <summary>
    /// Besides detaching the button handlers, this stops the countdown, so its tick and finish
    /// callbacks no longer reach the view, and it detaches the deposit handler.
    /// </summary>
    protected override void UnsubscribeFromEvents()
    {
      base.UnsubscribeFromEvents();
      View.ContinueClicked -= new Action(OnContinueClicked);
      View.CollectClicked -= new Action(OnCollectClicked);
      View.InfoClicked -= new Action(OnInfoClicked);
      View.PlayAgainClicked -= new Action(OnPlayAgainClicked);
      View.CloseClicked -= new Action(OnCloseClicked);
      View.ReplayClicked -= new Action(OnReplayClicked);
      _cdh?.StopCountDown();
      UnsubscribeFromDepositingCashPurchaseFinishedEvent();
    }

    /// <summary>
    /// The flag is set together with the subscription because the handler checks it before logging
    /// and then unsubscribes itself.
    /// </summary>
    private void SubscribeToDepositingCashPurchaseFinishedEvent()
    {
      _shouldTrackNotEnoughCashEvent = true;
      LazySingleton<DepositingCashManager>.Instance.PurchaseFinished += new Action<DepositData, UserStatusAfterDeposit>(DepositingCashPurchaseFinished);
    }

    private void UnsubscribeFromDepositingCashPurchaseFinishedEvent()
    {
      _shouldTrackNotEnoughCashEvent = false;
      LazySingleton<DepositingCashManager>.Instance.PurchaseFinished -= new Action<DepositData, UserStatusAfterDeposit>(DepositingCashPurchaseFinished);
    }

    protected override void OnViewLoadFinished()
    {
      base.OnViewLoadFinished();
      View.InitializeSelfElement();
      // The booster animation receives this showing's token and is therefore cancelled by
      // OnViewUnloadStarted or Dispose.
      View.AnimateBooster(_ct);
    }

    protected override void OnViewUnloadStarted()
    {
      base.OnViewUnloadStarted();
      _cts?.Cancel();
    }

    public override void Dispose()
    {
      base.Dispose();
      _cts?.Cancel();
    }

    protected override void OnViewUnloadFinished()
    {
      // Logged only when the winners data was loaded, because the event reads Self's rank and
      // score from it.
      if (_responseData != null)
        MonoSingleton<Analytics>.Instance.LogEvent("closed", "pop_up", _screenSourceForEvents, "tournament_results", null, null, _responseData.TournamentId, null, null, null, null, string.Format("{0}, {1}", _responseData.Self.Rank, _responseData.Self.Score));
      base.OnViewUnloadFinished();
    }

    /// <summary>
    /// The resets must happen before ShowPopup starts, since OnCollectClicked calls Show again on
    /// this same controller with a new intent.
    /// </summary>
    public override void Show(object intent)
    {
      SetControllerIntent(intent);
      _isPlayAgainStarted = false;
      _resultsUpdateTask = Task.CompletedTask;
      _onCollectFlowStarted = false;
      _trPointsAlreadyAnimated = false;
      _cts = new CancellationTokenSource();
      _ct = _cts.Token;
      ShowPopup().FireAndForget(nameof(ShowPopup));
    }

    protected virtual async Task ShowPopup()
    {
      _isPlayAgainAvailable = false;
      try
      {
        // Any internal error or null data goes to the else branch below, which only logs and hides
        // the HUD, so no view is shown.
        ServerResponseMessage<LeaderboardWinnersResponse> getResponse = await GetTournamentWinnersAsync();
        if (!getResponse.InternalError.HasValue && getResponse.Response.Data != null)
        {
          _responseData = getResponse.Response.Data;
          if (!Intent.IsPostTournament)
          {
            // For a popup opened from the results list, a change in the top count shows that the
            // tournament finished while the caller's list was stale. Example: CurrentPlayerAmount
            // 3, Top.Count 4, NumberOfParticipants 4 and all sessions Completed or Revealed; the
            // list is refreshed, and ClaimReward is set if Settings holds a reward for the
            // player's rank.
            if (_responseData.Top != null && Intent.CurrentPlayerAmount != 0)
            {
              if (_responseData.Top.Count != Intent.CurrentPlayerAmount && _responseData.Top.Count == _responseData.Settings.NumberOfParticipants && _responseData.Top.All<TournamentUser>((TournamentUser tu) =>
              {
                GameSessionStatus gameSessionStatus = tu.GameSessionStatus;
                return gameSessionStatus == GameSessionStatus.Completed || gameSessionStatus == GameSessionStatus.Revealed;
              }))
              {
                Reward reward = _responseData.Settings.Rewards.FirstOrDefault((Reward r) => r.Rank == _responseData.Self.Rank);
                if (reward != null)
                  Intent.ClaimReward = true;
                _resultsUpdateTask = Intent.RefreshResultsScrollElements() ?? Task.CompletedTask;
              }
              // When no claim is pending, the list is refreshed here whether or not the branch
              // above ran.
              if (!Intent.ClaimReward)
                _resultsUpdateTask = Intent.RefreshResultsScrollElements() ?? Task.CompletedTask;
            }
            _screenSourceForEvents = "results";
            TrackClickToViewTournamentResultsEvent(_screenSourceForEvents, _responseData);
          }
          else
            _screenSourceForEvents = "home";
          TrackViewedTournamentResultsEvent(_screenSourceForEvents, _responseData);
          // An unlimited tournament has an end date and uses -1 as its participant count.
          bool isUnlimitedTournament = _responseData.Settings.EndDate.HasValue && _responseData.Settings.NumberOfParticipants == -1;
          _isCashTournament = _responseData.Settings.EntryFees.Any((UserWalletDto e) =>
          {
            CurrencyType currencyType = e.CurrencyType;
            return currencyType == CurrencyType.Cash || currencyType == CurrencyType.BonusCash;
          });
          _isAdTournament = _responseData.Settings.EntryFees.Any((UserWalletDto e) => e.CurrencyType == CurrencyType.Ad);
          // The search covers every inner reward of every rank and looks for any cash or bonus
          // cash payout.
          bool hasCashReward = _responseData.Settings.Rewards.SelectMany((Reward reward) => reward.InnerRewards).FirstOrDefault((Reward.InnerReward reward) => reward.RewardType == RewardType.Cash || reward.RewardType == RewardType.BonusCash) != null;
          bool isTokenTournament = !hasCashReward && !_isCashTournament && !_isAdTournament;
          // Play again needs a post-tournament popup that is not unlimited and is a token,
          // cash-entry or ad-entry tournament. For example, a tournament whose fees are neither
          // cash, bonus cash nor ad but which pays a cash reward gets no play again.
          _isPlayAgainAvailable = Intent.IsPostTournament && !isUnlimitedTournament && (isTokenTournament || _isCashTournament || _isAdTournament);
          _tournamentTemplate = null;
          bool isValidGetTournamentResponse = false;
          // The template fetch is skipped while a claim is pending. Its success is recorded for
          // the unclaimed-results check that runs after the view is shown.
          if (_isPlayAgainAvailable && !Intent.ClaimReward)
          {
            ServerResponseMessage<TournamentTemplatesResponse> tournamentsResponse = await LazySingleton<TournamentsManager>.Instance.GetTournaments();
            if (!tournamentsResponse.InternalError.HasValue && tournamentsResponse.Response.Data != null)
            {
              isValidGetTournamentResponse = true;
              _tournamentTemplate = tournamentsResponse.Response.Data.Templates.Find((TournamentTemplate template) => template.TemplateId == Intent.TemplateId);
            }
          }
          bool startedWhileBooster = false;
          TrophyRoyaleResultsResponse.CommonData trData = null;
          int trophyRoyalePoints = 0;
          if (_tournamentTemplate != null && Intent.PlayAgainData == null)
          {
            // LastTournamentStartDate pairs a template id with a start time. When no booster is
            // stored, the lifted comparisons against null are false, so startedWhileBooster and
            // isBoosterStillActive both stay false.
            if (LazySingleton<TournamentsManager>.Instance.LastTournamentStartDate.Item1 == _tournamentTemplate.TemplateId)
            {
              DateTime lastTournamentStartDate = LazySingleton<TournamentsManager>.Instance.LastTournamentStartDate.Item2;
              startedWhileBooster = lastTournamentStartDate > LazySingleton<Preferences>.Instance.TrophyRoyaleBooster?.StartAt
                && lastTournamentStartDate < LazySingleton<Preferences>.Instance.TrophyRoyaleBooster?.EndAt;
            }
            bool isBoosterStillActive = DateTime.UtcNow < LazySingleton<Preferences>.Instance.TrophyRoyaleBooster?.EndAt;
            if (_isCashTournament && (isBoosterStillActive || startedWhileBooster))
            {
              ServerResponseMessage<TrophyRoyaleResultsResponse> trResponse = await LazySingleton<TrophyRoyaleManager>.Instance.GetTrophyRoyaleResults();
              if (!trResponse.InternalError.HasValue && trResponse.Response.Data?.Self != null)
              {
                trData = trResponse.Response.Data;
                _trPointsAlreadyAnimated = true;
                // The points shown are the stored unclaimed points plus this game's points, with
                // null counted as 0; for example, 40 stored and 10 earned give 50.
                trophyRoyalePoints = LazySingleton<TrophyRoyaleManager>.Instance.GetUnclaimedPoints() + Intent.TrophyRoyalePoints.GetValueOrDefault();
              }
            }
          }
          bool isReplayAvailable = Intent.ReplayData?.IsReplayAvailable ?? false;
          // The Enable flags choose the buttons. Continue appears only with no claim, no template
          // and no replay. Close appears with a template, a claim or a replay. For example, a
          // finished cash tournament with its template found and nothing to claim shows Play Again
          // and Close.
          LeaderboardViewIntent viewIntent = new LeaderboardViewIntent()
          {
            Data = _responseData,
            InitAsCompleted = IsTournamentCompleted(_responseData),
            ClaimReward = Intent.ClaimReward,
            IsUnlimitedTournament = isUnlimitedTournament,
            IsAdTournament = _isAdTournament,
            IsTokenTournament = isTokenTournament,
            TournamentTemplate = _tournamentTemplate,
            PlayAgainData = Intent.PlayAgainData,
            CancellationToken = _ct,
            TRResultsData = trData,
            TRPoints = trophyRoyalePoints,
            TRBoosterEndAt = LazySingleton<Preferences>.Instance.TrophyRoyaleBooster?.EndAt ?? DateTime.MinValue,
            StartedWhileBooster = startedWhileBooster,
            ReplayData = Intent.ReplayData,
            EnableReplay = isUnlimitedTournament & isReplayAvailable,
            EnableContinue = !Intent.ClaimReward && _tournamentTemplate == null && !isReplayAvailable,
            EnableCollect = Intent.ClaimReward,
            EnablePlayAgain = _tournamentTemplate != null || _isPlayAgainAvailable,
            EnableClose = (_tournamentTemplate != null || Intent.ClaimReward) | isReplayAvailable
          };
          // The loading HUD is hidden before the view is awaited, so it does not cover the popup.
          LazySingleton<LoadingHUDManager>.Instance.Hide();
          await ShowViewAsync(viewIntent);
          // Runs only after the view is shown, because the streak animation plays on this view.
          await ShowStreaksPopup();
          if (_isPlayAgainAvailable && !Intent.ClaimReward)
          {
            if (isValidGetTournamentResponse)
            {
              ServerResponseMessage<UnclaimedTournamentsResponse> response = await LazySingleton<TournamentsManager>.Instance.GetUnclaimedTournamentsResults();
              if (!response.InternalError.HasValue && response.Response.Data != null)
              {
                List<string> savedIds = LazySingleton<Preferences>.Instance.UnclaimedTournamentResultsIds;
                // Server ids are merged with the saved ids without duplicates, so a larger count
                // means new ids. For example, saved [a,b] and server [b,c] give [a,b,c]; 3 is more
                // than 2, so the modal is shown and the merged list is saved.
                List<string> allIds = (response.Response.Data.UnclaimedCashTournamentIds ?? Enumerable.Empty<string>()).Concat<string>(response.Response.Data.UnclaimedCashAndVirtualCurrencyTournamentIds ?? Enumerable.Empty<string>()).Union<string>(savedIds).ToList<string>();
                if (allIds.Count > savedIds.Count)
                {
                  PopupNavManager.Instance.ShowPopup<InAppModalResultsPopupController>();
                  LazySingleton<Preferences>.Instance.UnclaimedTournamentResultsIds = allIds;
                }
              }
            }
            else
              _isPlayAgainAvailable = false;
          }
          if (isUnlimitedTournament)
          {
            // Each tick redraws the timer as mm:ss. When the count finishes, a results page update
            // is requested and the popup closes. The text is also set once right away, without
            // waiting for a tick.
            TimeSpan span = _responseData.Settings.EndDate.Value - DateTime.UtcNow;
            if (span > TimeSpan.Zero)
            {
              _cdh = new CountDownHandler(MonoSingleton<TimeManager>.Instance.TimerRunner, span, () => View.UpdateTimerText(TimeManager.GetTimeDefaultFormatted(_cdh.RemainingTimeInSeconds, true, "mm\\:ss")), () =>
              {
                ResultsController.OnUpdateResultsPageRequested?.Invoke();
                Close();
              }, false);
              View.UpdateTimerText(TimeManager.GetTimeDefaultFormatted(_cdh.RemainingTimeInSeconds, true, "mm\\:ss"));
            }
          }
        }
        else
        {
          if (getResponse.InternalError.HasValue)
            Debug.LogError(getResponse.InternalError.Value.Message);
          LazySingleton<LoadingHUDManager>.Instance.Hide();
        }
      }
      catch (Exception ex)
      {
        // The HUD is hidden before rethrowing, so a failed load does not leave it on screen.
        LazySingleton<LoadingHUDManager>.Instance.Hide();
        Debug.LogError(ex.Message);
        throw;
      }
    }

    /// <summary>
    /// An unlimited tournament counts as completed once its status is Expired, and that case leaves
    /// _isUserAWinner unchanged. Otherwise the whole roster must have finished, and _isUserAWinner
    /// is updated as a side effect.
    /// </summary>
    protected virtual bool IsTournamentCompleted(LeaderboardWinnersResponse.CommonData data)
    {
      if (data.Settings.NumberOfParticipants == -1)
        return data.Settings.Status == TournamentTemplateStatus.Expired;
      bool isCompleted = data.Top.Count == data.Settings.NumberOfParticipants && data.Top.All<TournamentUser>((TournamentUser tu) =>
      {
        GameSessionStatus gameSessionStatus = tu.GameSessionStatus;
        return gameSessionStatus == GameSessionStatus.Completed || gameSessionStatus == GameSessionStatus.Revealed;
      });
      _isUserAWinner = isCompleted && data.Self.Rank == 1;
      return isCompleted;
    }

    protected virtual void OnContinueClicked() => StartCloseFlow().FireWithScreenBlocker(HideScreenTimeOutMils).FireAndForget();

    /// <summary>
    /// If a reward is pending, the tournament id is saved among the unclaimed ids before closing.
    /// If a streak has progress, a forfeit popup shows the entry fees, for example "Entry Fee A +
    /// B", where Give Up resets the streak item and closes and Play Again goes to
    /// OnPlayAgainClicked.
    /// </summary>
    protected virtual async void OnCloseClicked()
    {
      try
      {
        if (Intent.ClaimReward)
        {
          List<string> unclaimedIds = LazySingleton<Preferences>.Instance.UnclaimedTournamentResultsIds;
          unclaimedIds.Add(Intent.TournamentId);
          LazySingleton<Preferences>.Instance.UnclaimedTournamentResultsIds = unclaimedIds;
        }
        if (Intent.PlayAgainData?.ProgressCountGames > 0)
        {
          // Uses the template's fees when a template was found and the results' settings
          // otherwise.
          string entryFee = "Entry Fee " + string.Join(" + ", (_tournamentTemplate?.EntryFees ?? _responseData.Settings.EntryFees).Select<UserWalletDto, string>(dto => dto.CurrencyType.GetHumanizedBalanceAmountText(dto.Balance)));
          await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<ForfeitingStreakBonusPopupController, bool>(new ForfeitingStreakBonusPopupControllerIntent()
          {
            PlayAgainData = Intent.PlayAgainData,
            EntryFee = entryFee,
            GiveUpClicked = () =>
            {
              View.ResetStreakBonusProgressItem();
              StartCloseFlow().FireWithScreenBlocker(HideScreenTimeOutMils).FireAndForget();
            },
            PlayAgainClicked = new Action(OnPlayAgainClicked)
          });
        }
        else
          StartCloseFlow().FireWithScreenBlocker(HideScreenTimeOutMils).FireAndForget();
      }
      catch (Exception ex)
      {
        Debug.LogError("Exception while closing leaderboard popup " + ex.Message);
      }
    }

    /// <summary>
    /// The list refresh must finish before the view closes, and the command is posted only after
    /// the close. Failures are logged and not rethrown.
    /// </summary>
    private async Task StartCloseFlow()
    {
      try
      {
        if (!Intent.IsPostTournament)
          await _resultsUpdateTask;
        await CloseAsync();
        ExecuteLeaderboardCommand(() => Intent.ParentTcs?.TrySetResult(true));
      }
      catch (Exception ex)
      {
        Debug.LogError(ex.Message);
      }
    }

    /// <summary>
    /// After the claim, if play again is available, the wallet is refreshed and this controller is
    /// shown again as a post-tournament popup without a claim, so the second pass can offer play
    /// again. That return skips OnCollect and the command.
    /// </summary>
    protected virtual async void OnCollectClicked()
    {
      if (!_onCollectFlowStarted)
      {
        _onCollectFlowStarted = true;
        try
        {
          try
          {
            bool claimed = await LazySingleton<TournamentsManager>.Instance.ClaimRewardForTournament(Intent.TournamentId, Intent.IsPostTournament ? "home" : "results");
            _isRewardClaimed = claimed;
            await CloseAsync();
            if (_isPlayAgainAvailable)
            {
              await LazySingleton<UserWalletManager>.Instance.UpdateUserWallet(true, "home").FireWithScreenBlocker(HideScreenTimeOutMils);
              LazySingleton<LoadingHUDManager>.Instance.Show();
              Show(new LeaderboardPopupIntent()
              {
                ClaimReward = false,
                IsPostTournament = true,
                OnCollect = Intent.OnCollect,
                ParentTcs = Intent.ParentTcs,
                TemplateId = Intent.TemplateId,
                TournamentId = Intent.TournamentId,
                TrophyRoyalePoints = Intent.TrophyRoyalePoints,
                PlayAgainData = Intent.PlayAgainData
              });
              return;
            }
            if (claimed)
              Intent.OnCollect?.Invoke();
            ExecuteLeaderboardCommand(() => Intent.ParentTcs?.TrySetResult(true));
          }
          catch (Exception ex)
          {
            Debug.LogError("Exception on leaderboard collect : " + ex.Message);
            throw;
          }
        }
        finally
        {
          // Another collect click is accepted only 500 ms after the flow ends.
          await Task.Delay(500);
          _onCollectFlowStarted = false;
        }
      }
      // Reached after a normal finish and also at once when the guard rejects a click. It is not
      // reached after the play-again return or a rethrown exception.
      _isRewardClaimed = false;
    }

    /// <summary>
    /// Clicks are ignored for one second after a play-again start.
    /// </summary>
    private async void OnPlayAgainClicked()
    {
      if (!_isPlayAgainStarted)
      {
        _isPlayAgainStarted = true;
        StartPlayAgainFlow();
        await Task.Delay(1000);
        _isPlayAgainStarted = false;
      }
    }

    /// <summary>
    /// Points are stored as unclaimed only if the view did not already show them. Ad tournaments
    /// close and complete the parent task source before the tournament starts, and PlayTournament
    /// receives Close as a callback.
    /// </summary>
    private void StartPlayAgainFlow()
    {
      if (_tournamentTemplate != null)
        TrackPlayAgainClickedEvent();
      if (!_trPointsAlreadyAnimated)
      {
        if (Intent.TrophyRoyalePoints.HasValue)
          LazySingleton<TrophyRoyaleManager>.Instance.SetUnclaimedPoints(Intent.TrophyRoyalePoints.Value);
      }
      if (_isAdTournament)
      {
        Close();
        Intent.ParentTcs?.TrySetResult(true);
      }
      LazySingleton<TournamentsManager>.Instance.PlayTournament(Intent.TemplateId, false, null, new Action(Close), null, false, true);
    }

    /// <summary>
    /// Only a completed streak gets the slider animation and collect popup. The reward and the
    /// request flag are stored in Preferences before the popup is awaited.
    /// </summary>
    private async Task ShowStreaksPopup()
    {
      if (Intent.PlayAgainData == null || Intent.PlayAgainData.Status != StreakMetagameStatus.Completed)
        return;
      await View.ShowStreaksSliderAnimation();
      Reward.InnerReward streakReward = Intent.PlayAgainData.Rewards.FirstOrDefault<Reward.InnerReward>();
      LazySingleton<Preferences>.Instance.StreaksCollectPopupRequested = true;
      LazySingleton<Preferences>.Instance.StreakReward = streakReward;
      await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<StreaksCollectPopupController, bool>(new StreaksCollectPopupControllerIntent()
      {
        OnCollect = isStreakActive =>
        {
          View.OnStreakCompleted(isStreakActive);
          OnStreakCompleted(isStreakActive);
        },
        Reward = streakReward,
        StreakId = Intent.PlayAgainData.StreakId
      });
    }

    private void DepositingCashPurchaseFinished(
      DepositData depositData,
      UserStatusAfterDeposit userStatusAfterDeposit)
    {
      if (_shouldTrackNotEnoughCashEvent)
      {
        UnsubscribeFromDepositingCashPurchaseFinishedEvent();
        MonoSingleton<Analytics>.Instance.LogEvent("viewed", "pop_up", "home", "not_enough_cash", "deposit_package", null, depositData.ProductId, string.Format("{0}", depositData.DepositAmount), string.Format("{0}", depositData.BonusAmount), string.Format("{0}", depositData.TokensAmount));
      }
      // After logging, the popup closes only when the user signed in during the deposit.
      if (userStatusAfterDeposit != UserStatusAfterDeposit.UserSignedInDuringDeposit)
        return;
      Close();
    }

    protected virtual async Task TryToShowRateUsPopup()
    {
      await LazySingleton<RateUsManager>.Instance.TryToShowRateUsPopup();
    }

    protected virtual void OnInfoClicked()
    {
      MonoSingleton<Analytics>.Instance.LogEvent("viewed", "pop_up", "results", "how_to_win");
      MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
      PopupNavManager.Instance.ShowPopup<HowToWinPopupController>(new HowToWinIntent());
    }

    /// <summary>
    /// An active streak restarts at zero progress with Created status. Otherwise the streak data is
    /// dropped, so a later close skips the forfeit popup.
    /// </summary>
    protected virtual void OnStreakCompleted(bool isStreakActive)
    {
      if (isStreakActive)
      {
        Intent.PlayAgainData.ProgressCountGames = 0;
        Intent.PlayAgainData.Status = StreakMetagameStatus.Created;
      }
      else
        Intent.PlayAgainData = null;
    }

    /// <summary>
    /// Unlike play again, replay always stores the intent's points as unclaimed when present. It
    /// closes ad tournaments first, then calls PlayTournament with different final flags.
    /// </summary>
    protected virtual void OnReplayClicked()
    {
      if (Intent.TrophyRoyalePoints.HasValue)
        LazySingleton<TrophyRoyaleManager>.Instance.SetUnclaimedPoints(Intent.TrophyRoyalePoints.Value);
      if (_isAdTournament)
      {
        Close();
        Intent.ParentTcs?.TrySetResult(true);
      }
      LazySingleton<TournamentsManager>.Instance.PlayTournament(Intent.TemplateId, false, null, new Action(Close), null, true, false);
    }

    protected virtual Task<ServerResponseMessage<LeaderboardWinnersResponse>> GetTournamentWinnersAsync()
    {
      return LazySingleton<TournamentsManager>.Instance.GetTournamentWinnersAsync(Intent.TournamentId);
    }

    /// <summary>
    /// Points already shown by the view are left out. A total of zero is sent as null; for example,
    /// 0 stored and no intent points give null. The onClose action is passed to the command to run.
    /// </summary>
    private void ExecuteLeaderboardCommand(Action onClose)
    {
      int trophyRoyalePoints = 0;
      if (!_trPointsAlreadyAnimated)
        trophyRoyalePoints = LazySingleton<TrophyRoyaleManager>.Instance.GetUnclaimedPoints() + Intent.TrophyRoyalePoints.GetValueOrDefault();
      LazySingleton<CommandManager>.Instance.ExecuteAsync(new PostLeaderboardCommand(Intent.IsPostTournament, _isCashTournament, _isRewardClaimed, _isUserAWinner, Intent.TemplateId, trophyRoyalePoints != 0 ? trophyRoyalePoints : (int?) null, new Func<Task>(TryToShowRateUsPopup), onClose)).FireAndForget();
    }

    protected virtual void TrackClickToViewTournamentResultsEvent(
      string screenSourceForEvents,
      LeaderboardWinnersResponse.CommonData data)
    {
      // Throws when Self is missing. ShowPopup's catch then hides the HUD and rethrows.
      if (data.Self == null)
        throw new NullReferenceException("Self is null in TrackClickToViewTournamentResultsEvent for source : " + data.Source);
      // Produces a JSON object with string values for rank and final_score, which is sent as the
      // event's last argument.
      string rankAndScoreJson = JsonConvert.SerializeObject(new Dictionary<string, string>()
      {
        ["rank"] = data.Self.Rank.ToString(),
        ["final_score"] = data.Self.Score.ToString()
      });
      bool isCompleted = IsTournamentCompleted(data);
      _isUserAWinner = isCompleted && data.Self.Rank == 1;
      string tournamentStatus = isCompleted ? "completed" : "in_progress";
      MonoSingleton<Analytics>.Instance.LogEvent("clicked", "tournament_results", "results", tournamentStatus, null, null, data.TournamentId, null, null, null, null, rankAndScoreJson);
    }

    protected virtual void TrackViewedTournamentResultsEvent(
      string screenSourceForEvents,
      LeaderboardWinnersResponse.CommonData data)
    {
      // Any failure while logging is rethrown as a NullReferenceException, whose message reports
      // whether the Analytics instance and Self are null.
      try
      {
        if (data.Self != null)
          MonoSingleton<Analytics>.Instance.LogEvent("viewed", "pop_up", screenSourceForEvents, "tournament_results", null, null, data.TournamentId, null, null, null, null, string.Format("{0}, {1}", data.Self.Rank, data.Self.Score));
      }
      catch (Exception)
      {
        throw new NullReferenceException(string.Format("Analytics : {0}, Self : {1} ", MonoSingleton<Analytics>.Instance == null, data.Self == null));
      }
    }

    protected virtual void TrackPlayAgainClickedEvent()
    {
      string tournamentType = LazySingleton<TournamentsManager>.Instance.TournamentType(_tournamentTemplate);
      // Sends the first cash, bonus cash and virtual currency entry fee amounts, using 0 when a
      // currency has no fee, plus the tournament type text.
      MonoSingleton<Analytics>.Instance.LogEvent("clicked", "play_again", "home", _tournamentTemplate.TemplateId, null, "debit", Intent.TournamentId, string.Format("{0}", _tournamentTemplate.EntryFees.FirstOrDefault<UserWalletDto>(dto => dto.CurrencyType == CurrencyType.Cash)?.Balance ?? 0M), string.Format("{0}", _tournamentTemplate.EntryFees.FirstOrDefault<UserWalletDto>(dto => dto.CurrencyType == CurrencyType.BonusCash)?.Balance ?? 0M), string.Format("{0}", _tournamentTemplate.EntryFees.FirstOrDefault<UserWalletDto>(dto => dto.CurrencyType == CurrencyType.VirtualCurrency)?.Balance ?? 0M), null, "tournament_type = " + tournamentType);
    }
  }
}
