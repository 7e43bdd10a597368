/*
 * Singleton that holds the user's wallet balances, saves them in Preferences and keeps the
 * previous snapshot so balance changes can be animated. Init must run first because it creates the
 * service. Every successful fetch through GetUserWalletAsync goes through the UserWallets setter.
 * The setter moves the current list to the previous slot, saves the new list and raises
 * OnUserWalletUpdated. The Get*UpdateData methods compare the two snapshots. UpdateUserWallet and
 * UpdateUserWalletAndProgression fetch data, send failures to ErrorHandler with a retry callback,
 * and can show a currency animation for balances that grew.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Utils;
using IxbeLor.CurrencyAnimation.Controllers;
using IxbeLor.CurrencyAnimation.Data;
using IxbeLor.Managers;
using IxbeLor.Progression.Communication;
using IxbeLor.Progression.Managers;
using IxbeLor.User.Managers;
using IxbeLor.UserWallet.Communication;
using IxbeLor.UserWallet.Data;
using UnityEngine;

namespace IxbeLor.UserWallet.Managers
{
    public class UserWalletManager : LazySingleton<UserWalletManager>
    {
        /// <summary>
        /// Starts with an empty handler, so it can be invoked without a null check even when
        /// nothing has subscribed.
        /// </summary>
        public static event Action OnUserWalletUpdated = () => { };

        private UserWalletService _userWalletService;
        /// <summary>
        /// The wallet list from before the latest assignment to UserWallets, used only to compute
        /// deltas.
        /// </summary>
        private List<UserWalletDto> _prevUserWallets;
        private List<UserWalletDto> _userWallets;

        public List<UserWalletDto> UserWallets
        {
            // On first read, loads the list saved in Preferences if nothing is held in memory.
            get { return _userWallets ??= Preferences.Instance.UserWalletData; }
            set
            {
                // The current list becomes the previous one. If nothing was loaded yet, the saved
                // Preferences list is used, so the first fetch compares against the persisted
                // balances.
                _prevUserWallets = _userWallets ?? Preferences.Instance.UserWalletData;
                _userWallets = value;
                // Persists the new list before raising the event, so handlers see the same data in
                // memory and in Preferences.
                Preferences.Instance.UserWalletData = value;
                OnUserWalletUpdated();
            }
        }

        /// <summary>
        /// Must run before any fetch, because GetUserWalletAsync and GetUserTransactionsAsync use
        /// _userWalletService. Both snapshots start from the same saved data, so deltas are zero
        /// until the setter runs.
        /// </summary>
        public void Init(CancellationToken cancellationToken)
        {
            _userWalletService = new UserWalletService(cancellationToken);
            _prevUserWallets = Preferences.Instance.UserWalletData;
            _userWallets = Preferences.Instance.UserWalletData;
        }

        public decimal GetUserWallet(CurrencyType walletType)
        {
            // Reads the field directly rather than the lazy property. It returns 0 when no list is
            // held or the currency is missing.
            return _userWallets?.Find(wallet => wallet.CurrencyType == walletType)?.Balance ?? 0;
        }

        public decimal GetPrevUserWallet(CurrencyType walletType)
        {
            return _prevUserWallets?.Find(wallet => wallet.CurrencyType == walletType)?.Balance ?? 0;
        }

        /// <summary>
        /// Returns the balance from any list; a null or empty list gives zero.
        /// </summary>
        public decimal GetUserWallet(CurrencyType walletType, List<UserWalletDto> userWallets)
        {
            if (userWallets == null || userWallets.Count == 0)
            {
                return decimal.Zero;
            }

            return userWallets.Find(wallet => wallet.CurrencyType == walletType)?.Balance ?? decimal.Zero;
        }

        public CurrencyUpdateData GetCashUpdateData()
        {
            // Cash and BonusCash are combined into one amount. For example, previous 10 + 5 = 15
            // and current 20 + 5 = 25 give an Amount of 10.
            var prevCashAmount = GetUserWallet(CurrencyType.Cash, _prevUserWallets) +
                                 GetUserWallet(CurrencyType.BonusCash, _prevUserWallets);
            var currentCashAmount = GetUserWallet(CurrencyType.Cash) +
                                    GetUserWallet(CurrencyType.BonusCash);

            var cashUpdateData = new CurrencyUpdateData()
            {
                PrevAmount = prevCashAmount,
                CurrentAmount = currentCashAmount,
                Amount = currentCashAmount - prevCashAmount
            };
            return cashUpdateData;
        }

        public CurrencyUpdateData GetVirtualUpdateData()
        {
            var prevVirtualAmount = GetUserWallet(CurrencyType.VirtualCurrency, _prevUserWallets);
            var currentVirtualAmount = GetUserWallet(CurrencyType.VirtualCurrency);

            var virtualUpdateData = new CurrencyUpdateData()
            {
                PrevAmount = prevVirtualAmount,
                CurrentAmount = currentVirtualAmount,
                Amount = currentVirtualAmount - prevVirtualAmount
            };
            return virtualUpdateData;
        }

        public async Task UpdateUserWallet(bool isNeedCurrencyAnimation = false, string sourceForEvents = null)
        {
            try
            {
                // On success this call already stores the new wallets, so the deltas computed
                // below compare this fetch with the list it replaced.
                var response = await GetUserWalletAsync(UserManager.Instance.UserData.UserId);

                if (response.InternalError.HasValue)
                {
                    // The retry callback re-runs this whole method without awaiting it, and the
                    // return skips the animation for this attempt.
                    ErrorHandler.HandleError(response.InternalError.Value, () =>
                        UpdateUserWallet(isNeedCurrencyAnimation, sourceForEvents)
                            .FireAndForget(), null, sourceForEvents);
                    return;
                }

                if (response.Response.Data != null)
                {
                    if (isNeedCurrencyAnimation)
                    {
                        var cashUpdateData = GetCashUpdateData();
                        var virtualUpdateData = GetVirtualUpdateData();

                        // Animates only when at least one total grew. A part whose change is zero
                        // or negative is passed as null, so decreases are never animated.
                        if (cashUpdateData.Amount > decimal.Zero || virtualUpdateData.Amount > decimal.Zero)
                        {
                            await CurrencyAnimationNavManager.Instance
                                .ShowCurrencyAnimationAsync<CurrencyAnimationController, bool>(new CurrencyAnimationIntent()
                                {
                                    CashUpdateData = cashUpdateData.Amount > decimal.Zero ? cashUpdateData : null,
                                    VirtualUpdateData = virtualUpdateData.Amount > decimal.Zero ? virtualUpdateData : null,
                                    CallerCancelToken = GameServiceManager.Instance.AppCloseCT
                                });
                        }
                    }
                }
                else
                {
                    // A reply with no data is handled as a generic error and offers the same
                    // retry.
                    ErrorHandler.HandleError(ErrorCodeHelper.GetHumanizedInternalError(), () =>
                        UpdateUserWallet(isNeedCurrencyAnimation, sourceForEvents)
                            .FireAndForget(), null, sourceForEvents);
                }
            }
            catch (Exception e)
            {
                // Exceptions are only logged, so a caller awaiting this method finishes normally.
                Debug.LogError(e.Message);
            }
        }

        public async Task UpdateUserWalletAndProgression(bool isNeedCurrencyAnimation, string sourceForEvents)
        {
            try
            {
                // Both requests start before any await, so they run at the same time.
                Task<ServerResponseMessage<UserProgressionResponse>> updateProgressionTask =
                    ProgressionManager.Instance.GetProgression();
                Task<ServerResponseMessage<UserWalletResponse>> updateUserWalletTask =
                    GetUserWalletAsync(UserManager.Instance.UserData.UserId);

                await Task.WhenAll(updateProgressionTask, updateUserWalletTask);

                // Both tasks have completed after WhenAll, so Result returns without blocking.
                var progressionResponse = updateProgressionTask.Result;
                var walletResponse = updateUserWalletTask.Result;

                if (progressionResponse.InternalError.HasValue || walletResponse.InternalError.HasValue)
                {
                    // When both requests fail, the progression error is the one reported.
                    var internalError = progressionResponse.InternalError ?? walletResponse.InternalError;

                    // Unlike UpdateUserWallet, this retry is awaited before returning.
                    await ErrorHandler.HandleErrorAndRetryAsync(
                        internalError.Value, sourceForEvents,
                        () => UpdateUserWalletAndProgression(isNeedCurrencyAnimation, sourceForEvents));
                    return;
                }

                if (progressionResponse.Response.Data == null || walletResponse.Response.Data == null)
                {
                    await ErrorHandler.HandleErrorAndRetryAsync(
                        ErrorCodeHelper.GetHumanizedInternalError(),
                        sourceForEvents,
                        () => UpdateUserWalletAndProgression(isNeedCurrencyAnimation, sourceForEvents));
                    return;
                }

                // Progression is stored only after both replies succeed. Wallets were already
                // stored inside GetUserWalletAsync, even if progression failed.
                ProgressionManager.Instance.UserProgression = progressionResponse.Response.Data.UserProgression;

                if (isNeedCurrencyAnimation)
                {
                    var cashUpdateData = GetCashUpdateData();
                    var virtualUpdateData = GetVirtualUpdateData();

                    XpUpdateData xpUpdateData = null;
                    // XP data is included only when the new progression has values to animate
                    // compared with the previous one.
                    if (ProgressionManager.Instance.UserProgression.ValuesUpdatedToAnimate(ProgressionManager.Instance
                            .PrevUserProgression))
                    {
                        xpUpdateData = ProgressionManager.Instance.GetXpUpdateData();
                    }

                    // Once animation is requested, it is shown even if every part is null.
                    await CurrencyAnimationNavManager.Instance
                        .ShowCurrencyAnimationAsync<CurrencyAnimationController, bool>(new CurrencyAnimationIntent()
                        {
                            CashUpdateData = cashUpdateData.Amount > decimal.Zero ? cashUpdateData : null,
                            VirtualUpdateData = virtualUpdateData.Amount > decimal.Zero ? virtualUpdateData : null,
                            XpUpdateData = xpUpdateData,
                            CallerCancelToken = GameServiceManager.Instance.AppCloseCT
                        });
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        public async Task<ServerResponseMessage<UserWalletResponse>> GetUserWalletAsync(string userId)
        {
            var response = await _userWalletService.GetUserWalletAsync(userId);
            // Stores wallets only on a reply with no error and non-null data. The response is
            // returned either way, so callers still check it.
            if (!response.InternalError.HasValue && response.Response.Data != null)
            {
                // Assigns through the property setter, so the previous snapshot moves, Preferences
                // is updated and OnUserWalletUpdated fires.
                UserWalletManager.Instance.UserWallets = response.Response.Data.Wallets;
            }

            return response;
        }

        /// <summary>
        /// Combined cash balance plus an adjustment; for example Cash 10, BonusCash 5 and an
        /// addition of -3 give 12.
        /// </summary>
        public decimal GetCashBalanceWithAddition(decimal addition)
        {
            return GetUserWallet(CurrencyType.Cash) + GetUserWallet(CurrencyType.BonusCash) + addition;
        }

        /// <summary>
        /// Clears both snapshots and the saved copy. The next UserWallets read falls back to
        /// Preferences again.
        /// </summary>
        public void Clear()
        {
            _userWallets = null;
            _prevUserWallets = null;
            Preferences.Instance.UserWalletData = null;
        }

        public async Task<ServerResponseMessage<TransactionsResponse>> GetUserTransactionsAsync(
            List<TransactionType> transactionTypes)
        {
            // Passes the request through without caching or checking the reply.
            var response = await _userWalletService.GetUserTransactionsAsync(transactionTypes);

            return response;
        }
    }
}
