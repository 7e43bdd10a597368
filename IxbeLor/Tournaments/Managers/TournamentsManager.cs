/*
 * Manages the client side of tournaments. It fetches tournament templates and reorders them for
 * low-level players, preloads templates and the user's tournament status, and decides how a Play
 * request is paid for: free, rewarded ad, cash with a location check, or tokens. It then joins
 * through TournamentsService and raises static events when a tournament is joined or restored.
 * Several methods share state. The last sorted response feeds template lookup and analytics
 * positions, and the ad-cached fields carry a Play request over to the rewarded-ad callbacks. Init
 * must run before any server call, because it creates the service.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.BonusGift.Data;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Commands;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Data;
using IxbeLor.Core.Interfaces;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.Core.Utils;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.DepositingCash.Commands;
using IxbeLor.HomeScreen.Controllers;
using IxbeLor.HomeScreen.Results.Data;
using IxbeLor.Leaderboard.Controllers;
using IxbeLor.LoadingHUD.Managers;
using IxbeLor.Managers;
using IxbeLor.Progression.Managers;
using IxbeLor.RemoteSettings.OutOfCashPopupOrdering;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.Controllers;
using IxbeLor.Tournaments.Data;
using IxbeLor.User.Managers;
using IxbeLor.HomeScreen.Naviagtion;
using IxbeLor.UserWallet.Data;
using IxbeLor.UserWallet.Managers;
using UnityEngine;
using Firebase.Analytics;

namespace IxbeLor.Tournaments.Managers
{
  /// <summary>
  /// Implements both preload handler interfaces explicitly. Their members are reached through the
  /// TournamentsPreloader and StatusPreloader properties, which return this object cast to each
  /// interface.
  /// </summary>
  public class TournamentsManager : PreloadableSingleton<TournamentsManager>, 
    IDataPreloadHandler<ServerResponseMessage<TournamentTemplatesResponse>>,
    IDataPreloadHandler<ServerResponseMessage<UserStatusResponse>>
  {
    /// <summary>
    /// Players whose level is from 0 up to 3 get the reordered template list in
    /// GetSortedTournamentResponse. For example, level 3 is reordered, while level 4 keeps the
    /// server order.
    /// </summary>
    public const int LevelForUnlockUnlimitedTournaments = 4;

    /// <summary>
    /// Passed to ShowRewardedAd and compared against the placement in the ad callbacks. Only ads
    /// shown for this flow start a tournament.
    /// </summary>
    private const string PlayTournamentAdPlacement = "PlayTournamentAd";

    /// <summary>
    /// Null until Init runs, and every server call in this class goes through it.
    /// </summary>
    private TournamentsService _tournamentsService;

    /// <summary>
    /// This variable stores reference to data, that was used to assign and order tournament templates to display them to the user.
    /// </summary>
    private ServerResponseMessage<TournamentTemplatesResponse> _lastSortedResponse;

    /// <summary>
    /// True from subscribing to the deposit event until the event fires or the deposit attempt
    /// fails. DepositingCashPurchaseFinished checks this flag before logging.
    /// </summary>
    private bool _shouldTrackNotEnoughCashEvent;

    /// <summary>
    /// Static and started as a no-op lambda, so raising it never needs a null check even with no
    /// subscribers. StartTournamentFlow raises it, and the last argument is the play-again flag.
    /// </summary>
    public static Action<Tournament, GameplayUserData, BestScore, List<BonusGiftDto>, bool> OnTournamentJoined = (_, _, _, _, _) => {};
    /// <summary>
    /// Raised by RestoreTournamentFlow. CheckTournamentStatus awaits the TaskCompletionSource, so a
    /// subscriber has to complete it or that method never returns.
    /// </summary>
    public static Action<Tournament, GameplayUserData, BestScore, TaskCompletionSource<bool>> OnTournamentShouldBeRestored = (_, _, _, _) => {};

    /// <summary>
    /// Set to true by StartTournamentFlow and RestoreTournamentFlow, and back to false only by
    /// FinishTournamentFlow.
    /// </summary>
    public bool IsUserInsideTournament { get; private set; }
    /// <summary>
    /// Holds the template id and UTC time of the last fresh start. A restore does not update it,
    /// and Clear resets it to an empty id and DateTime.MinValue.
    /// </summary>
    public (string, DateTime) LastTournamentStartDate { get; private set; }
    /// <summary>
    /// Carries the unclaimed tournament ids. The flag is true when the list comes from the
    /// unclaimed-results endpoint and false when it is derived from the full results list.
    /// </summary>
    public event Action<List<string>, bool> OnUnclaimedTournamentResultsCountUpdated = (_, _) => {};

    /// <summary>
    /// Set only when a rewarded ad is actually shown, and reset at the start of every
    /// PlayTournament. The ad callbacks read it to know which template to join.
    /// </summary>
    private TournamentTemplate _tournamentTemplateCachedForAdEntryFee;
    private bool _isStartedFromHomeCachedForAdEntryFee;

    /// <summary>
    /// When true, PreloadData also fetches the user's tournament status. It is set from outside
    /// through SetFirstPreloadData.
    /// </summary>
    private bool _isFirstPreloadData;

    /// <summary>
    /// Stored in Init and used by the asset downloads in PreloadAsset.
    /// </summary>
    private CancellationToken _cancellationToken;

    /// <summary>
    /// The flag and the event subscription are switched on together, so the handler only logs while
    /// a keep-playing deposit started here is pending.
    /// </summary>
    private void SubscribeToDepositingCashPurchaseFinishedEvent()
    {
      _shouldTrackNotEnoughCashEvent = true;
      LazySingleton<DepositingCashManager>.Instance.PurchaseFinished += DepositingCashPurchaseFinished;
    }

    /// <summary>
    /// Reverses SubscribeToDepositingCashPurchaseFinishedEvent. It is called when the deposit
    /// attempt fails or after the first finished purchase has been logged.
    /// </summary>
    private void UnsubscribeFromDepositingCashPurchaseFinishedEvent()
    {
      _shouldTrackNotEnoughCashEvent = false;
      LazySingleton<DepositingCashManager>.Instance.PurchaseFinished -= DepositingCashPurchaseFinished;
    }

    /// <summary>
    /// Records the start, stores the joined id on TournamentManager and marks the user as inside a
    /// tournament before notifying listeners. Listeners can therefore rely on that state already
    /// being set.
    /// </summary>
    public void StartTournamentFlow(Tournament tournament, GameplayUserData gameplayUserData, BestScore bestScore, List<BonusGiftDto> bonusGiftDtos, bool isPlayAgain = false)
    {
      LastTournamentStartDate = (tournament.Settings.TemplateId, DateTime.UtcNow);
      TournamentManager.JoinedTournamentId = tournament.TournamentId;
      IsUserInsideTournament = true;
      OnTournamentJoined(tournament, gameplayUserData, bestScore, bonusGiftDtos, isPlayAgain);
    }

    /// <summary>
    /// Same bookkeeping as StartTournamentFlow, except that LastTournamentStartDate is kept,
    /// because this resumes a tournament the server already reports as active.
    /// </summary>
    public void RestoreTournamentFlow(Tournament tournament, GameplayUserData gameplayUserData, BestScore bestScore, TaskCompletionSource<bool> tcs)
    {
      TournamentManager.JoinedTournamentId = tournament.TournamentId;
      IsUserInsideTournament = true;
      OnTournamentShouldBeRestored(tournament, gameplayUserData, bestScore, tcs);
    }

    public void FinishTournamentFlow()
    {
      IsUserInsideTournament = false;
    }

    /// <summary>
    /// Must be called before any method that talks to the server or downloads assets. Otherwise
    /// _tournamentsService and the token are unset.
    /// </summary>
    public void Init(CancellationToken cancellationToken)
    {
      _cancellationToken = cancellationToken;
      _tournamentsService = new TournamentsService(cancellationToken);
    }

    /// <summary>
    /// Drops every cached server response, so the next GetTournamentsAsync or CheckTournamentStatus
    /// goes back to the server.
    /// </summary>
    public void Clear()
    {
      _lastSortedResponse = null;
      TournamentsPreloader.PreloadedDataObject = null;
      StatusPreloader.PreloadedDataObject = null;
      LastTournamentStartDate = (string.Empty, DateTime.MinValue);
    }

    /// <summary>
    /// Templates are always preloaded. Status is preloaded only when the first-preload flag is set,
    /// so CheckTournamentStatus can reuse it instead of fetching again.
    /// </summary>
    protected override async Task PreloadData()
    {
      await TournamentsPreloader.PreloadDataObject();

      if (_isFirstPreloadData)
      {
        await PreloadTournamentStatus();  
      }
    }

    /// <summary>
    /// Downloads three sprites per preloaded template concurrently and waits for all of them. For
    /// example, 4 templates produce 12 tasks, and empty URLs finish at once. Nothing happens when
    /// there is no preloaded response or the template list is null or empty.
    /// </summary>
    public async Task LoadTournamentAssets()
    {
      if (TournamentsPreloader.PreloadedDataObject?.Response.Data is { Templates: not null and not { Count: 0 } } data)
      {
        List<Task> tasks = new List<Task>();
 
        data.Templates.ForEach(template =>
        {
          tasks.Add(PreloadAsset(template.HomeIconAsset));
          tasks.Add(PreloadAsset(template.ResultIconAsset));
          tasks.Add(PreloadAsset(template.SpecialHeaderAsset));
        });

        await Task.WhenAll(tasks);
      }
    }

    /// <summary>
    /// Null or empty URLs are skipped, so templates without a given asset do not fail the whole
    /// batch.
    /// </summary>
    private async Task PreloadAsset(string url)
    {
      if (url.IsNullOrEmpty())
      {
        return;
      }

      await FileLoader.Instance.DownloadSpriteAsync(url, cancellationToken: _cancellationToken);
    }

    private async Task PreloadTournamentStatus()
    {
        await StatusPreloader.PreloadDataObject();
    }

    /// <summary>
    /// Gives access to the explicitly implemented template preload members without casting at each
    /// call site.
    /// </summary>
    IDataPreloadHandler<ServerResponseMessage<TournamentTemplatesResponse>> TournamentsPreloader => this;
    ServerResponseMessage<TournamentTemplatesResponse> IDataPreloadHandler<ServerResponseMessage<TournamentTemplatesResponse>>.PreloadedDataObject {get; set;}

    /// <summary>
    /// A failed fetch is logged and swallowed. The earlier preloaded value, if any, stays in place.
    /// </summary>
    async Task IDataPreloadHandler<ServerResponseMessage<TournamentTemplatesResponse>>.PreloadDataObject()
    {
      try
      {
        // GetSortedTournamentResponse also updates _lastSortedResponse on success, so preloading
        // makes GetTemplateById work.
        TournamentsPreloader.PreloadedDataObject = await GetSortedTournamentResponse();
      }
      catch (Exception ex)
      {
        Debug.LogError(ex);
      }
    }

    /// <summary>
    /// Gives access to the explicitly implemented status preload members without casting at each
    /// call site.
    /// </summary>
    private IDataPreloadHandler<ServerResponseMessage<UserStatusResponse>> StatusPreloader => this;
    ServerResponseMessage<UserStatusResponse> IDataPreloadHandler<ServerResponseMessage<UserStatusResponse>>.PreloadedDataObject {get; set;}

    /// <summary>
    /// Same pattern as the template preload: exceptions are logged, and the old status value is
    /// kept when the fetch throws.
    /// </summary>
    async Task IDataPreloadHandler<ServerResponseMessage<UserStatusResponse>>.PreloadDataObject()
    {
      try
      {
        StatusPreloader.PreloadedDataObject = await GetUserTournamentStatusAsync();
      }
      catch (Exception ex)
      {
        Debug.LogError(ex);
      }
    }

    /// <summary>
    /// Listeners are notified only when the call has no internal error and returns data. Exceptions
    /// are logged rather than thrown to the caller.
    /// </summary>
    public async Task UpdateUnclaimedTournamentsResults()
    {
      try
      {
        var unclaimedTournamentsResponse = await _tournamentsService.GetUnclaimedResults();
        if (!unclaimedTournamentsResponse.InternalError.HasValue && unclaimedTournamentsResponse.Response.Data != null)
        {
          OnUnclaimedTournamentResultsCountUpdated(unclaimedTournamentsResponse.Response.Data.UnclaimedTournamentIds, true);
        }  
      }
      catch (Exception ex)
      {
        Debug.LogError(ex);
      }
    }

    /// <summary>
    /// Returns the raw response without raising OnUnclaimedTournamentResultsCountUpdated, unlike
    /// UpdateUnclaimedTournamentsResults.
    /// </summary>
    public async Task<ServerResponseMessage<UnclaimedTournamentsResponse>> GetUnclaimedTournamentsResults()
    {
      return await _tournamentsService.GetUnclaimedResults();
    }

    /// <summary>
    /// Searches only the last sorted template list. It returns null if nothing has been fetched
    /// through GetSortedTournamentResponse yet or no template has that id.
    /// </summary>
    public TournamentTemplate GetTemplateById(string id)
    {
      return _lastSortedResponse?.Response?.Data?.Templates.Find((TournamentTemplate t) => t.TemplateId == id);
    }
 
    /// <summary>
    /// Returns true only when an active tournament was found and its restore flow completed. First
    /// it uses the preloaded status if one exists without an internal error; otherwise it fetches
    /// the status, returning false on an error or empty data. It then shows the leaderboard popup
    /// for an expired tournament, or otherwise the refund popup if there is a refund message,
    /// waiting for each to close. Only after that does it restore any active tournament.
    /// </summary>
    public async Task<bool> CheckTournamentStatus()
    {
      UserStatusResponse.CommonData userStatusData;
      // The preloaded status is reused on every call until Clear resets it. Its Data may still be
      // null, which the check further down handles.
      if (StatusPreloader.PreloadedDataObject is { InternalError: null })
      {
        userStatusData = StatusPreloader.PreloadedDataObject.Response.Data;
      }
      else
      {
        var userStatusResponse = await GetUserTournamentStatusAsync();
        if (userStatusResponse.InternalError.HasValue || userStatusResponse.Response.Data == null)
        {
          return false;
        }

        userStatusData = userStatusResponse.Response.Data;
      }
      
      if (userStatusData != null)
      {
        if(!string.IsNullOrEmpty(userStatusData.ExpiredTournamentId))
        {
          // The popup completes this source through ParentTcs, so the method waits until the
          // leaderboard popup is done before looking at the active tournament.
          TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
          PopupNavManager.Instance.ShowPopup<LeaderboardPopupController>(new LeaderboardPopupIntent
          {
              TournamentId = userStatusData.ExpiredTournamentId,
              ClaimReward = userStatusData.NeedToClaimExpiredRewards,
              ParentTcs = done,
              IsPostTournament = false
          });
          await done.Task;
        }
        else if (!string.IsNullOrEmpty(userStatusData.RefundMessage))
        {
          await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<EntryFeeRefundPopupController, bool>(new EntryFeeRefundIntent
          {
            RefundMessage = userStatusData.RefundMessage,
            TournamentId = userStatusData.ExpiredTournamentId
          });
        }

        // Checked independently of the popups above. A user can first see an expired-tournament or
        // refund popup and then be restored into an active tournament.
        if (userStatusData.ActiveTournament != null)
        {
          TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
          RestoreTournamentFlow(userStatusData.ActiveTournament,
            userStatusData.GameplayUserData,
            userStatusData.BestScore,
            done);
          await done.Task;
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// During startup it returns the preloaded templates when available. Any other call fetches and
    /// reorders afresh, which also refreshes _lastSortedResponse.
    /// </summary>
    public async Task<ServerResponseMessage<TournamentTemplatesResponse>> GetTournamentsAsync(bool isStartupFlow)
    {
      if (isStartupFlow && TournamentsPreloader.PreloadedDataObject != null)
      {
        return TournamentsPreloader.PreloadedDataObject;
      }
      else
      {
        return await GetSortedTournamentResponse();
      }
    }

    /// <summary>
    /// The methods from here to ValidateLocationAsync forward directly to TournamentsService and
    /// return its response unchanged.
    /// </summary>
    public async Task<ServerResponseMessage<JoinTournamentResponse>> JoinTournamentAsync(string tournamentTemplateId, string userId, float latitude, float longitude, bool isPlayAgain)
    {
      return await _tournamentsService.JoinTournamentAsync(tournamentTemplateId, userId, latitude, longitude, isPlayAgain);
    }

    public async Task<ServerResponseMessage<UpdateUserScoreResponse>> GetTournamentScoreAsync(string tournamentId)
    {
      return await _tournamentsService.GetTournamentScoreAsync(tournamentId);
    }

    public async Task<ServerResponseMessage<UpdateUserScoreResponse>> PostTournamentScoreAsync(string tournamentId, string userId, int score)
    {
      return await _tournamentsService.PostTournamentScoreAsync(tournamentId, score);
    }

    public async Task<ServerResponseMessage<SubmitTournamentScoreResponse>> TournamentSubmitAsync(string tournamentId, bool isPlayAgain, string streakId)
    {
      return await _tournamentsService.TournamentSubmitAsync(tournamentId, isPlayAgain, streakId);
    }

    public async Task<ServerResponseMessage<BaseResponse>> PauseTournament(string tournamentId)
    {
      return await _tournamentsService.PauseTournamentAsync(tournamentId);
    }

    public async Task<ServerResponseMessage<ResumeTournamentResponse>> ResumeTournamentAsync(string tournamentId)
    {
      return await _tournamentsService.ResumeTournamentAsync(tournamentId);
    }

    public async Task<ServerResponseMessage<UserStatusResponse>> GetUserTournamentStatusAsync()
    {
      return await _tournamentsService.GetUserTournamentStatusAsync();
    }

    /// <summary>
    /// Besides returning the results, it derives the unclaimed ids from the completed tournaments
    /// and raises the update event with the flag set to false.
    /// </summary>
    public async Task<ServerResponseMessage<UserResultsResponse>> GetTournamentsResultsAsync()
    {
      var serverResponseMessage = await _tournamentsService.GetTournamentsResultsAsync();

      if (!serverResponseMessage.InternalError.HasValue && serverResponseMessage.Response.Data != null)
      {
        OnUnclaimedTournamentResultsCountUpdated(GetUnclaimedTournamentResultsIds(serverResponseMessage.Response.Data.CompletedTournaments), false);
      }
      
      return serverResponseMessage;
    }

    public async Task<ServerResponseMessage<LeaderboardWinnersResponse>> GetTournamentWinnersAsync(string tournamentId)
    {
      return await _tournamentsService.GetTournamentWinnersAsync(tournamentId);
    }

    private async Task<ServerResponseMessage<ClaimTournamentResponse>> ClaimTournamentAsync(string tournamentId, string userId)
    {
      return await _tournamentsService.ClaimTournamentAsync(tournamentId);
    }

    public async Task<ServerResponseMessage<ClaimTournamentResponse>> ClaimAllTournamentAsync(string userId)
    {
      return await _tournamentsService.ClaimAllTournamentAsync();
    }

    public async Task<ServerResponseMessage<ValidateLocationResponse>> ValidateLocationAsync(float latitude, float longitude)
    {
      return await _tournamentsService.ValidateLocationAsync(latitude, longitude);
    }

    /// <summary>
    /// Splits results into two lists. The first holds current tournaments newest-finished first,
    /// followed by unclaimed completed ones, also newest first. The second holds claimed completed
    /// tournaments newest first. For example, current tournaments finishing at 5 and 9 plus an
    /// unclaimed one finishing at 7 give [9, 5, 7]. Null data gives two empty lists.
    /// </summary>
    public (List<ResultElementViewModel> currentResults, List<ResultElementViewModel> completedResults)
      SortTournamentResultData(UserResultsResponse resultsResponse)
    {
      var currentAndUpcoming = new List<ResultElementViewModel>();
      var unclaimed = new List<ResultElementViewModel>();
      var claimed = new List<ResultElementViewModel>();
      
      if (resultsResponse?.Data == null)
      {
        return (currentAndUpcoming, claimed);
      }
      
      foreach (var tournament in resultsResponse.Data.CurrentTournaments)
      {
        currentAndUpcoming.Add(new ResultElementViewModel(tournament));
      }

      // OrderByDescending is a stable sort, so entries with equal FinishedAt keep their server
      // order.
      currentAndUpcoming = currentAndUpcoming.OrderByDescending(c => c.FinishedAt).ToList();

      foreach (var tournament in resultsResponse.Data.CompletedTournaments)
      {
        if (tournament.NeedToClaimRewards)
        {
          unclaimed.Add(new ResultElementViewModel(tournament));
        }
        else
        {
          claimed.Add(new ResultElementViewModel(tournament));
        }
      }
      
      // Unclaimed results are sorted on their own and appended after the current ones, so they
      // never mix with current tournaments.
      unclaimed = unclaimed.OrderByDescending(c => c.FinishedAt).ToList();
      currentAndUpcoming.AddRange(unclaimed);

      claimed = claimed.OrderByDescending(c => c.FinishedAt).ToList();
      
      return (currentAndUpcoming, claimed);
    }
 
    /// <summary>
    /// Keeps the order of the input list. An empty list gives an empty result.
    /// </summary>
    private static List<string> GetUnclaimedTournamentResultsIds(List<ExtendedTournamentData> tournaments)
    {
      return tournaments.Where(tournament => tournament.NeedToClaimRewards).
        Select(extendedTournamentData => extendedTournamentData.TournamentId).
        ToList();
    }

    /// <summary>
    /// Collects ids and rank-matched rewards for every model that still needs claiming and skips
    /// the rest. If a model needing a claim has no reward for the user's rank, it throws, and
    /// nothing is returned for the whole batch.
    /// </summary>
    public CollectPrizePopupIntent.ClaimTournamentsCommonData BuildDataForClaim(
      IEnumerable<ResultElementViewModel> dataModels)
    {
      var data = new CollectPrizePopupIntent.ClaimTournamentsCommonData();
      foreach (var dataModel in dataModels)
      {
        if (dataModel.NeedToClaimReward)
        {
          var reward = dataModel.Rewards.Find(r => r.Rank == dataModel.UserRank);

          if (reward != null)
          {
            data.AddId(dataModel.TournamentId);
            data.AddReward(reward);
          }
          else
          {
            throw new NullReferenceException(
              $"Data model with id {dataModel.TournamentId} for user rank {dataModel.UserRank} has no reward");
          }
        }
      }

      return data;
    }

    /// <summary>
    /// Returns true only when the claim succeeds with data. On an internal error it hands the error
    /// to ErrorHandler and returns false. The logged amounts are the absolute difference per
    /// currency between the local wallet and the wallets in the response. For example, local cash
    /// 10 and returned cash 25 log 15.
    /// </summary>
    public async Task<bool> ClaimRewardForTournament(string tournamentId, string sourceForEvents)
    {
      var response = await ClaimTournamentAsync(tournamentId, LazySingleton<UserManager>.Instance.UserData.UserId);
      if (response.InternalError.HasValue)
      {
        ErrorHandler.HandleError(response.InternalError.Value, sourceForEvents: sourceForEvents);
        return false;
      }
      else
      {
        if (response.Response.Data == null)
        {
          return false;
        }

        var realCashAmount = Math.Abs(LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.Cash) -
                                      LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.Cash,
                                        response.Response.Data.Wallets));

        var bonusCashAmount = Math.Abs(LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.BonusCash) -
                                       LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.BonusCash,
                                         response.Response.Data.Wallets));

        var tokenAmount =
          Math.Abs(LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.VirtualCurrency) -
                   LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.VirtualCurrency,
                     response.Response.Data.Wallets));

        MonoSingleton<Analytics>.Instance.LogEvent("collected", "tournament_prize", sourceForEvents, null, null, "credit",
          tournamentId, $"{realCashAmount}", $"{bonusCashAmount}", $"{tokenAmount}");
        return true;
      }
    }

    public async Task<ServerResponseMessage<BaseResponse>> DeleteActiveTournaments()
    {
      return await _tournamentsService.DeleteActiveTournamentsAsync();
    }
 
    /// <summary>
    /// Returns the server order untouched and does not update _lastSortedResponse, unlike
    /// GetTournamentsAsync.
    /// </summary>
    public async Task<ServerResponseMessage<TournamentTemplatesResponse>> GetTournaments()
    {
      return await _tournamentsService.GetTournamentsAsync();
    }

    /// <summary>
    /// Builds an analytics label from the entry fees. More than one fee gives combo_combo. A single
    /// fee is labelled by its currency, and a token fee is further split by the type of the first
    /// reward's first inner reward. An empty or null list throws inside the try, so the method logs
    /// a warning and returns unknown. Any currency not listed also stays unknown.
    /// </summary>
    [UsedImplicitly]
    public string TournamentType(TournamentTemplate tournamentTemplate)
    {
      var tournamentType = "unknown";

      try
      {
        if (tournamentTemplate.EntryFees.Count > 1)
        {
          tournamentType = "combo_combo";
        }
        else
        {
          switch (tournamentTemplate.EntryFees[0].CurrencyType)
          {
            case CurrencyType.Nothing or CurrencyType.Ad:
              {
                tournamentType = "free";
                break;
              }
            case CurrencyType.Cash or CurrencyType.BonusCash:
              {
                tournamentType = "cash_cash";
                break;
              }
            case CurrencyType.VirtualCurrency:
              {
                if (tournamentTemplate.Rewards[0].InnerRewards[0].RewardType == RewardType.Cash ||
                    tournamentTemplate.Rewards[0].InnerRewards[0].RewardType == RewardType.BonusCash)
                {
                  tournamentType = "token_cash";
                }
                else
                {
                  tournamentType = "token_token";
                }

                break;
              }
          }
        }
      }
      catch (Exception ex)
      {
        Debug.LogWarning(ex);
      }

      return tournamentType;
    }

    /// <summary>
    /// Errors and null data are returned as they are, and _lastSortedResponse is left untouched.
    /// For a level below 4, the order becomes: unlimited-participant templates that are not
    /// ad-paid, then ad-paid ones, then the named templates in the fixed order below, then
    /// everything left in server order. Each moved template is removed from the source list, so
    /// none appears twice.
    /// </summary>
    private async Task<ServerResponseMessage<TournamentTemplatesResponse>> GetSortedTournamentResponse()
    {
      var response = await _tournamentsService.GetTournamentsAsync();

      if (response.InternalError.HasValue || response.Response.Data == null)
      {
        return response;
      }

      var sortedTournaments = new List<TournamentTemplate>();
      var templates = response.Response.Data.Templates;

      // A missing progression counts as level 0, which means the reordered list.
      var playerLevel = LazySingleton<ProgressionManager>.Instance.UserProgression?.Level ?? 0;
      // Negative levels fail this check and keep the server order.
      if (playerLevel >= 0 && playerLevel < LevelForUnlockUnlimitedTournaments)
      {
        // Reads EntryFees[0] of every template, so each template needs at least one entry fee here
        // or the call throws.
        AddTournaments(templates.FindAll(tournament =>
          tournament.NumberOfParticipants == -1 && tournament.EntryFees[0].CurrencyType !=  CurrencyType.Ad));

        AddTournaments(templates.FindAll(tournament =>
          tournament.EntryFees[0].CurrencyType == CurrencyType.Ad));

        // Names are matched case-insensitively, and only the first match for each name is moved.
        // Templates already moved by the filters above are no longer in the list and cannot match.
        AddTournamentByName("Tokens");
        AddTournamentByName("Transfer");
        AddTournamentByName("Starter");
        AddTournamentByName("Rookie");
        AddTournamentByName("Combo");

        sortedTournaments.AddRange(templates);
      }
      else
      {
        sortedTournaments.AddRange(templates);
      }

      // The same response object is modified in place and cached. Callers and _lastSortedResponse
      // therefore see the same sorted list.
      response.Response.Data.Templates = sortedTournaments;
      _lastSortedResponse = response;
      return response;

      // Moves the first template with this name from the remaining list to the sorted list. It
      // does nothing when there is no match.
      void AddTournamentByName(string name)
      {
        var tournament = templates.Find(tournament => string.Equals(tournament.Name, name, StringComparison.OrdinalIgnoreCase));
        if (tournament == null) return;
        sortedTournaments.Add(tournament);
        templates.Remove(tournament);
      }

      // Appends the filtered templates in their server order, then removes each from the remaining
      // list by reference.
      void AddTournaments(List<TournamentTemplate> tournaments)
      {
        if (tournaments.IsNullOrEmpty()) return;
        sortedTournaments.AddRange(tournaments);
        foreach (var tournament in tournaments)
        {
          templates.Remove(tournament);
        }
      }
    }

    /// <summary>
    /// Resolves the id against the last sorted list, so templates must have been fetched through
    /// the sorting path first. An unknown id is logged and the request is dropped.
    /// </summary>
    public void PlayTournament(string tournamentTemplateId, bool isStartedFromHome, Func<Task> joinRetryAction, Action onTournamentStart = null, Action onNotEnoughCurrencyIgnored = null, bool isReplayGame = false, bool isPlayAgain = false)
    {
      var tournamentTemplate = GetTemplateById(tournamentTemplateId);
      
      if (tournamentTemplate == null)
      {
        Debug.LogError($"Can't find template with id : {tournamentTemplateId}");
        return;
      }

      PlayTournament(tournamentTemplate, isStartedFromHome, joinRetryAction, onTournamentStart, onNotEnoughCurrencyIgnored, isReplayGame, isPlayAgain);
    }

    /// <summary>
    /// Fire-and-forget entry point for a Play tap. It picks the fee list and scans it into flags
    /// and amounts, then handles free fees, then ad fees, which return early. After that it handles
    /// the cash fees, which go through the location check and always return, and finally tokens. A
    /// rewarded ad that is ready only shows the ad; the ad callbacks do the actual join. When no ad
    /// is ready, it joins without one.
    /// </summary>
    public async void PlayTournament(TournamentTemplate tournamentTemplate, bool isStartedFromHome, Func<Task> joinRetryAction, Action onTournamentStart = null, Action onNotEnoughCurrencyIgnored = null, bool isReplayGame = false, bool isPlayAgain = false)
    {
      MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
      bool? isEnoughRealCash = null;
      bool? isEnoughTokensNullable = null;

      var hasFreeCurrency = false;
      var hasAdCurrency = false;

      // Cleared first so the ad callbacks cannot join a template left over from an earlier Play
      // request.
      _tournamentTemplateCachedForAdEntryFee = null;
      _isStartedFromHomeCachedForAdEntryFee = false;

      var realCashEntryFee = decimal.Zero;
      var bonusCashEntryFee = decimal.Zero;
      var tokenEntryFee = decimal.Zero;

      // Sale fees win when a sale is available and has fees. Otherwise replay fees are used while
      // a replay is in progress, and otherwise the normal fees.
      var entryFees = (tournamentTemplate.IsSaleAvailable && !tournamentTemplate.SaleEntryFees.IsNullOrEmpty())
        ? tournamentTemplate.SaleEntryFees
        : ((tournamentTemplate.Replay?.IsReplayInProgress ?? false) ? tournamentTemplate.Replay.EntryFees
          : tournamentTemplate.EntryFees);

      foreach (var walletDto in entryFees)
      {
        switch (walletDto.CurrencyType)
        {
          case CurrencyType.Nothing:
            {
              hasFreeCurrency = true;
              break;
            }
          case CurrencyType.Ad:
            {
              hasAdCurrency = true;
              break;
            }  
          case CurrencyType.VirtualCurrency:
            {
              tokenEntryFee = walletDto.Balance;
              isEnoughTokensNullable = LazySingleton<UserWalletManager>.Instance.GetUserWallet(walletType: CurrencyType.VirtualCurrency) >= walletDto.Balance;
              break;
            }
          case CurrencyType.Cash:
            {
              realCashEntryFee = walletDto.Balance;
              // Cash and bonus cash are pooled when checking the fee. For example, 3 cash plus 2
              // bonus against a fee of 5 counts as enough. If the list has both a Cash and a
              // BonusCash fee, the one listed later sets the result.
              isEnoughRealCash = LazySingleton<UserWalletManager>.Instance.GetUserWallet(walletType: CurrencyType.Cash) + LazySingleton<UserWalletManager>.Instance.GetUserWallet(walletType: CurrencyType.BonusCash) >= walletDto.Balance;
              break;
            }
          case CurrencyType.BonusCash:
            {
              bonusCashEntryFee = walletDto.Balance;
              isEnoughRealCash = LazySingleton<UserWalletManager>.Instance.GetUserWallet(walletType: CurrencyType.Cash) + LazySingleton<UserWalletManager>.Instance.GetUserWallet(walletType: CurrencyType.BonusCash) >= walletDto.Balance;
              break;
            }
        }
      }

      // The click is logged with the fee amounts before any affordability or location check.
      SendPlayTournamentEvent(tournamentTemplate, isStartedFromHome, realCashEntryFee, bonusCashEntryFee, tokenEntryFee, "clicked", "play");

      // This branch does not return, so the checks below still run for any other fee types in the
      // same list.
      if (hasFreeCurrency)
      {
        StartTournament(tournamentTemplate, 0, 0, isStartedFromHome, CurrencyType.Nothing, joinRetryAction, isReplayGame, isPlayAgain);
        onTournamentStart?.Invoke();
      }

      if (hasAdCurrency)
      {
        MonoSingleton<Analytics>.Instance.LogEvent("clicked", "watch_ad", "tournament", null, null, null, tournamentTemplate.TemplateId);

        var rewardedAdUnitId = GameServiceManager.Instance.SDKConfiguration.ThirdPartyConfiguration.GetApplovinMaxRewardedAdUnitId(GameServiceManager.Instance.SDKConfiguration.CurrentEnvironment);
      
        if (MaxSdkAndroid.IsRewardedAdReady(rewardedAdUnitId))
        {
          LazySingleton<LoadingHUDManager>.Instance.Show();
          _tournamentTemplateCachedForAdEntryFee = tournamentTemplate;
          _isStartedFromHomeCachedForAdEntryFee = isStartedFromHome;
          MaxSdkAndroid.ShowRewardedAd(rewardedAdUnitId, PlayTournamentAdPlacement);
        }
        else
        {
          StartTournament(tournamentTemplate, 0, 0, isStartedFromHome, CurrencyType.Ad, joinRetryAction, isReplayGame, isPlayAgain);
          onTournamentStart?.Invoke();
        }

        return;
      }
      
      // A cash fee needs location permission and a location. Without them nothing else happens. A
      // missing token fee counts as enough tokens.
      if (isEnoughRealCash.HasValue)
      {
        var isEnoughCash = isEnoughRealCash.Value;
        if (LazySingleton<LocationManager>.Instance.IsAndroidPermissionGranted("Turn on Location Services to enter cash competitions."))
        {
          var locationData = await LazySingleton<LocationManager>.Instance.GetLocation("Turn on Location Services to enter cash competitions.");
          if (locationData != null)
          {
            CheckLocationDuringTournamentStartFlow(tournamentTemplate, locationData.Latitude, locationData.Longitude,
              isEnoughCash, isEnoughTokensNullable.GetValueOrDefault(true), isStartedFromHome, isReplayGame, isPlayAgain, joinRetryAction, onNotEnoughCurrencyIgnored, onTournamentStart);
          }
        }
        return;
      }
        
      // Reached only when the fee list has no free, ad or cash-type fee.
      if (isEnoughTokensNullable != null)
      {
        if (isEnoughTokensNullable.Value)
        {
          StartTournament(tournamentTemplate, 0, 0, isStartedFromHome, CurrencyType.VirtualCurrency, joinRetryAction, isReplayGame, isPlayAgain);
          onTournamentStart?.Invoke();
        }
        else
        {
          HandleNotEnoughCurrency(true, tournamentTemplate.TemplateId, onNotEnoughCurrencyIgnored, isPlayAgain);
        }
      }
    }

    /// <summary>
    /// Shows the loading HUD while the server validates the location. On an internal error or null
    /// data, ErrorHandler gets a retry that reruns this method with the same arguments. An approved
    /// location starts the cash tournament if both cash and tokens suffice; a refused one shows an
    /// info popup. Exceptions hide the HUD and are logged.
    /// </summary>
    private async void CheckLocationDuringTournamentStartFlow(TournamentTemplate tournamentTemplate, float latitude,
      float longitude, bool isEnoughCash, bool isEnoughTokens, bool isStartedFromHome, bool isReplayGame, bool isPlayAgain, Func<Task> joinRetryAction, Action onNotEnoughCurrencyIgnored, Action onTournamentStarted)
    {
      LazySingleton<LoadingHUDManager>.Instance.Show();
      try
      {
        var validateLocationResponse = await ValidateLocationAsync(latitude, longitude);
        LazySingleton<LoadingHUDManager>.Instance.Hide();

        if (validateLocationResponse.InternalError.HasValue)
        {
          ErrorHandler.HandleError(validateLocationResponse.InternalError.Value, () =>
          {
            CheckLocationDuringTournamentStartFlow(tournamentTemplate, latitude, longitude, isEnoughCash, isEnoughTokens, isStartedFromHome, isReplayGame, isPlayAgain, joinRetryAction, onNotEnoughCurrencyIgnored, onTournamentStarted);
          }, sourceForEvents: "home");
          return;
        }

        if (validateLocationResponse.Response.Data is { IsApproved: true })
        {
          if (isEnoughCash)
          {
            if (isEnoughTokens)
            {
              StartTournament(tournamentTemplate, latitude, longitude, isStartedFromHome, CurrencyType.Cash, joinRetryAction, isReplayGame, isPlayAgain);
              onTournamentStarted?.Invoke();
            }
            else
            {
              // Cash is enough but tokens are short, so the not-enough flow runs in its token
              // mode.
              HandleNotEnoughCurrency(true, tournamentTemplate.TemplateId, onNotEnoughCurrencyIgnored, isPlayAgain);
            }
          }
          else
          {
            HandleNotEnoughCurrency(false, tournamentTemplate.TemplateId, onNotEnoughCurrencyIgnored, isPlayAgain);
          }
        }
        else if (validateLocationResponse.Response.Data != null)
        {
          PopupNavManager.Instance.ShowInfoPopup("Location", "Your location does not\nallow you to enter cash\ncompetitions.", "Continue", null);
        }
        else
        {
          ErrorHandler.HandleError(ErrorCodeHelper.GetHumanizedInternalError(-1), () =>
          {
            CheckLocationDuringTournamentStartFlow(tournamentTemplate, latitude, longitude, isEnoughCash, isEnoughTokens, isStartedFromHome, isReplayGame, isPlayAgain, joinRetryAction, onNotEnoughCurrencyIgnored, onTournamentStarted);
          }, sourceForEvents: "home");  
        }
      }
      catch (Exception ex)
      {
        LazySingleton<LoadingHUDManager>.Instance.Hide();
        Debug.LogError(ex.Message);
      }
    }

    /// <summary>
    /// The tokens argument says the shortfall is tokens rather than cash. While the out-of-cash
    /// ordering is active, a cash shortfall remembers the template for a keep-playing offer, and
    /// the out-of-cash command runs. Otherwise depositors or onboarded users see the need-more
    /// popup directly. Everyone else goes through the starter pack flow, which gets
    /// ShowNeedMoreCurrencyPopup as its callback.
    /// </summary>
    private void HandleNotEnoughCurrency(bool tokens, string templateId, Action onClose, bool isPlayAgain)
    {
      if (LazySingleton<OutOfCashPopupOrderingManager>.Instance.IsActive)
      {
        if (!tokens)
        {
          LazySingleton<Preferences>.Instance.TournamentTemplateIdForKeepPlayingOffer = templateId;
        }

        if (isPlayAgain)
        {
          LazySingleton<ProgressionManager>.Instance.UpdateUserProgression(isNeedCurrencyAnimation: false, sourceForeEvents: "play_again").FireAndForget();
        }

        LazySingleton<CommandManager>.Instance.ExecuteAsync(new OutOfCashCommand()).FireAndForget();
      }
      else
      {
        if (LazySingleton<UserManager>.Instance.IsDepositor || LazySingleton<UserOnboardingManager>.Instance.IsOnboardingCompleted)
        {
          ShowNeedMoreCurrencyPopup(tokens, templateId, onClose);
        }
        else
        {
          LazySingleton<DepositPackageManager>.Instance
            .TryToShowStarterPackDepositFlow(tokens, templateId, ShowNeedMoreCurrencyPopup)
            .FireAndForget("HandleNotEnoughCurrency");
        }
      }
    }

    /// <summary>
    /// A token shortfall opens the tokens popup. A cash shortfall subscribes to the purchase event
    /// and then tries a keep-playing deposit. If that fails, it unsubscribes and runs onClose. On
    /// success the subscription stays until the purchase event arrives.
    /// </summary>
    private async void ShowNeedMoreCurrencyPopup(bool tokens, string templateId, Action onClose)
    {
      try
      {
        if (tokens)
        {
          ShowMoreTokensPopup(onClose);
        }
        else
        {
          SubscribeToDepositingCashPurchaseFinishedEvent();
          var result = await LazySingleton<DepositPackageManager>.Instance.TryToMakeKeepPlayingDeposit(templateId);
          if (!result.IsSuccess)
          {
            UnsubscribeFromDepositingCashPurchaseFinishedEvent();
            onClose?.Invoke();
          }
        }
      }
      catch (Exception ex)
      {
        Debug.LogError("Exception while showing need more currency popup " + ex.Message);
      }
    }

    /// <summary>
    /// The get-more button switches the home screen to the Store tab, and closing the popup runs
    /// onClose.
    /// </summary>
    private void ShowMoreFundsPopup(Action onClose)
    {
      PopupNavManager.Instance.ShowPopup<NeedMoreFundsPopupController>(new NeedMoreFundsIntent
      {
        GetMoreFundsCallback = delegate
        {
          HomeTabEvents.OpenTabRequested(HomeScreenTab.Store);
        },
        OnCloseCallback = onClose
      });
    }
 
    /// <summary>
    /// Same layout as the funds popup, but for tokens: the get-more button opens the Store tab.
    /// </summary>
    private void ShowMoreTokensPopup(Action onClose)
    {
      PopupNavManager.Instance.ShowPopup<NeedMoreTokensPopupController>(new NeedMoreTokensIntent
      {
        GetMoreTokensCallback = delegate
        {
          HomeTabEvents.OpenTabRequested(HomeScreenTab.Store);
        },
        OnCloseCallback = onClose
      });
    }

    /// <summary>
    /// Joins on the server behind the loading HUD. A join error hides the HUD and offers
    /// joinRetryAction as the retry. When a replay is available, templates are fetched and
    /// reordered again before the HUD hides. On success it logs the charged amounts, refreshes the
    /// wallet in the background and enters the tournament flow. Null data offers a retry of this
    /// method with the replay and play-again flags at false. Exceptions are logged and the HUD is
    /// hidden.
    /// </summary>
    public async void StartTournament(TournamentTemplate tournamentTemplate, float latitude, float longitude, bool isStartedFromHome, CurrencyType entryFeeType, Func<Task> joinRetryAction, bool isReplayGame = false, bool isPlayAgain = false)
    {
      LazySingleton<LoadingHUDManager>.Instance.Show();
      try
      {
        var response = await JoinTournamentAsync(tournamentTemplate.TemplateId, LazySingleton<UserManager>.Instance.UserData.UserId, latitude, longitude, isPlayAgain);
        if (response.InternalError.HasValue)
        {
          LazySingleton<LoadingHUDManager>.Instance.Hide();
          ErrorHandler.HandleError(response.InternalError.Value, () => joinRetryAction?.Invoke().FireAndForget("StartTournament"), sourceForEvents: "home");
          return;
        }

        if (tournamentTemplate.Replay?.IsReplayAvailable ?? false)
        {
          await GetTournamentsAsync(false);
        }

        LazySingleton<LoadingHUDManager>.Instance.Hide();

        if (response.Response.Data != null)
        {
          // Charged amounts are the absolute difference between the local wallet and the wallet
          // returned by the join. For example, local cash 20 and returned cash 15 give 5.
          var realCashAmount = Math.Abs(LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.Cash) -
                                        LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.Cash,
                                          response.Response.Data.Wallets));

          var bonusCashAmount = Math.Abs(LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.BonusCash) -
                                         LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.BonusCash,
                                           response.Response.Data.Wallets));

          var tokenAmount =
            Math.Abs(LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.VirtualCurrency) -
                     LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.VirtualCurrency,
                       response.Response.Data.Wallets));

          SendPlayTournamentEvent(tournamentTemplate, isStartedFromHome, realCashAmount, bonusCashAmount, tokenAmount, "entered", "tournament");

          FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventJoinGroup, FirebaseAnalytics.ParameterGroupId, response.Response.Data.Tournament.TournamentId);
          MonoSingleton<Analytics>.Instance.LogEvent("entered_tournament");

          if(isReplayGame)
          {
            SendReplayTournamentEvent(tournamentTemplate, response.Response.Data.Tournament.TournamentId);
          }

          LazySingleton<UserWalletManager>.Instance.UpdateUserWallet(false, "home").FireAndForget();

          // Cash and bonus cash share one event name. An unmapped fee type gives an empty name.
          var eventName = entryFeeType switch
          {
            CurrencyType.Cash or CurrencyType.BonusCash => "entered_cash_tournament",
            CurrencyType.VirtualCurrency => "entered_token_tournament",
            CurrencyType.Ad => "entered_ad_tournament",
            CurrencyType.Nothing => "entered_free_tournament",
            _ => ""
          };

          MonoSingleton<Analytics>.Instance.LogEvent(eventName);
          
          // Runs last, after all analytics and the wallet refresh have been started, so listeners
          // see a fully joined tournament.
          StartTournamentFlow(response.Response.Data.Tournament, response.Response.Data.GameplayUserData, response.Response.Data.BestScore, response.Response.Data.Gifts, isPlayAgain);
        }
        else
        {
          ErrorHandler.HandleError(ErrorCodeHelper.GetHumanizedInternalError(-1), () =>
          {
            StartTournament(tournamentTemplate, latitude, longitude, isStartedFromHome, entryFeeType, joinRetryAction);
          }, sourceForEvents: "home");
        }
      }
      catch (Exception ex)
      {
        Debug.LogError(ex.Message);
        LazySingleton<LoadingHUDManager>.Instance.Hide();
      }
    }

    /// <summary>
    /// Position is the 1-based index in the last sorted list where both id and name match. For
    /// example, the third template logs "3". It stays 0 when the template is missing or nothing has
    /// been sorted yet.
    /// </summary>
    private void SendPlayTournamentEvent(TournamentTemplate tournamentTemplate, bool isStartedFromHome, decimal entryFeeRealCashAmount, decimal entryFeeBonusCashAmount, decimal entryFeeTokenAmount, string action, string @object)
    {
      var templates = _lastSortedResponse?.Response?.Data?.Templates ?? new List<TournamentTemplate>();

      int tournamentPosition = 0;

      for(int i = 0; i < templates.Count; i++)
      {
        if(templates[i].TemplateId == tournamentTemplate.TemplateId && templates[i].Name == tournamentTemplate.Name)
        {
          tournamentPosition = i + 1;
          break;
        }
      }

      var tournamentType = TournamentType(tournamentTemplate);

      MonoSingleton<Analytics>.Instance.LogEvent(action, @object, isStartedFromHome ? "home" : "tournament_details", tournamentTemplate.TemplateId, tournamentPosition.ToString(), "debit", null, $"{entryFeeRealCashAmount}", $"{entryFeeBonusCashAmount}", $"{entryFeeTokenAmount}", null, "tournament_type = " + tournamentType, tournamentTemplate.Name);
    }

    /// <summary>
    /// Each amount is the first replay fee of that currency, or 0 when there is none. Replay must
    /// be non-null.
    /// </summary>
    private void SendReplayTournamentEvent(TournamentTemplate tournamentTemplate, string tournamentId)
    {
      var tournamentType = TournamentType(tournamentTemplate);
      MonoSingleton<Analytics>.Instance.LogEvent("clicked", "replay", "home", tournamentTemplate.TemplateId, null, "debit", tournamentId, $"{tournamentTemplate.Replay.EntryFees.FirstOrDefault(dto => dto.CurrencyType == CurrencyType.Cash)?.Balance ?? 0}", $"{tournamentTemplate.Replay.EntryFees.FirstOrDefault(dto => dto.CurrencyType == CurrencyType.BonusCash)?.Balance ?? 0}", $"{tournamentTemplate.Replay.EntryFees.FirstOrDefault(dto=> dto.CurrencyType == CurrencyType.VirtualCurrency)?.Balance ?? 0}", null, "tournament_type = " + tournamentType);
    }

    /// <summary>
    /// Even when the ad fails to show, the tournament is joined as ad-paid, but only for this
    /// flow's placement with a cached template. The cache is not cleared here; only the next
    /// PlayTournament clears it.
    /// </summary>
    public void OnRewardedAdFailedToDisplayEvent(string adUnitId, MaxSdkBase.ErrorInfo errorInfo,
      MaxSdkBase.AdInfo adInfo, Func<Task> joinRetryAction)
    {
      LazySingleton<LoadingHUDManager>.Instance.Hide();

      if (_tournamentTemplateCachedForAdEntryFee == null)
      {
        return;
      }

      if(adInfo.Placement == PlayTournamentAdPlacement)
      {
        StartTournament(_tournamentTemplateCachedForAdEntryFee, 0, 0, _isStartedFromHomeCachedForAdEntryFee, CurrencyType.Ad, joinRetryAction);
      }
    }

    /// <summary>
    /// Logs the completed ad with an empty id when nothing is cached. The join happens only for
    /// this flow's placement with a cached template.
    /// </summary>
    public void OnRewardedOnAdReceivedRewardEvent(string adUnitId, MaxSdkBase.Reward reward,
      MaxSdkBase.AdInfo adInfo, Func<Task> joinRetryAction)
    {
      LazySingleton<LoadingHUDManager>.Instance.Hide();
      MonoSingleton<Analytics>.Instance.LogEvent("completed", "watch_ad", "tournament", null, null, null, _tournamentTemplateCachedForAdEntryFee?.TemplateId ?? "");

      if (_tournamentTemplateCachedForAdEntryFee == null)
      {
        return;
      }

      if(adInfo.Placement == PlayTournamentAdPlacement)
      {
        StartTournament(_tournamentTemplateCachedForAdEntryFee, 0, 0, _isStartedFromHomeCachedForAdEntryFee, CurrencyType.Ad, joinRetryAction);
      }
    }

    /// <summary>
    /// Hides the HUD and logs an unfilled ad. No tournament is joined here.
    /// </summary>
    public void OnRewardedAdLoadFailedEvent(string adUnitId, MaxSdkBase.ErrorInfo errorInfo)
    {
      LazySingleton<LoadingHUDManager>.Instance.Hide();
      MonoSingleton<Analytics>.Instance.LogEvent("not_filled", "ad", "tournament", null, null, null, _tournamentTemplateCachedForAdEntryFee?.TemplateId ?? "");
    }

    /// <summary>
    /// Unsubscribes before logging, so only one finished purchase is logged per subscription.
    /// </summary>
    private void DepositingCashPurchaseFinished(DepositData depositData, UserStatusAfterDeposit _)
    {
      if(_shouldTrackNotEnoughCashEvent)
      {
        UnsubscribeFromDepositingCashPurchaseFinishedEvent();
        MonoSingleton<Analytics>.Instance.LogEvent("viewed", "pop_up", "home", "not_enough_cash", "deposit_package", null,
          depositData.ProductId, $"{depositData.DepositAmount}", $"{depositData.BonusAmount}",
          $"{depositData.TokensAmount}");
      }
    }

    /// <summary>
    /// Controls whether the next PreloadData also preloads the user's tournament status.
    /// </summary>
    public void SetFirstPreloadData(bool isFirstLoadData)
    {
      _isFirstPreloadData = isFirstLoadData;
    }
  }
}
