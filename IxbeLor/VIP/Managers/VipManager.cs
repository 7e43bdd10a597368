/*
 * Keeps the client's VIP status and VIP battle pass state, loading the active pass and the user's
 * progress from a VipService in parallel and raising events so UI listeners can redraw. Two
 * property setters hold the state together: setting Progression moves the old value into a
 * "previous" slot, and setting ActiveVipBattlePassData drops both progress snapshots when the pass
 * id no longer matches. UpdateProgression compares the previous and current snapshots and turns
 * any advance into per-game progress bar segments and floating animation states, which the battle
 * pass popup later replays. Init must run before any request, and wallet and deposit managers are
 * used to fund a pass activation when the balance is too low.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.Core.Utils;
using IxbeLor.CurrencyAnimation.UI;
using IxbeLor.DepositingCash.Communication;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.Managers;
using IxbeLor.Progression.Managers;
using IxbeLor.UserWallet.Data;
using IxbeLor.UserWallet.Managers;
using IxbeLor.VIP.Communication;
using IxbeLor.VIP.Controllers;
using IxbeLor.VIP.Data;
using IxbeLor.VIP.Interfaces;
using Newtonsoft.Json;
using UnityEngine;

namespace IxbeLor.VIP.Managers
{
    public class VipManager : PreloadableSingleton<VipManager>, IVipManager
    {
        /// <summary>
        /// Server error code meaning the pass has expired or been deleted; it is matched against
        /// the ErrorCode of a failed progress request in TryToShowVipBattlePassPopupAsync, where a
        /// match opens the finished-pass popup.
        /// </summary>
        public const int BattlePassExpiredOrDeleted = 652;
        
        /// <summary>
        /// Created in Init and used by every request method, so Init must be called before any of
        /// them.
        /// </summary>
        private VipService _service;
        private ActiveVipBattlePassData _activeVipBattlePassData;
        /// <summary>
        /// Snapshot that Progression held before its latest assignment; it is the baseline for
        /// detecting progress gains.
        /// </summary>
        private VipBattlePassUserProgressData _prevBattlePassProgression;
        private VipBattlePassUserProgressData _battlePassProgression;
        /// <summary>
        /// Baseline saved when progress is first detected after the last popup, so the popup can
        /// animate every gain since then; it is cleared each time the popup flow ends.
        /// </summary>
        private VipBattlePassUserProgressData _lastBattlePassPopupProgression;
        public bool IsVipCellCollectInProgress;
        
        public ActiveVipBattlePassData ActiveVipBattlePassData
        {
            get => _activeVipBattlePassData;

            private set
            {
                // Both sides are null-propagated, so a null pass and a null progress compare equal
                // and clear nothing. Example: active pass 7 replaced by pass 8 while progress
                // still belongs to 7 drops both progress snapshots, so stale progress is never
                // paired with a new pass.
                if (value?.PassId != Progression?.PassId)
                {
                    _prevBattlePassProgression = null;
                    _battlePassProgression = null;
                }
                
                _activeVipBattlePassData = value;
            }
        }

        public VipBattlePassUserProgressData Progression
        {
            get => _battlePassProgression;

            private set
            {
                // Every assignment, including null, shifts the old value into the previous slot;
                // this is what GetVipBattlePassUpdateData compares against.
                _prevBattlePassProgression = _battlePassProgression;
                _battlePassProgression = value;
            }
        }
        
        /// <summary>
        /// The bool argument tells listeners whether the UI should redraw.
        /// </summary>
        public event Action<ActiveVipBattlePassData, VipBattlePassUserProgressData, bool> BattlePassDataUpdated = delegate { };
        public event Action<ActiveVipBattlePassData, VipBattlePassUserProgressData> TriggerBattlePassUiUpdate = delegate { };
        public event Action VipBattlePassActiveDataUpdated = delegate { };
        public event Action VipBattlePassProgressionUpdated = delegate { };
        public event Action<VipBattlePassUpdateData> VipBattleProgressDetected = delegate { };
        public static event Action<bool> OnVipStatusActivated = delegate { };
        
        public void Init(CancellationToken cancellationToken)
        {
            _service = new VipService(cancellationToken);
        }

        /// <summary>
        /// Writes the fields directly, bypassing the setters, and unlike ResetBattlePassData also
        /// forgets the popup baseline.
        /// </summary>
        public void Clear()
        {
            _activeVipBattlePassData = null;
            _prevBattlePassProgression = null;
            _battlePassProgression = null;
            _lastBattlePassPopupProgression = null;
        }
        
        /// <summary>
        /// Does nothing when no active pass is loaded. The active pass is cleared first, so its
        /// setter may already null both progress fields before Progression is set to null.
        /// </summary>
        public void ResetBattlePassData()
        {
            if (ActiveVipBattlePassData != null)
            {
                ActiveVipBattlePassData = null;
                Progression = null;
            }
        }
        
        /// <summary>
        /// Both requests run in parallel. Progression is assigned before ActiveVipBattlePassData so
        /// that the active pass setter checks the freshly loaded progress and discards it if it
        /// belongs to another pass. Errors are logged and leave the state unchanged.
        /// </summary>
        protected override async Task PreloadData()
        {
            try
            {
                var activeBattlePassDataTask = GetActiveBattlePassDataAsync();
                var battlePassUserProgressDataTask = GetBattlePassProgressAsync();
                await Task.WhenAll(activeBattlePassDataTask, battlePassUserProgressDataTask);
                Progression = battlePassUserProgressDataTask.Result;
                ActiveVipBattlePassData = activeBattlePassDataTask.Result;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
        
        /// <summary>
        /// Runs the inherited Preload step, notifies listeners even when nothing was loaded, and
        /// returns true only when both the pass and the progress are present.
        /// </summary>
        public async Task<bool> UpdateBattlePassData(bool isNeedUpdateUi = true)
        {
            await Preload();
            BattlePassDataUpdated.Invoke(ActiveVipBattlePassData, Progression, isNeedUpdateUi);
            return ActiveVipBattlePassData != null && Progression != null;
        }
        
        public async Task<bool> UpdateActiveBattlePassDataAsync()
        {
            try
            {
                ActiveVipBattlePassData = await GetActiveBattlePassDataAsync();
                return ActiveVipBattlePassData != null;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
        }
        
        public async Task<bool> UpdateBattlePassUserProgressAsync()
        {
            try
            {
                Progression = await GetBattlePassProgressAsync();
                return Progression != null;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
        }
        
        public async Task TryToShowFloatingOnStartup()
        {
            // Waits on the inherited preloading step and then raises the UI trigger only when both
            // pieces of data are present.
            await WaitUntilPreloading(false);
            if (ActiveVipBattlePassData != null && Progression != null)
            {
                TriggerBattlePassUiUpdate.Invoke(ActiveVipBattlePassData, Progression);
            }
        }
        
        /// <summary>
        /// Returns null on any internal error or empty data, without retrying, so callers treat a
        /// failure as "no VIP status".
        /// </summary>
        private async Task<VipResponse> GetVipStatusAsync()
        {
            var response = await _service.GetVipStatusAsync();
            if (response.InternalError.HasValue || response.Response.Data == null)
            {
                return null;
            }
            
            return response.Response;
        }
        
        /// <summary>
        /// On a failed or empty response the error handler receives this method as its retry
        /// callback, so each retry issues the whole request again.
        /// </summary>
        public async Task<VipResponse> ActivateVipStatusAsync()
        {
            var response = await _service.PostVipStatusAsync();
            if (response.InternalError.HasValue)
            {
                return await ErrorHandler.HandleErrorAndRetryAsync(response.InternalError.Value, null, ActivateVipStatusAsync);
            }

            if (response.Response.Data == null)
            {
                return await ErrorHandler.HandleErrorAndRetryAsync(ErrorCodeHelper.GetHumanizedInternalError(), null, ActivateVipStatusAsync);
            }

            return response.Response;
        }

        public void VipStatusActivated(bool isVip)
        {
            OnVipStatusActivated.Invoke(isVip);
        }

        public async Task TryToShowVipActivatingAsync()
        {
            var vipResponse = await GetVipStatusAsync();
            // The popup gets a completion source and this method waits until the popup sets its
            // result, so callers resume only after the popup is done.
            if (vipResponse?.Data != null && vipResponse.Data.IsNeedActivateVip)
            {
                var tcs = new TaskCompletionSource<bool>();
                MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
                PopupNavManager.Instance.ShowPopup<VipActivateController>(new VipActivateControllerIntent
                {
                    Tcs = tcs
                });

                await tcs.Task;
            }
        }
        
        /// <summary>
        /// Shows the battle pass popup using the data already loaded, with no new request. It
        /// returns false when data is missing, the pass has ended (EndDate compared with UTC now),
        /// or every reward has been collected.
        /// </summary>
        public async Task<bool> TryToShowVipBattlePassPopupWithoutPreloadAsync(Vector3? openPopupWorldPosition = null)
        {
            try
            {
                if (ActiveVipBattlePassData != null && Progression != null && ActiveVipBattlePassData.EndDate > DateTime.UtcNow)
                {
                    if (Progression?.AllCollected == true)
                    {
                        return false;
                    }
                    
                    VipBattlePassUpdateData updateData = null;
                    // With no saved baseline there is no update data, and the popup falls back to
                    // the previous progress snapshot below.
                    if (_lastBattlePassPopupProgression != null)
                    {
                        updateData = GetVipBattlePassUpdateData(_lastBattlePassPopupProgression, Progression);
                    }
                    
                    var intent = new VipBattlePassControllerIntent
                    {
                        PrevBattlePassUserProgress = _lastBattlePassPopupProgression ?? _prevBattlePassProgression,
                        ActiveBattlePassUserProgress = Progression,
                        UpdateData = updateData,
                        EndAt = ActiveVipBattlePassData.EndDate,
                        Ct = GameServiceManager.Instance.AppCloseCT,
                        OpenPopupWorldPosition = openPopupWorldPosition
                    };
                    
                    var isRewardCollected = await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<VipBattlePassController, bool>(intent);
                    if (isRewardCollected)
                    {
                        // A collected reward may affect progression rewards, so they are checked
                        // again after the popup closes.
                        await LazySingleton<ProgressionManager>.Instance.CheckProgressionRewards(false);
                    }
                    
                    // Reset on every exit path, including the failure path below, so the next
                    // detected progress starts a new baseline.
                    _lastBattlePassPopupProgression = null;
                    return isRewardCollected;
                }
            }
            
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            
            _lastBattlePassPopupProgression = null;
            return false;
        }

        public async Task<bool> TryToShowVipBattlePassPopupAsync(Vector3? openPopupWorldPosition = null)
        {
            try
            {
                // Input stays blocked only while data loads; it is released before the popup opens
                // and also in the catch block.
                ScreenInputBlocker.Instance.SetActive(true);
                var activeBattlePassDataTask = GetActiveBattlePassDataAsync();
                // The callback runs only for an internal error, not for an empty response, and
                // opens the finished-pass popup just for code 652.
                var battlePassUserProgressDataTask = GetBattlePassProgressAsync(errorCode =>
                {
                    if (errorCode == BattlePassExpiredOrDeleted)
                    {
                        PopupNavManager.Instance.ShowPopup<VipBattlePassFinishedController>();
                    }
                });

                await Task.WhenAll(activeBattlePassDataTask, battlePassUserProgressDataTask);
                // Same order as in PreloadData, so the active pass setter validates the freshly
                // loaded progress.
                Progression = battlePassUserProgressDataTask.Result;
                ActiveVipBattlePassData = activeBattlePassDataTask.Result;
                BattlePassDataUpdated.Invoke(ActiveVipBattlePassData, Progression, true);
                ScreenInputBlocker.Instance.SetActive(false);

                return await TryToShowVipBattlePassPopupWithoutPreloadAsync(openPopupWorldPosition);
            }
            
            catch (Exception e)
            {
                Debug.LogError(e);
                ScreenInputBlocker.Instance.SetActive(false);
            }
            
            return false;
        }
        
        public async Task ShowVipBattlePassWinPointsAnimation(ApplyStepController asc, TaskCompletionSource<bool> iconAnimationWaitTcs, int points)
        {
            // The caller's completion source is set when the first point reaches its target, which
            // lets a waiting icon animation start before the whole currency animation ends;
            // TrySetResult ignores repeated calls.
            await CurrencyAnimationNavManager.Instance.ShowCurrencyAnimationAsync<VipBattlePassPointsAnimationController, bool>(new VipBattlePassWinPointsAnimationControllerIntent
            {
                Points = points,
                ApplyStepController = asc,
                FirstPointReachedTargetAction = () => iconAnimationWaitTcs.TrySetResult(true)
            });
        }
        
        public async Task<bool> TryToStartVipBattlePassActivationFlowAsync()
        {
            var isPopupClosedSuccessfully = await TryToShowVipBattlePassActivationPopupAsync();
            if (isPopupClosedSuccessfully)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Returns false when no active pass is loaded or the popup throws; otherwise it returns
        /// the popup's own bool result.
        /// </summary>
        private async Task<bool> TryToShowVipBattlePassActivationPopupAsync()
        {
            try
            {
                if (ActiveVipBattlePassData != null)
                {
                    return await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<VipBattlePassActivateController, bool>(new VipBattlePassActivateControllerIntent
                    {
                        EndTime = ActiveVipBattlePassData.EndDate,
                        Price = ActiveVipBattlePassData.Price,
                        PassId = ActiveVipBattlePassData.PassId
                    });
                }
            }
            
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            
            return false;
        }
        
        public async Task UpdateProgression(Func<bool> canAnimateProgress = null)
        {
            await UpdateBattlePassData();
            // A null delegate counts as permission, because null != false is true; only a delegate
            // that returns false skips the comparison.
            if (canAnimateProgress?.Invoke() != false)
            {
                var updateData = GetVipBattlePassUpdateData(_prevBattlePassProgression, _battlePassProgression);
                if (updateData != null)
                {
                    // Keeps the oldest baseline: repeated gains before the popup opens do not
                    // overwrite it, so the popup animates the combined gain.
                    if (_lastBattlePassPopupProgression == null)
                    {
                        _lastBattlePassPopupProgression = _prevBattlePassProgression;
                    }
                    VipBattleProgressDetected.Invoke(updateData);
                }
            }
        }

        private VipBattlePassUpdateData GetVipBattlePassUpdateData(VipBattlePassUserProgressData prevBattlePassProgression, VipBattlePassUserProgressData battlePassProgression)
        {
            // Lifted comparisons are false when either side is null, so missing data yields no
            // update. A gain means a higher game number or more keys in the same comparison.
            if (prevBattlePassProgression?.GameNumber < battlePassProgression?.GameNumber ||
                prevBattlePassProgression?.CurrentKeysAmount < battlePassProgression?.CurrentKeysAmount)
            {
                var floatingFinalAnimationTcs = new TaskCompletionSource<bool>();
                var progressBarUpdateDataList = GetVipBattlePassProgressBarUpdateData(prevBattlePassProgression, battlePassProgression);
                // Floating states: the start depends on whether rewards were pending before; the
                // end shows collection if either snapshot has pending rewards, otherwise it
                // returns to the timer. The animation advances to its final state automatically
                // only when neither snapshot has pending rewards.
                return new VipBattlePassUpdateData
                {
                    ProgressBarUpdateDataList = progressBarUpdateDataList,
                    FloatingStartAnimation = prevBattlePassProgression.HasPendingRewards
                        ? VipBattlePassFloatingAnimationState.CollectToProgressAnimation
                        : VipBattlePassFloatingAnimationState.TimerToProgressAnimation,
                    FloatingFinalAnimation = battlePassProgression.HasPendingRewards
                        ? VipBattlePassFloatingAnimationState.ProgressToCollectAnimation
                        : prevBattlePassProgression.HasPendingRewards
                            ? VipBattlePassFloatingAnimationState.ProgressToCollectAnimation
                            : VipBattlePassFloatingAnimationState.ProgressToTimerAnimation,
                    AutoAnimateToFinalState = !prevBattlePassProgression.HasPendingRewards && !battlePassProgression.HasPendingRewards,
                    FloatingAnimationTcs = floatingFinalAnimationTcs,
                    Points = progressBarUpdateDataList.Sum(d => d.FinalAmount - d.StartAmount)
                };
            }

            return null;
        }

        /// <summary>
        /// Builds one bar segment per game from the previous game number to the current one,
        /// inclusive, with PassProgress indexed by game number.
        /// </summary>
        private List<VipBattlePassProgressBarUpdateData> GetVipBattlePassProgressBarUpdateData(VipBattlePassUserProgressData prevBattlePassProgression, VipBattlePassUserProgressData battlePassProgression)
        {
            var prevGameNumber = prevBattlePassProgression.GameNumber;
            var battlePassGameNumber = battlePassProgression.GameNumber;
            var progressBarUpdateDataList = new List<VipBattlePassProgressBarUpdateData>();
            if (prevGameNumber == battlePassGameNumber)
            {
                // Same game: one segment from the old key count to the new one, capped by the
                // current KeysAmount.
                progressBarUpdateDataList.Add(new VipBattlePassProgressBarUpdateData
                {
                    StartAmount = prevBattlePassProgression.CurrentKeysAmount,
                    FinalAmount = battlePassProgression.CurrentKeysAmount,
                    MaxAmount = battlePassProgression.KeysAmount,
                    MetaGameNumber = battlePassProgression.GameNumber
                });
            }
            else
            {
                // Example: previous game 1 with 2 of 5 keys, current game 3 with 1 key. The result
                // is game 1 from 2 to 5, game 2 from 0 to PassProgress[2].Keys, and game 3 from 0
                // to 1. Each MaxAmount comes from PassProgress[i].Keys.
                for (var i = prevGameNumber; i <= battlePassGameNumber; i++)
                {
                    progressBarUpdateDataList.Add(new VipBattlePassProgressBarUpdateData
                    {
                        StartAmount = i == prevGameNumber ? prevBattlePassProgression.CurrentKeysAmount : 0,
                        FinalAmount = i == prevGameNumber
                            ? prevBattlePassProgression.KeysAmount
                            : i == battlePassGameNumber
                                ? battlePassProgression.CurrentKeysAmount
                                : battlePassProgression.PassProgress[i].Keys,
                        MaxAmount = battlePassProgression.PassProgress[i].Keys,
                        MetaGameNumber = battlePassProgression.PassProgress[i].MetagameNumber
                    });
                }
            }

            return progressBarUpdateDataList;
        }
        
        public async Task<bool> ActivateVipBattlePassAsync()
        {
            try
            {
                ScreenInputBlocker.Instance.SetActive(true);
    
                // Bonus cash counts toward the price, so a deposit is offered only when cash plus
                // bonus cash falls short.
                var fullUserBalance = UserWalletManager.Instance.GetUserWallet(CurrencyType.Cash) + UserWalletManager.Instance.GetUserWallet(CurrencyType.BonusCash);
                if ((ActiveVipBattlePassData == null ||
                    ActiveVipBattlePassData.Price > fullUserBalance) &&
                    !await TryMakeDeposit(ActiveVipBattlePassData.Price))
                {
                    ScreenInputBlocker.Instance.SetActive(false);
                    return false;
                }
                
                // Null comes back only if the error handler gives up, which is treated as a failed
                // activation.
                var response = await PostVipBattlePassActivateAsync();
                if (response == null)
                {                
                    ScreenInputBlocker.Instance.SetActive(false);
                    return false;
                }
                
                // The server may activate a different pass than the one cached, so the active pass
                // data is reloaded before progress is taken from the response.
                if (response.BattlePassId != ActiveVipBattlePassData.PassId)
                {
                    await UpdateActiveBattlePassDataAsync();
                }
                
                // Assigned after any reload, so the active pass setter cannot discard this new
                // progress.
                Progression = GetVipBattlePassUserProgressData(response);

                // The price is logged as text in both amount fields.
                MonoSingleton<Analytics>.Instance.LogEvent(
                    "activated",
                    "vip_pass",
                    "vip_battle_pass",
                    null,
                    null,
                    "debit",
                    null,
                    $"{ActiveVipBattlePassData.Price}",
                    $"{ActiveVipBattlePassData.Price}");
    
                ScreenInputBlocker.Instance.SetActive(false);
                
                return true;
            }
            
            catch (Exception e)
            {
                Debug.LogError(e);
                ScreenInputBlocker.Instance.SetActive(false);
            }
            
            return false;
        }
        
        public async Task<ServerResponseMessage<VipBattlePassUserProgressResponse>> CollectVipBattlePass(BattlePassRewardType prizeType, int? number)
        {
            var response = await _service.PostVipBattleCollectAsync(prizeType, number);
            return response;
        }
        
        /// <summary>
        /// Fetches VIP battle pass deposit products and payment settings in parallel. It returns
        /// true only when a payment flow reports success, and false on errors, an empty product
        /// list or missing settings.
        /// </summary>
        private async Task<bool> TryMakeDeposit(decimal minPrice)
        {
            try
            {
                var products = LazySingleton<DepositingCashManager>.Instance.GetProductsAsync(DepositPackageType.VipBattlePassOffer, String.Empty);
                var settings = LazySingleton<DepositingCashManager>.Instance.GetSettingsAsync();
                await Task.WhenAll(products, settings);
                if (products.Result.InternalError.HasValue || products.Result.Response.Data.IsNullOrEmpty() || settings.Result == null)
                {
                    return false;
                }
                
                // Takes the first product, in the order the service returns them, whose cash plus
                // bonus cash covers the price.
                var productData = products.Result.Response.Data.FirstOrDefault(data => data.CashAmount + data.BonusCashAmount >= minPrice);
                if (productData == null)
                {
                    return false;
                }
                
                var depositInformation = new DepositInformationData(productData.Id, productData.CashAmount, productData.BonusCashAmount, productData.VirtualCurrencyAmount,
                    LazySingleton<UserWalletManager>.Instance.GetCashBalanceWithAddition, settings.Result.IsAmexAvailable, "vip_battle_pass",
                    settings.Result.PaymentSystemTypes);

                var result = await LazySingleton<DepositingCashManager>.Instance.StartPaymentFlow(depositInformation);
                return result.IsSuccess;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            return false;
        }
        
        /// <summary>
        /// Uses the same retry pattern as ActivateVipStatusAsync and returns only the response
        /// payload.
        /// </summary>
        private async Task<VipBattlePassUserProgressResponse.CommonData> PostVipBattlePassActivateAsync()
        {
            var result = await _service.PostVipBattlePassActivateAsync();
            if (result.InternalError.HasValue)
            {
                return await ErrorHandler.HandleErrorAndRetryAsync(result.InternalError.Value, null, PostVipBattlePassActivateAsync);
            }

            if (result.Response.Data == null)
            {
                return await ErrorHandler.HandleErrorAndRetryAsync(ErrorCodeHelper.GetHumanizedInternalError(), null, PostVipBattlePassActivateAsync);
            }

            return result.Response.Data;
        }
        
        /// <summary>
        /// Maps the pass response into ActiveVipBattlePassData and returns null on any error or
        /// empty data.
        /// </summary>
        private async Task<ActiveVipBattlePassData> GetActiveBattlePassDataAsync()
        {
            var response = await GetVipBattlePassDataAsync();
            if (response.InternalError.HasValue || response.Response.Data == null)
            {
                return null;
            }
            
            return new ActiveVipBattlePassData
            {
                PassId = response.Response.Data.BattlePassId,
                StartDate = response.Response.Data.StartAt,
                EndDate = response.Response.Data.EndAt,
                Price = response.Response.Data.VipBattlePassPrice
            };
        }
        
        /// <summary>
        /// The optional handler receives only the server error code; an empty response returns null
        /// without calling it.
        /// </summary>
        private async Task<VipBattlePassUserProgressData> GetBattlePassProgressAsync(Action<int> errorHandler = null)
        {
            var response = await GetVipBattlePassUserProgressAsync();
            if (response.InternalError.HasValue)
            {
                errorHandler?.Invoke(response.InternalError.Value.ErrorCode);
                return null;
            }

            if (response.Response.Data == null)
            {
                return null;
            }

            return GetVipBattlePassUserProgressData(response.Response.Data);
        }

        /// <summary>
        /// Copies the response fields into the client model; the same mapping serves both the
        /// progress fetch and the activation response.
        /// </summary>
        private VipBattlePassUserProgressData GetVipBattlePassUserProgressData(VipBattlePassUserProgressResponse.CommonData commonData)
        {
            return new VipBattlePassUserProgressData
            {
                PassId = commonData.BattlePassId,
                GameNumber = commonData.MetagameNumber,
                KeysAmount = commonData.Keys,
                CurrentKeysAmount = commonData.CurrentKeys,
                IsActivated = commonData.IsVipBattlePassActivated,
                PassProgress = commonData.BattlePassProgress,
                GrandPrize = commonData.GrandPrizeModel
            };
        }
        
        private async Task<ServerResponseMessage<VipBattlePassUserProgressResponse>> GetVipBattlePassUserProgressAsync()
        {
            var response = await _service.GetVipBattleUserProgressAsync();
            return response;
        }
        
        private async Task<ServerResponseMessage<VipBattlePassResponse>> GetVipBattlePassDataAsync()
        {
            var response = await _service.GetVipBattlePassAsync();
            return response;
        }
    }
}
