/*
 * Loads the player's dynamic challenges and the onboarding staged challenge from the challenges
 * service, turns them into display data, caches them and shows their popups. For dynamic
 * challenges, the service response passes through GetDynamicChallengesAsync: assets are
 * downloaded, DynamicChallengeData objects are built and sorted, and the list is stored in
 * _challengesData and raised through OnDynamicChallengesUpdated. PreloadData fills a separate
 * startup list, which the startup methods reuse instead of fetching again. Init must run before
 * any method that calls the service, because that is where _challengesService is created.
 * Completion, claim and tournament-play notices go out through events; ChallengeCompleted waits
 * until a subscriber completes the TaskCompletionSource it hands out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Challenges.Communication;
using IxbeLor.Challenges.Controllers;
using IxbeLor.Challenges.Data;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.Core.Utils;
using IxbeLor.HomeScreen.Home.Data;
using IxbeLor.HomeScreen.Home.UI;
using IxbeLor.Managers;
using IxbeLor.User.Data;
using IxbeLor.User.Managers;
using UnityEngine;

namespace IxbeLor.Challenges.Managers
{
    public class ChallengesManager : PreloadableSingleton<ChallengesManager>
    {
        /// <summary>
        /// Every event starts with an empty handler, so it can be raised without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event Action<List<DynamicChallengeData>, bool> OnDynamicChallengesUpdated = (_, _) => { };
        public event Action<string> OnChallengesTournamentTemplatePlay = (_) => { };
        public event Action<string> OnChallengeClaimed = (_) => { };
        /// <summary>
        /// The second argument is the task that ChallengeCompleted awaits, so a subscriber must set
        /// its result before that call can return.
        /// </summary>
        public event Action<string, TaskCompletionSource<bool>> OnChallengeCompleted = (_, _) => { };

        private ChallengesService _challengesService;
        /// <summary>
        /// Stays null until a preload succeeds, and Clear sets it back to null;
        /// ShowDynamicChallengesAsync treats null as "no preload available".
        /// </summary>
        private List<DynamicChallengeData> _dynamicChallengesPreloadedData;
        /// <summary>
        /// Holds the last completed fetch. IsChallengeTournament searches it, and
        /// CheckIsNewProgressForChallenge compares new data against it.
        /// </summary>
        private List<DynamicChallengeData> _challengesData;

        /// <summary>
        /// Passed along with every OnDynamicChallengesUpdated call.
        /// TryToShowPostTournamentDynamicChallenge turns it off while it handles a finished
        /// tournament.
        /// </summary>
        private bool _isNeedToUpdateFloatingUi = true;

        private StagedChallengeData _stagedChallengeData;
        public StagedChallengeData StagedChallengeData => _stagedChallengeData;

        public void Init(CancellationToken cancellationToken)
        {
            _challengesService = new ChallengesService(cancellationToken);
        }

        /// <summary>
        /// _isNeedToUpdateFloatingUi is not reset here, so it keeps its current value.
        /// </summary>
        public void Clear()
        {
            _dynamicChallengesPreloadedData = null;
            _challengesData = null;
            _stagedChallengeData = null;
        }

        protected override async Task PreloadData()
        {
            await PreloadDynamicChallenges();
        }

        /// <summary>
        /// A failure is only logged. The preloaded list then keeps its previous value, which is
        /// null after Clear or before the first preload.
        /// </summary>
        private async Task PreloadDynamicChallenges()
        {
            try
            {
                _dynamicChallengesPreloadedData = await GetDynamicChallengesAsync();
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
        }

        public async Task TryToShowDynamicChallengeFloatingsOnStartup()
        {
            await WaitUntilPreloading(false);
            if (!_dynamicChallengesPreloadedData.IsNullOrEmpty())
            {
                OnDynamicChallengesUpdated(_dynamicChallengesPreloadedData, _isNeedToUpdateFloatingUi);
            }
        }

        /// <summary>
        /// In the startup flow, the preloaded list is reused and no update event is raised. Without
        /// a preload, the method falls back to a fresh fetch plus the event. It returns false when
        /// the player stops the sequence or when an error occurs.
        /// </summary>
        public async Task<bool> ShowDynamicChallengesAsync(bool isStartupFlow = false)
        {
            try
            {
                if (_dynamicChallengesPreloadedData == null)
                    isStartupFlow = false;

                var challenges = isStartupFlow ? _dynamicChallengesPreloadedData : await GetDynamicChallengesAsync();
                if (!isStartupFlow)
                    OnDynamicChallengesUpdated(challenges, _isNeedToUpdateFloatingUi);

                bool continueSequence = true;
                foreach (var dynamicChallengeData in challenges)
                {
                    // Expired and Revealed challenges get no popup. For a list of [InProgress,
                    // Expired, Completed], popups open for the first and third entries only.
                    if (dynamicChallengeData.UserProgressStatus is not ChallengeStatus.Expired && dynamicChallengeData.UserProgressStatus is not ChallengeStatus.Revealed)
                    {
                        continueSequence = await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<ChallengePopupController, bool>(
                            new ChallengeControllerIntent()
                            {
                                ChallengeData = dynamicChallengeData,
                            });

                        if (!continueSequence)
                        {
                            break;
                        }

                        // Should be added to the next challenge opening, because otherwise it goes without delay-pause
                        await Task.Delay(100);
                    }
                }

                // An empty list, or one where every challenge is skipped, returns true.
                return continueSequence;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            return false;
        }


        /// <summary>
        /// The popup's bool result is awaited but not used; the method only waits for the popup to
        /// close.
        /// </summary>
        public async Task ShowDynamicChallenge(DynamicChallengeData data)
        {
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<ChallengePopupController, bool>(
                new ChallengeControllerIntent()
                {
                    ChallengeData = data,
                    OnClose = null,
                    OnPlay = null
                });
        }

        public async Task ShowStagedChallenge()
        {
            try
            {
                var stagedChallengeData = await GetStagedChallenge();
                MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
                await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<StagedChallengePopupController, bool>(
                    new StagedChallengeControllerIntent()
                    {
                        ChallengeData = stagedChallengeData,
                        OnClose = null,
                    });
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Runs only while the "second staged challenge requested" preference is set. If no id is
        /// stored yet, the id is taken from the current staged challenge, but only when that
        /// challenge is InProgress and of type OnboardingSecond3xCashTimes. Otherwise the method
        /// returns with the flag still set, so a later call tries again.
        /// </summary>
        public async Task UnlockSecondStageChallenge()
        {
            try
            {
                if (LazySingleton<Preferences>.Instance.SecondStagedChallengeRequested)
                {
                    if (LazySingleton<Preferences>.Instance.SecondStagedChallengeId.IsNullOrEmpty())
                    {
                        var data = await GetStagedChallenge();
                        if (data != null && data.UserProgressStatus == ChallengeStatus.InProgress && data.Type == ChallengeType.OnboardingSecond3xCashTimes)
                        {
                            LazySingleton<Preferences>.Instance.SecondStagedChallengeId = data.ChallengeId;
                        }
                        else
                        {
                            return;
                        }
                    }

                    var response = await _challengesService.UnlockStagedChallenge(LazySingleton<Preferences>.Instance.SecondStagedChallengeId);
                    // On a server error, both the flag and the stored id stay as they are, so the
                    // unlock is retried on the next call.
                    if (response.InternalError != null)
                    {
                        ErrorHandler.HandleError(response.InternalError.Value);
                        return;
                    }

                    LazySingleton<Preferences>.Instance.SecondStagedChallengeRequested = false;
                    LazySingleton<Preferences>.Instance.SecondStagedChallengeId = string.Empty;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// If the fetch fails, the error is logged and no update event is raised.
        /// </summary>
        public async Task UpdateDynamicChallenges()
        {
            try
            {
                var challenges = await GetDynamicChallengesAsync();
                OnDynamicChallengesUpdated(challenges, _isNeedToUpdateFloatingUi);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        public void TournamentPlay(string tournamentTemplateId)
        {
            OnChallengesTournamentTemplatePlay(tournamentTemplateId);
        }

        public async Task ChallengeCompleted(string tournamentTemplateId)
        {
            var waitingTask = new TaskCompletionSource<bool>();
            OnChallengeCompleted(tournamentTemplateId, waitingTask);
            await waitingTask.Task;
        }

        /// <summary>
        /// The claimed id is removed from both "already shown" preference lists. The lists are then
        /// assigned back so the preference setters receive the changed lists.
        /// </summary>
        public void ChallengeClaimed(string tournamentTemplateId, string challengeId)
        {
            OnChallengeClaimed(tournamentTemplateId);
            LazySingleton<Preferences>.Instance.CompletedChallengePopsShown =
                RemoveChallengeShownData(challengeId, LazySingleton<Preferences>.Instance.CompletedChallengePopsShown);
            LazySingleton<Preferences>.Instance.ChallengesWithShownAnimation =
                RemoveChallengeShownData(challengeId, LazySingleton<Preferences>.Instance.ChallengesWithShownAnimation);

        }

        /// <summary>
        /// Changes the given list in place and returns it. An id that is not in the list leaves the
        /// list as it is.
        /// </summary>
        private List<string> RemoveChallengeShownData(string challengeId, List<string> challengesShown)
        {
            challengesShown.Remove(challengeId);
            return challengesShown;
        }

        private async Task<List<DynamicChallengeData>> GetDynamicChallengesAsync()
        {
            try
            {
                var challenges = new List<DynamicChallengeData>();

                // Until onboarding is complete, the method returns an empty list without calling
                // the server, and the cached _challengesData is left unchanged.
                if (!LazySingleton<UserOnboardingManager>.Instance.IsOnboardingCompleted)
                    return challenges;

                var response = await _challengesService.GetChallengesAsync(ChallengeType.WinXCash, ChallengeType.Win1PlaceXTimes, ChallengeType.WinTop3XTimes, ChallengeType.WinXScoreXTimes, ChallengeType.SolveGameXTimes);

                // A server error is turned into an exception, which the outer catch logs and
                // rethrows to the caller.
                if (response.InternalError != null)
                {
                    throw new Exception("response.InternalError != null");
                }

                // A response with no data clears the cache, so IsChallengeTournament returns false
                // afterwards.
                if (response.Response.Data == null)
                {
                    _challengesData = null;
                    return challenges;
                }

                var ct = GameServiceManager.Instance.AppCloseCT;

                foreach (var challengeModel in response.Response.Data.Challenges)
                {
                    try
                    {
                        // The four asset files download in parallel. The sprites are then
                        // requested one after another once every download has finished.
                        await Task.WhenAll(
                            FileLoader.Instance.DownloadFileAsync(challengeModel.Assets.PopUp, cancellationToken: ct),
                            FileLoader.Instance.DownloadFileAsync(challengeModel.Assets.FloatingIcon, cancellationToken: ct),
                            FileLoader.Instance.DownloadFileAsync(challengeModel.Assets.HeaderTournament, cancellationToken: ct),
                            FileLoader.Instance.DownloadFileAsync(challengeModel.Assets.ChestIcon, cancellationToken: ct));
                        var popupSprite = await FileLoader.Instance.DownloadSpriteAsync(challengeModel.Assets.PopUp, cancellationToken: ct);
                        var floatingSprite = await FileLoader.Instance.DownloadSpriteAsync(challengeModel.Assets.FloatingIcon, cancellationToken: ct);
                        var headerTournamentSprite = await FileLoader.Instance.DownloadSpriteAsync(challengeModel.Assets.HeaderTournament, cancellationToken: ct);
                        var chestIconSprite = await FileLoader.Instance.DownloadSpriteAsync(challengeModel.Assets.ChestIcon, cancellationToken: ct);

                        // CheckIsNewProgressForChallenge runs before _challengesData is replaced
                        // further down, so it compares against the previous fetch.
                        challenges.Add(
                            new DynamicChallengeData(
                            challengeModel.GameId,
                            challengeModel.ChallengeId,
                            challengeModel.TournamentId,
                            challengeModel.Name,
                            challengeModel.StartAt,
                            challengeModel.EndAt,
                            challengeModel.Type,
                            challengeModel.OrderIndex,
                            popupSprite,
                            floatingSprite,
                            headerTournamentSprite,
                            chestIconSprite,
                            challengeModel.Rewards,
                            challengeModel.Metagame,
                            challengeModel.UserProgressStatus,
                            challengeModel.UserProgressMetagame,
                            CheckIsNewProgressForChallenge(challengeModel)));
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }

                // Sorts in ascending OrderIndex order; for example, indexes 3, 1, 2 become 1, 2,
                // 3. List.Sort is not stable, so challenges with the same index may appear in
                // either order.
                challenges.Sort(
                    (lChallenge, rChallenge) => lChallenge.OrderIndex.CompareTo(rChallenge.OrderIndex));

                _challengesData = challenges;
                return challenges;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                throw;
            }
        }

        public async Task<ServerResponseMessage<BaseResponse>> ClaimChallengesReward(string challengeId)
        {
            var response = await _challengesService.ClaimChallengesRewards(challengeId);
            return response;
        }

        public void SetUpdateFloatingUiEnabled(bool isNeedToUpdateFloatingUi)
        {
            _isNeedToUpdateFloatingUi = isNeedToUpdateFloatingUi;
        }

        /// <summary>
        /// Returns the first cached challenge whose TournamentId matches. A null cache or no match
        /// gives null data and false.
        /// </summary>
        public bool IsChallengeTournament(string tournamentId, out DynamicChallengeData challengeData)
        {
            challengeData = _challengesData?.FirstOrDefault(c => c.TournamentId == tournamentId);

            return challengeData != null;
        }

        /// <summary>
        /// Acts only when the template id matches a cached challenge tournament. For a Completed
        /// challenge, it first awaits the completion subscribers, then shows the challenge popup
        /// once per challenge id, with shown ids recorded in CompletedChallengePopsShown. For any
        /// other status, it refreshes the challenge list instead. It returns true only when that
        /// popup was shown.
        /// </summary>
        public async Task<bool> TryToShowPostTournamentDynamicChallenge(string templateId)
        {
            if (IsChallengeTournament(templateId, out var challengeData))
            {
                SetUpdateFloatingUiEnabled(false);

                IsChallengeTournament(templateId, out DynamicChallengeData freshChallengeData);

                if (freshChallengeData != null && freshChallengeData.UserProgressStatus == ChallengeStatus.Completed)
                {
                    var listOfIds = LazySingleton<Preferences>.Instance.CompletedChallengePopsShown;
                    // Whether the popup was already shown is read before the completion handlers
                    // are awaited, and that saved answer decides what happens next.
                    var isChallengeShown = listOfIds.Contains(challengeData.ChallengeId);

                    await ChallengeCompleted(templateId);

                    if (!isChallengeShown)
                    {
                        listOfIds.Add(challengeData.ChallengeId);
                        LazySingleton<Preferences>.Instance.CompletedChallengePopsShown = listOfIds;
                        await ShowDynamicChallenge(challengeData);
                        return true;
                    }
                }
                else
                {
                    await UpdateDynamicChallenges();
                }

                SetUpdateFloatingUiEnabled(true);
            }

            return false;
        }

        public async Task<StagedChallengeData> GetStagedChallenge()
        {
            try
            {
                // The server is asked only between the ChallengeUnlocked onboarding stage and the
                // end of onboarding. Outside that window, the method returns null and the cached
                // staged data is left unchanged.
                if (LazySingleton<UserOnboardingManager>.Instance.UserOnboardingStatus < UserOnboardingStatus.ChallengeUnlocked || LazySingleton<UserOnboardingManager>.Instance.IsOnboardingCompleted)
                    return null;

                var response = await _challengesService.GetStagedChallengeAsync();

                if (response.InternalError != null)
                {
                    throw new Exception("response.InternalError != null");
                }

                if (response.Response.Data == null)
                {
                    _stagedChallengeData = null;
                    return null;
                }

                // Only the first challenge in the response is used as the staged challenge.
                var challengeModel = response.Response.Data.Challenges.FirstOrDefault();

                var data = new StagedChallengeData(challengeModel.GameId, challengeModel.ChallengeId,
                    challengeModel.TournamentId, challengeModel.Name, challengeModel.StartAt, challengeModel.EndAt,
                    challengeModel.Type, challengeModel.OrderIndex, challengeModel.Rewards,
                    challengeModel.Metagame, challengeModel.UserProgressStatus, challengeModel.UserProgressMetagame,
                    CheckIsNewProgressForStagedChallenge(challengeModel));

                // The cache is replaced only after the new-progress check above has compared
                // against its old value.
                _stagedChallengeData = data;

                return data;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                throw;
            }
        }

        /// <summary>
        /// Uses Amount when the server sends it, and AmountOfTimes otherwise. For example, a
        /// previous Amount of 50 and a new Amount of 80 give true. A challenge missing from the
        /// previous fetch, or a first fetch, gives false. A null previous Amount also gives false,
        /// because comparing a nullable with null is false.
        /// </summary>
        private bool CheckIsNewProgressForChallenge(GetChallengesResponse.UserChallengeModel challengeModel)
        {
            if (_challengesData != null)
            {
                var previousChallenge = _challengesData.FirstOrDefault(ch => ch.ChallengeId == challengeModel.ChallengeId);

                if (previousChallenge != null)
                {
                    return challengeModel.UserProgressMetagame.Amount is not null ?
                        challengeModel.UserProgressMetagame.Amount > previousChallenge.UserProgressMetagame.Amount :
                        challengeModel.UserProgressMetagame.AmountOfTimes > previousChallenge.UserProgressMetagame.AmountOfTimes;
                }
            }

            return false;
        }

        /// <summary>
        /// Compares with the staged challenge cached last, using the same rule of Amount first and
        /// AmountOfTimes otherwise. The challenge id is not checked, and there is no earlier data
        /// on the first fetch, which gives false.
        /// </summary>
        private bool CheckIsNewProgressForStagedChallenge(GetChallengesResponse.UserChallengeModel challengeModel)
        {
            if (_stagedChallengeData != null)
            {
                return challengeModel.UserProgressMetagame.Amount is not null ?
                    challengeModel.UserProgressMetagame.Amount > _stagedChallengeData.UserProgressMetagame.Amount :
                    challengeModel.UserProgressMetagame.AmountOfTimes > _stagedChallengeData.UserProgressMetagame.AmountOfTimes;
            }

            return false;
        }
    }
}
