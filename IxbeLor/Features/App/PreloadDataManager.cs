/*
 * Starts the data loading behind each app-launch popup type. Types given to
 * SetInitialAppLaunchPopupTypes are awaited in PreloadData, and every other enum value is started
 * in the background without being awaited. Each started task is recorded by type, so
 * WaitUntilPreloading can await that type's task later while showing the loading HUD. The initial
 * types must be set before PreloadData runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxbeLor.Challenges.Managers;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.DailyReward.Managers;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.InviteFriends.Managers;
using IxbeLor.LevelUpBonus.Managers;
using IxbeLor.LoadingHUD.Managers;
using IxbeLor.Progression.Managers;
using IxbeLor.Quests.Managers;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using IxbeLor.Streaks.Managers;
using IxbeLor.TrophyRoyale.Managers;
using UnityEngine;

namespace IxbeLor.Features.App
{
    public class PreloadDataManager : PreloadableSingleton<PreloadDataManager>
    {
        /// <summary>
        /// Holds the latest task per popup type. An entry is overwritten whenever its type is
        /// preloaded again, and entries are never removed.
        /// </summary>
        private Dictionary<AppLaunchPopupType, Task> _preloadingTasks = new();

        /// <summary>
        /// The types PreloadData awaits. It must be set before PreloadData runs, because
        /// GetBackgroundTasksTypes calls Contains on it.
        /// </summary>
        private AppLaunchPopupType[] _appLaunchPopupTypes;

        /// <summary>
        /// A type with no recorded task returns at once without showing the HUD. A faulted task
        /// rethrows here, and the finally block still hides the HUD.
        /// </summary>
        public async Task WaitUntilPreloading(AppLaunchPopupType type, bool showHUD = true)
        {
            if (_preloadingTasks.TryGetValue(type, out var task))
            {
                if (showHUD)
                {
                    LoadingHUDManager.Instance.Show();
                }

                try
                {
                    await task;
                }
                finally
                {
                    if (showHUD)
                    {
                        LoadingHUDManager.Instance.Hide();
                    }
                }
            }
        }

        public void SetInitialAppLaunchPopupTypes(AppLaunchPopupType[] appLaunchPopupTypes)
        {
            _appLaunchPopupTypes = appLaunchPopupTypes;
        }

        /// <summary>
        /// Errors from the awaited foreground tasks are logged, not rethrown, so a single failed
        /// preload does not fail startup.
        /// </summary>
        protected override async Task PreloadData()
        {
            var tasks = GetPreloadTasks(_appLaunchPopupTypes);
            // Both lists are built before anything is awaited, so every preload, foreground and
            // background, has started by this point.
            var backgroundTask = GetPreloadTasks(GetBackgroundTasksTypes(_appLaunchPopupTypes));

            try
            {
                Task.WhenAll(backgroundTask).FireAndForget();
                
                if (!tasks.IsNullOrEmpty())
                {
                    await Task.WhenAll(tasks);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Starts each type's preload, records it in _preloadingTasks and returns the started
        /// tasks, or null for a null or empty array. A duplicate type starts its preload again;
        /// both tasks go into the list and only the last stays in the dictionary.
        /// </summary>
        private List<Task> GetPreloadTasks(AppLaunchPopupType[] types)
        {
            if (types.IsNullOrEmpty())
            {
                return null;
            }
            
            var tasks = new List<Task>();

            foreach (var type in types)
            {
                switch (type)
                {
                    case AppLaunchPopupType.LevelUp:
                        _preloadingTasks[type] = ProgressionManager.Instance.Preload();
                        break;
                    case AppLaunchPopupType.DailyReward:
                        _preloadingTasks[type] = DailyRewardManager.Instance.Preload();
                        break;
                    case AppLaunchPopupType.TrophyRoyale:
                        _preloadingTasks[type] = TrophyRoyaleManager.Instance.Preload();
                        break;
                    // Several offer types share DepositPackageManager.LoadData and differ only in
                    // the offer data type passed.
                    case AppLaunchPopupType.CustomOffer:
                        _preloadingTasks[type] =
                            DepositPackageManager.Instance.LoadData(DepositPackageOfferDataType.Personal);
                        break;
                    case AppLaunchPopupType.InviteFriends:
                        _preloadingTasks[type] = InviteFriendsManager.Instance.Preload();
                        break;
                    case AppLaunchPopupType.DynamicDepositPackages:
                        _preloadingTasks[type] =
                            DepositPackageManager.Instance.LoadData(DepositPackageOfferDataType.DynamicDeposit);
                        break;
                    case AppLaunchPopupType.EndlessPack:
                        _preloadingTasks[type] =
                            DepositPackageManager.Instance.LoadData(DepositPackageOfferDataType.Endless);
                        break;
                    case AppLaunchPopupType.BuyToUnlockOffer:
                        _preloadingTasks[type] =
                            DepositPackageManager.Instance.LoadData(DepositPackageOfferDataType.BuyToUnlock);
                        break;
                    case AppLaunchPopupType.PickOneOffer:
                        _preloadingTasks[type] =
                            DepositPackageManager.Instance.LoadData(DepositPackageOfferDataType.PickOne);
                        break;
                    case AppLaunchPopupType.DepositWheelOffer:
                        _preloadingTasks[type] =
                            DepositPackageManager.Instance.LoadData(DepositPackageOfferDataType.DepositWheel);
                        break;
                    case AppLaunchPopupType.Quests:
                        _preloadingTasks[type] = QuestsManager.Instance.Preload();
                        break;
                    case AppLaunchPopupType.Challenges:
                        _preloadingTasks[type] = ChallengesManager.Instance.Preload();
                        break;
                    case AppLaunchPopupType.LevelUpBonusMetagame:
                        _preloadingTasks[type] = LevelUpBonusManager.Instance.Preload();
                        break;
                    case AppLaunchPopupType.StreakBonus:
                        _preloadingTasks[type] = StreaksManager.Instance.Preload();
                        break;
                    case AppLaunchPopupType.VipBattlePass:
                        // There is nothing to load, so waiting on this type completes immediately.
                        _preloadingTasks[type] = Task.CompletedTask;
                        break;
                }

                // A type without a case adds nothing, unless an earlier call left an entry for it.
                if (_preloadingTasks.TryGetValue(type, out var task))
                {
                    tasks.Add(task);
                }
            }

            return tasks;
        }

        /// <summary>
        /// Returns every enum value not in exclude. Excluding LevelUp and Quests leaves all other
        /// values for background preloading.
        /// </summary>
        private static AppLaunchPopupType[] GetBackgroundTasksTypes(AppLaunchPopupType[] exclude)
        {
            return ((AppLaunchPopupType[])Enum.GetValues(typeof(AppLaunchPopupType))).Where(type =>
                !exclude.Contains(type)).ToArray();
        }
    }
}
