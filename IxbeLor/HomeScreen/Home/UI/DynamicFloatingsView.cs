/*
 * Builds and keeps the row of floating offer icons under this component's transform, one group per
 * feature. After SubscribeToEvents, each manager update event reaches a handler that clears the
 * views tracked for its popup type. The handler then instantiates fresh prefab instances for the
 * new data and records them in _indexedFloatingViews, with an order index from the app-launch
 * popup ordering configuration. OrderFloatingViews sorts that list and rewrites sibling indexes,
 * so the on-screen order follows the configuration. Challenge red-dot states are saved when views
 * are removed and restored when they are rebuilt. UnsubscribeFromEvents detaches the same
 * handlers.
 */
namespace IxbeLor.HomeScreen.Home.UI
{
    using Challenges.Data;
    using Challenges.Managers;
    using Core.Common;
    using Core.Data;
    using Core.Extensions;
    using DepositingCash.Communication;
    using DepositingCash.Controllers;
    using DepositingCash.Data;
    using DepositingCash.Managers;
    using EndlessDepositPackages.Data;
    using EndlessDepositPackages.UI;
    using Features.DepositWheelOffer.Data;
    using Features.DepositWheelOffer.UI;
    using LevelUpBonus.Data;
    using LevelUpBonus.Managers;
    using LevelUpBonus.UI;
    using BuyToUnlockOffer.Data;
    using BuyToUnlockOffer.UI;
    using Managers;
    using RemoteSettings.AppLaunchPopupOrdering;
    using Streaks.Managers;
    using Streaks.UI;
    using UnityEngine;
    using User.Data;
    using User.Managers;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VIP.Data;
    using VIP.Managers;
    using VIP.UI;

    public class DynamicFloatingsView : MonoBehaviour
    {
        /// <summary>
        /// Upper bound on tracked views checked by ValidateMaxIconsAmount; reaching it logs an
        /// error for the calling handler.
        /// </summary>
        private const int FloatingIconsLimit = 6;

        /// <summary>
        /// Prefabs instantiated as children of this transform, one per feature group; each handler
        /// uses only its own prefab.
        /// </summary>
        [SerializeField] private BuyToUnlockFloating buyToUnlockFloatingPrefab;
        [SerializeField] private EndlessDepositFloating endlessDepositFloatingPrefab;
        [SerializeField] private PickOneOfferFloating pickOneOfferFloatingPrefab;
        [SerializeField] private DynamicDepositFloatingView dynamicDepositFloatingPrefab;
        [SerializeField] private DynamicChallengeFloatingView dynamicChallengeFloatingPrefab;
        [SerializeField] private LevelUpBonusFloatingView dynamicLevelUpBonusFloatingPrefab;
        [SerializeField] private StreaksFloatingView streaksFloatingPrefab;
        [SerializeField] private StagedChallengeFloatingView stagedChallengeFloatingPrefab;
        [SerializeField] private DepositWheelOfferFloatingView depositWheelOfferFloatingPrefab;
        [SerializeField] private VipBattlePassFloatingView vipBattlePassFloatingViewPrefab;

        /// <summary>
        /// Every live floating view with its popup type and configured order index. The type
        /// selects what ClearFloatingsByType removes, and the order drives sibling placement.
        /// Staged challenges are stored with type None so that clearing Challenges leaves them
        /// alone.
        /// </summary>
        private readonly List<(AppLaunchPopupType type,
                int order,
                BaseFloatingView floatingView)>
            _indexedFloatingViews =
                new();

        /// <summary>
        /// Red-dot state of removed dynamic challenge views keyed by ChallengeId, filled in
        /// ClearFloatingsByType and read back when the challenge views are rebuilt.
        /// </summary>
        private readonly Dictionary<string, bool> _challengesRedDotStatuses = new();
        /// <summary>
        /// Same idea for the single staged challenge view, filled in
        /// ClearStagedChallengeFloatingView and read when a new staged view is created.
        /// </summary>
        private readonly Dictionary<string, bool> _stagedChallengesRedDotStatuses = new();
        /// <summary>
        /// Starts as a not-available value so OnLevelUpBonusUpdated can read IsAvailable before any
        /// onboarding event has arrived.
        /// </summary>
        private LevelUpBonusOnboardingData _levelUpBonusOnboardingData = LevelUpBonusOnboardingData.NotAvailableData();

        /// <summary>
        /// Removes every tracked view type plus the staged challenge view; challenge and
        /// staged-challenge red-dot states are still saved to their dictionaries on the way out.
        /// </summary>
        public void ResetState()
        {
            ClearFloatingsByType(AppLaunchPopupType.DynamicDepositPackages);
            ClearFloatingsByType(AppLaunchPopupType.Challenges);
            ClearFloatingsByType(AppLaunchPopupType.LevelUpBonusMetagame);
            ClearFloatingsByType(AppLaunchPopupType.StreakBonus);
            ClearFloatingsByType(AppLaunchPopupType.EndlessPack);
            ClearFloatingsByType(AppLaunchPopupType.BuyToUnlockOffer);
            ClearFloatingsByType(AppLaunchPopupType.DepositWheelOffer);
            ClearFloatingsByType(AppLaunchPopupType.PickOneOffer);
            ClearFloatingsByType(AppLaunchPopupType.VipBattlePass);
            ClearStagedChallengeFloatingView();
        }

        /// <summary>
        /// Must be balanced by UnsubscribeFromEvents with the same handlers; calling it twice
        /// without unsubscribing would run every handler twice per event.
        /// </summary>
        public void SubscribeToEvents()
        {
            LazySingleton<DepositPackageManager>.Instance.DynamicDepositHelper.DataUpdated += OnDynamicDepositsUpdated;
            LazySingleton<DepositPackageManager>.Instance.EndlessDepositHelper.DataUpdated += OnEndlessPackagesUpdated;
            LazySingleton<DepositPackageManager>.Instance.BuyToUnlockDepositHelper.DataUpdated +=
                OnBuyToUnlockOfferUpdated;

            LazySingleton<DepositPackageManager>.Instance.PickOneDepositHelper.DataUpdated +=
                OnPickOneOfferDepositUpdated;
            LazySingleton<ChallengesManager>.Instance.OnDynamicChallengesUpdated += OnDynamicChallengesUpdated;
            LazySingleton<LevelUpBonusManager>.Instance.OnLevelUpBonusDataUpdated += OnLevelUpBonusUpdated;
            LazySingleton<StreaksManager>.Instance.OnStreaksUpdated += OnStreaksUpdated;

            // Both onboarding handlers share one event and each filters by the concrete onboarding
            // data type, so either can ignore the other's payloads.
            LazySingleton<UserOnboardingManager>.Instance.OnboardingDataUpdated += OnStagedChallengeOnboardingDataUpdated;
            LazySingleton<UserOnboardingManager>.Instance.OnboardingDataUpdated += OnLevelUpBonusOnboardingDataUpdated;
            LazySingleton<DepositPackageManager>.Instance.DepositWheelHelper.DataUpdated += OnDepositWheelOffer;
            LazySingleton<VipManager>.Instance.BattlePassDataUpdated += OnActiveBattlePassDataUpdated;
            // This event carries no UI flag of its own, so it is routed through a wrapper that
            // forces the UI refresh.
            LazySingleton<VipManager>.Instance.TriggerBattlePassUiUpdate += TriggerBattlePassUiUpdate;
        }

        public void UnsubscribeFromEvents()
        {
            LazySingleton<DepositPackageManager>.Instance.DynamicDepositHelper.DataUpdated -=
                OnDynamicDepositsUpdated;
            LazySingleton<DepositPackageManager>.Instance.EndlessDepositHelper.DataUpdated -= OnEndlessPackagesUpdated;
            LazySingleton<DepositPackageManager>.Instance.BuyToUnlockDepositHelper.DataUpdated -=
                OnBuyToUnlockOfferUpdated;

            LazySingleton<DepositPackageManager>.Instance.PickOneDepositHelper.DataUpdated -=
                OnPickOneOfferDepositUpdated;
            LazySingleton<ChallengesManager>.Instance.OnDynamicChallengesUpdated -= OnDynamicChallengesUpdated;
            LazySingleton<LevelUpBonusManager>.Instance.OnLevelUpBonusDataUpdated -= OnLevelUpBonusUpdated;
            LazySingleton<StreaksManager>.Instance.OnStreaksUpdated -= OnStreaksUpdated;

            LazySingleton<UserOnboardingManager>.Instance.OnboardingDataUpdated -=
                OnStagedChallengeOnboardingDataUpdated;
            LazySingleton<UserOnboardingManager>.Instance.OnboardingDataUpdated -=
                OnLevelUpBonusOnboardingDataUpdated;
            LazySingleton<DepositPackageManager>.Instance.DepositWheelHelper.DataUpdated -= OnDepositWheelOffer;
            LazySingleton<VipManager>.Instance.BattlePassDataUpdated -= OnActiveBattlePassDataUpdated;
            LazySingleton<VipManager>.Instance.TriggerBattlePassUiUpdate -= TriggerBattlePassUiUpdate;
        }

        /// <summary>
        /// With the flag set, all challenge views are rebuilt from the list. Without it, existing
        /// views are refreshed in place by matching ChallengeId, and no views are added or removed.
        /// </summary>
        private void OnDynamicChallengesUpdated(List<DynamicChallengeData> dynamicChallenges,
            bool isNeedToUpdateFloatingUi = true)
        {
            if (isNeedToUpdateFloatingUi)
            {
                // Clearing first stores each old view's red-dot state in
                // _challengesRedDotStatuses, which the loop below reads back.
                ClearFloatingsByType(AppLaunchPopupType.Challenges);
                UpdateChallengesPrefs(dynamicChallenges);

                foreach (var dynamicChallengeData in dynamicChallenges)
                {
                    ValidateMaxIconsAmount(nameof(OnDynamicChallengesUpdated));

                    var floatingInstance = Instantiate(dynamicChallengeFloatingPrefab, gameObject.transform);
                    floatingInstance.Show(dynamicChallengeData);

                    // A saved red dot is restored only for challenges without new progress; new
                    // progress keeps whatever state Show set. Example: challenge "A" had its dot
                    // off and IsNewProgress is false, so the dot is set off again.
                    if (!dynamicChallengeData.IsNewProgress &&
                        _challengesRedDotStatuses.TryGetValue(dynamicChallengeData.ChallengeId, out var isRedDotActive))
                    {
                        floatingInstance.SetRedDotActive(isRedDotActive);
                    }

                    _indexedFloatingViews.Add((AppLaunchPopupType.Challenges,
                        GetFloatingOrderIndex(AppLaunchPopupType.Challenges),
                        floatingInstance));
                }

                OrderFloatingViews();
            }
            else
            {
                // In-place path: each tracked challenge view is matched against incoming data by
                // ChallengeId, and Show is called with false for every match.
                foreach (var challengeFloating in _indexedFloatingViews
                             .Where(v => v.type is AppLaunchPopupType.Challenges)
                             .Select(v => v.floatingView as DynamicChallengeFloatingView))
                {
                    foreach (var t in dynamicChallenges.Where(t => challengeFloating.Data.ChallengeId == t.ChallengeId))
                    {
                        challengeFloating.Show(t, false);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the dynamic deposit group with one view per package; an empty list just clears
        /// the group and reorders.
        /// </summary>
        private void OnDynamicDepositsUpdated(List<DynamicPackData> dynamicPackages)
        {
            ClearFloatingsByType(AppLaunchPopupType.DynamicDepositPackages);

            for (int index = 0; index < dynamicPackages.Count; index++)
            {
                ValidateMaxIconsAmount(nameof(OnDynamicDepositsUpdated));

                var dynamicDepositFloatingView = Instantiate(dynamicDepositFloatingPrefab, gameObject.transform);
                // Provisional position after the first child; OrderFloatingViews below assigns the
                // final sibling index.
                dynamicDepositFloatingView.gameObject.transform.SetSiblingIndex(index + 1);
                dynamicDepositFloatingView.Show(dynamicPackages[index]);

                _indexedFloatingViews.Add((AppLaunchPopupType.DynamicDepositPackages,
                    GetFloatingOrderIndex(AppLaunchPopupType.DynamicDepositPackages),
                    dynamicDepositFloatingView));
            }

            OrderFloatingViews();
        }

        /// <summary>
        /// Shows at most one endless-pack view, and only when data is present, is typed Endless and
        /// has packages.
        /// </summary>
        private void OnEndlessPackagesUpdated(EndlessPacksData endlessPacksData)
        {
            ClearFloatingsByType(AppLaunchPopupType.EndlessPack);

            if (endlessPacksData == null ||
                endlessPacksData.Type != DepositPackageType.Endless ||
                endlessPacksData.Packages.IsNullOrEmpty())
            {
                // Reorders even when nothing is added, so the remaining views are re-indexed after
                // the clear.
                OrderFloatingViews();
                return;
            }

            ValidateMaxIconsAmount(nameof(OnEndlessPackagesUpdated));

            var endlessDepositFloatingView = Instantiate(endlessDepositFloatingPrefab, gameObject.transform);
            // Provisional spot near the end of the children until OrderFloatingViews runs.
            endlessDepositFloatingView.gameObject.transform.SetSiblingIndex(_indexedFloatingViews.Count + 1);
            endlessDepositFloatingView.Show(endlessPacksData, true);

            _indexedFloatingViews.Add((AppLaunchPopupType.EndlessPack,
                GetFloatingOrderIndex(AppLaunchPopupType.EndlessPack),
                endlessDepositFloatingView));
            OrderFloatingViews();
        }

        /// <summary>
        /// Same pattern as the endless pack: one view, shown only for non-null BuyToUnlockOffer
        /// data with packages.
        /// </summary>
        private void OnBuyToUnlockOfferUpdated(BuyToUnlockData buyToUnlockData)
        {
            ClearFloatingsByType(AppLaunchPopupType.BuyToUnlockOffer);

            if (buyToUnlockData == null ||
                buyToUnlockData.Type != DepositPackageType.BuyToUnlockOffer ||
                buyToUnlockData.Packages.IsNullOrEmpty())
            {
                OrderFloatingViews();
                return;
            }

            ValidateMaxIconsAmount(nameof(OnBuyToUnlockOfferUpdated));

            BuyToUnlockFloating floatingView = Instantiate(buyToUnlockFloatingPrefab, gameObject.transform);
            floatingView.gameObject.transform.SetSiblingIndex(_indexedFloatingViews.Count + 1);
            floatingView.Show(buyToUnlockData, true);

            _indexedFloatingViews.Add((AppLaunchPopupType.BuyToUnlockOffer,
                GetFloatingOrderIndex(AppLaunchPopupType.BuyToUnlockOffer),
                floatingView));
            OrderFloatingViews();
        }

        /// <summary>
        /// Any non-null data produces one view; null just clears the group.
        /// </summary>
        private void OnPickOneOfferDepositUpdated(PickOneOfferData data)
        {
            ClearFloatingsByType(AppLaunchPopupType.PickOneOffer);

            if (data == null)
            {
                OrderFloatingViews();
                return;
            }

            ValidateMaxIconsAmount(nameof(OnPickOneOfferDepositUpdated));

            var pickOneOfferFloatingView = Instantiate(pickOneOfferFloatingPrefab, gameObject.transform);
            pickOneOfferFloatingView.gameObject.transform.SetSiblingIndex(_indexedFloatingViews.Count + 1);
            pickOneOfferFloatingView.Show(data, true);

            _indexedFloatingViews.Add((AppLaunchPopupType.PickOneOffer,
                GetFloatingOrderIndex(AppLaunchPopupType.PickOneOffer),
                pickOneOfferFloatingView));
            OrderFloatingViews();
        }

        /// <summary>
        /// Forces isNeedUpdateUi to true for updates raised by TriggerBattlePassUiUpdate.
        /// </summary>
        private void TriggerBattlePassUiUpdate(ActiveVipBattlePassData data, VipBattlePassUserProgressData progress)
        {
            OnActiveBattlePassDataUpdated(data, progress, true);
        }

        /// <summary>
        /// Rebuilds the single battle-pass view. A null progress still shows the view, because
        /// progress?.AllCollected then is null, which is not equal to true.
        /// </summary>
        private void OnActiveBattlePassDataUpdated(ActiveVipBattlePassData data, VipBattlePassUserProgressData progress,
            bool isNeedUpdateUi)
        {
            ClearFloatingsByType(AppLaunchPopupType.VipBattlePass);

            if (data == null || progress?.AllCollected == true)
            {
                OrderFloatingViews();
                return;
            }

            ValidateMaxIconsAmount(nameof(OnActiveBattlePassDataUpdated));

            var vipBattlePassFloatingView = Instantiate(vipBattlePassFloatingViewPrefab, gameObject.transform);
            vipBattlePassFloatingView.Show(data, progress, isNeedUpdateUi);

            // Uses a fixed order of 0 instead of the configuration. OrderBy is stable, so it sorts
            // before any positive index and keeps list order among other 0 entries.
            _indexedFloatingViews.Add((AppLaunchPopupType.VipBattlePass, 0,
                vipBattlePassFloatingView));
            OrderFloatingViews();
        }

        /// <summary>
        /// The onboarding state wins: while level-up bonus onboarding is available but locked, only
        /// the onboarding view is shown and the status is otherwise ignored.
        /// </summary>
        private void OnLevelUpBonusUpdated(LevelUpBonusManager.LevelUpBonusStatus status)
        {
            if (_levelUpBonusOnboardingData.IsAvailable && _levelUpBonusOnboardingData.IsLocked)
            {
                UpdateOnboardingLevelUpBonusFloatingView();

                return;
            }

            if (LazySingleton<LevelUpBonusManager>.Instance.IsLevelUpBonusAvailable && !status.IsCompleted)
            {
                UpdateLevelUpBonusFloatingView(status);
            }
            else
            {
                // Completes any pending animation wait with false so awaiting code is not left
                // waiting when the view is removed.
                status.AnimationWaitTcs?.TrySetResult(false);
                ClearFloatingsByType(AppLaunchPopupType.LevelUpBonusMetagame);
            }
        }

        /// <summary>
        /// Handles only staged-challenge onboarding payloads. Available data creates or refreshes
        /// the one staged view, and unavailable data removes it.
        /// </summary>
        private void OnStagedChallengeOnboardingDataUpdated(BaseOnboardingData baseData)
        {
            if (baseData is not StagedChallengeOnboardingData data)
            {
                return;
            }

            if (data.IsAvailable)
            {
                // Records that a staged challenge has been activated at least once; later calls
                // leave the flag as is.
                if (!LazySingleton<Preferences>.Instance.FirstStagedChallengeWasActivated)
                {
                    LazySingleton<Preferences>.Instance.FirstStagedChallengeWasActivated = true;
                }

                // FirstOrDefault on the tuple list yields a default tuple with a null view when
                // nothing matches, so the cast gives null.
                var currentView =
                    _indexedFloatingViews.FirstOrDefault(v =>
                        v.type == AppLaunchPopupType.None &&
                        v.floatingView is StagedChallengeFloatingView).floatingView as StagedChallengeFloatingView;

                // An expired challenge with no view on screen is not shown; the unlock completion
                // source is resolved with false so waiters can continue.
                if (data.EndDate <= DateTime.UtcNow && currentView == null)
                {
                    data.IconUnlockTcs.TrySetResult(false);
                    return;
                }

                // Captured for the timer-end callback, which flags a second staged challenge
                // request only after the first onboarding challenge ends.
                var isFirstChallenge =
                    data.ChallengeType == ChallengeType.OnboardingFirst3xTimes;

                if (currentView == null)
                {
                    ValidateMaxIconsAmount(nameof(OnStagedChallengeOnboardingDataUpdated));
                    currentView = Instantiate(stagedChallengeFloatingPrefab, gameObject.transform);

                    // Uses the Challenges order index so the staged view sits with dynamic
                    // challenges, while its None type keeps it out of the Challenges clear.
                    _indexedFloatingViews.Add((AppLaunchPopupType.None,
                        GetFloatingOrderIndex(AppLaunchPopupType.Challenges),
                        currentView));

                    // Restores the red dot saved when an earlier staged view with the same
                    // ChallengeId was removed.
                    if (data.StagedChallengeData != null &&
                        _stagedChallengesRedDotStatuses.TryGetValue(data.StagedChallengeData.ChallengeId,
                            out var isRedDotActive))
                    {
                        currentView.SetRedDotActive(isRedDotActive);
                    }

                    currentView.Show(data,
                        () => { ClearStagedChallengeFloatingViewOnTimerEnd(isFirstChallenge); });
                    currentView.gameObject.transform.SetSiblingIndex(_indexedFloatingViews.Count);
                    OrderFloatingViews();

                    return;
                }

                // An existing view is reused and fed the new data; it keeps its position, so no
                // reordering is needed.
                currentView.Show(data,
                    () => { ClearStagedChallengeFloatingViewOnTimerEnd(isFirstChallenge); });
            }
            else
            {
                ClearStagedChallengeFloatingView();
            }
        }

        /// <summary>
        /// Shows the level-up bonus view in onboarding mode with a default status and a no-op
        /// completion callback, creating the view on first use.
        /// </summary>
        private void UpdateOnboardingLevelUpBonusFloatingView()
        {
            var floatingView = _indexedFloatingViews.FirstOrDefault(
                    v => v.type == AppLaunchPopupType.LevelUpBonusMetagame).floatingView
                as LevelUpBonusFloatingView;

            if (floatingView == null)
            {
                ValidateMaxIconsAmount(nameof(UpdateOnboardingLevelUpBonusFloatingView));
                floatingView = Instantiate(dynamicLevelUpBonusFloatingPrefab, gameObject.transform);

                _indexedFloatingViews.Add((AppLaunchPopupType.LevelUpBonusMetagame,
                    GetFloatingOrderIndex(AppLaunchPopupType.LevelUpBonusMetagame),
                    floatingView));
                OrderFloatingViews();
            }

            floatingView.Show(default, _levelUpBonusOnboardingData, () => { });
        }

        /// <summary>
        /// Creates the level-up bonus view if needed and pushes the latest status into it. When the
        /// bonus has already ended and no view exists, nothing is created; an existing view is
        /// still updated.
        /// </summary>
        private void UpdateLevelUpBonusFloatingView(LevelUpBonusManager.LevelUpBonusStatus status)
        {
            var floatingView = _indexedFloatingViews.FirstOrDefault(
                    v => v.type == AppLaunchPopupType.LevelUpBonusMetagame)
                .floatingView as LevelUpBonusFloatingView;

            if (status.EndDate <= DateTime.UtcNow && floatingView == null)
            {
                return;
            }

            if (floatingView == null)
            {
                ValidateMaxIconsAmount(nameof(UpdateLevelUpBonusFloatingView));
                floatingView = Instantiate(dynamicLevelUpBonusFloatingPrefab, gameObject.transform);

                _indexedFloatingViews.Add((AppLaunchPopupType.LevelUpBonusMetagame,
                    GetFloatingOrderIndex(AppLaunchPopupType.LevelUpBonusMetagame),
                    floatingView));

                OrderFloatingViews();
            }

            // Pending rewards switch the manager's progress status off before the view is shown.
            if (status.PendingRewardsCount > 0)
            {
                LazySingleton<LevelUpBonusManager>.Instance.SetProgressStatus(false);
            }

            // On completion the view resets, the group is removed, and a fresh status request is
            // started without awaiting it.
            floatingView.Show(status, _levelUpBonusOnboardingData, () =>
            {
                floatingView.ResetState();
                ClearFloatingsByType(AppLaunchPopupType.LevelUpBonusMetagame);
                LazySingleton<LevelUpBonusManager>.Instance.UpdateLevelUpBonusStatus().FireAndForget();
            });
        }

        /// <summary>
        /// Rebuilds the streak view. Null data clears the manager's StreakId and leaves no streak
        /// view.
        /// </summary>
        private void OnStreaksUpdated(StreaksData streaksData)
        {
            ClearFloatingsByType(AppLaunchPopupType.StreakBonus);

            if (streaksData == null)
            {
                LazySingleton<StreaksManager>.Instance.StreakId = null;

                return;
            }

            var floatingView = _indexedFloatingViews.FirstOrDefault(
                v => v.type == AppLaunchPopupType.StreakBonus
            ).floatingView as StreaksFloatingView;

            if (floatingView == null)
            {
                ValidateMaxIconsAmount(nameof(OnStreaksUpdated));
                floatingView = Instantiate(streaksFloatingPrefab, gameObject.transform);

                _indexedFloatingViews.Add((AppLaunchPopupType.StreakBonus,
                    GetFloatingOrderIndex(AppLaunchPopupType.StreakBonus), floatingView));
                OrderFloatingViews();
            }

            // On completion the streak id is cleared and a new streak status fetch is started
            // without awaiting it.
            floatingView.Show(streaksData, () =>
            {
                floatingView.ResetState();
                LazySingleton<StreaksManager>.Instance.StreakId = null;
                LazySingleton<StreaksManager>.Instance.UpdateStreaksStatus().FireAndForget();
            });
        }

        /// <summary>
        /// One wheel-offer view for non-null data. Its completion callback removes the view and
        /// asks the helper to reload its data.
        /// </summary>
        private void OnDepositWheelOffer(DepositWheelOfferData data)
        {
            ClearFloatingsByType(AppLaunchPopupType.DepositWheelOffer);

            if (data == null)
            {
                OrderFloatingViews();
                return;
            }

            ValidateMaxIconsAmount(nameof(OnDepositWheelOffer));

            var depositWheelOfferView = Instantiate(depositWheelOfferFloatingPrefab, gameObject.transform);
            depositWheelOfferView.gameObject.transform.SetSiblingIndex(_indexedFloatingViews.Count + 1);
            depositWheelOfferView.Show(data, () =>
            {
                ClearFloatingsByType(AppLaunchPopupType.DepositWheelOffer);
                LazySingleton<DepositPackageManager>.Instance.DepositWheelHelper.UpdateData().FireAndForget();
            });

            _indexedFloatingViews.Add((AppLaunchPopupType.DepositWheelOffer,
                GetFloatingOrderIndex(AppLaunchPopupType.DepositWheelOffer),
                depositWheelOfferView));
            OrderFloatingViews();
        }

        /// <summary>
        /// Keeps the saved list of challenge ids whose animation was shown. Before the launch
        /// sequence finishes, completed challenges are added. Afterwards, ids missing from the
        /// current list are pruned.
        /// </summary>
        private void UpdateChallengesPrefs(List<DynamicChallengeData> dynamicChallenges)
        {
            var challengesWithShownAnimation = LazySingleton<Preferences>.Instance.ChallengesWithShownAnimation;

            if (LazySingleton<AppStartupManager>.Instance.IsShowAppLaunchSequenceFinished)
            {
                // Walks backward so removals do not shift entries not yet visited. Example: saved
                // [A, B] and incoming [B, C]: i=1 keeps B, i=0 removes A, leaving [B].
                for (int i = challengesWithShownAnimation.Count - 1; i >= 0; i--)
                {
                    if (dynamicChallenges.All(dc => dc.ChallengeId != challengesWithShownAnimation[i]))
                    {
                        challengesWithShownAnimation.Remove(challengesWithShownAnimation[i]);
                    }
                }
            }
            else
            {
                foreach (var dynamicChallenge in dynamicChallenges)
                {
                    if (dynamicChallenge.UserProgressStatus == ChallengeStatus.Completed)
                    {
                        challengesWithShownAnimation.Add(dynamicChallenge.ChallengeId);
                    }
                }
            }

            // Writes the list back through the property so Preferences receives the change.
            LazySingleton<Preferences>.Instance.ChallengesWithShownAnimation = challengesWithShownAnimation;
        }

        /// <summary>
        /// Returns false and logs once the tracked count reaches 6. Example: with 6 views tracked,
        /// a seventh call logs "Trying to exceed max icons amount for OnStreaksUpdated".
        /// </summary>
        private bool ValidateMaxIconsAmount(string methodName)
        {
            if (GetIconsCount() >= FloatingIconsLimit)
            {
                Debug.LogError("Trying to exceed max icons amount for " + methodName);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Sorts tracked views by order and assigns sibling indexes 0..n-1. Example: orders [3, 1,
        /// 1] give the two 1-entries indexes 0 and 1 in list order, and the 3-entry index 2.
        /// </summary>
        private void OrderFloatingViews()
        {
            var ordered = _indexedFloatingViews.OrderBy(v => v.order).ToList();

            for (int i = 0; i < ordered.Count; i++)
            {
                ordered[i].floatingView.transform.SetSiblingIndex(i);
            }
        }

        /// <summary>
        /// Reads the configured order for a popup type; a missing entry logs an error and falls
        /// back to 0, which sorts first.
        /// </summary>
        private int GetFloatingOrderIndex(AppLaunchPopupType popupType)
        {
            if (LazySingleton<AppLaunchPopupOrderingManager>.Instance.PopupOrder
                .TryGetValue(popupType, out var orderInfo))
            {
                return orderInfo.orderIndex;
            }

            Debug.LogError(
                $"Couldn't find element for popupType {popupType}. Pls add configuration object and default order element");
            return 0;
        }

        /// <summary>
        /// Removes every tracked view of one type: its state is reset, its entry is dropped, and
        /// its GameObject is destroyed. Destroy takes effect at the end of the frame.
        /// </summary>
        private void ClearFloatingsByType(AppLaunchPopupType typeToClear)
        {
            // Snapshots the matches with ToList so entries can be removed from
            // _indexedFloatingViews during the loop.
            var itemsToDelete = _indexedFloatingViews.Where(e => e.type == typeToClear).ToList();

            // Challenge red dots are re-recorded from scratch on each Challenges clear, so only
            // the views removed now are remembered.
            if (typeToClear == AppLaunchPopupType.Challenges)
            {
                _challengesRedDotStatuses.Clear();
            }

            for (int i = itemsToDelete.Count - 1; i >= 0; i--)
            {
                if (itemsToDelete[i].type == AppLaunchPopupType.Challenges)
                {
                    if (itemsToDelete[i].floatingView is DynamicChallengeFloatingView dynamicChallengeFloating)
                    {
                        // Dictionary.Add throws ArgumentException if two removed views share a
                        // ChallengeId.
                        _challengesRedDotStatuses.Add(dynamicChallengeFloating.Data.ChallengeId,
                            dynamicChallengeFloating.IsRedDotActive);
                    }
                }

                itemsToDelete[i].floatingView.ResetState();
                _indexedFloatingViews.Remove(itemsToDelete[i]);
                Destroy(itemsToDelete[i].floatingView.gameObject);
            }
        }

        /// <summary>
        /// Timer-end path for the staged view; ending the first onboarding challenge sets the
        /// request flag for a second one before removal.
        /// </summary>
        private void ClearStagedChallengeFloatingViewOnTimerEnd(bool isFirstStagedChallenge)
        {
            if (isFirstStagedChallenge)
            {
                LazySingleton<Preferences>.Instance.SecondStagedChallengeRequested = true;
            }

            ClearStagedChallengeFloatingView();
        }

        /// <summary>
        /// Removes the first staged challenge view found and saves its red-dot state, after
        /// dropping any previously saved states.
        /// </summary>
        private void ClearStagedChallengeFloatingView()
        {
            _stagedChallengesRedDotStatuses.Clear();

            foreach ((AppLaunchPopupType type, int order, BaseFloatingView floatingView)
                     element in _indexedFloatingViews)
            {
                if (element.type == AppLaunchPopupType.None &&
                    element.floatingView is StagedChallengeFloatingView floating)
                {
                    if (floating.Data != null)
                    {
                        _stagedChallengesRedDotStatuses.Add(floating.Data.ChallengeId, floating.IsRedDotActive);
                    }

                    floating.ResetState();
                    _indexedFloatingViews.Remove(element);
                    Destroy(floating.gameObject);
                    // Returning right after removing from _indexedFloatingViews stops the foreach
                    // before it continues over the changed list.
                    return;
                }
            }
        }

        /// <summary>
        /// Caches level-up bonus onboarding data for OnLevelUpBonusUpdated; other onboarding types
        /// are ignored.
        /// </summary>
        private void OnLevelUpBonusOnboardingDataUpdated(BaseOnboardingData baseData)
        {
            if (baseData is LevelUpBonusOnboardingData data)
            {
                _levelUpBonusOnboardingData = data;
            }
        }

        private int GetIconsCount()
        {
            return _indexedFloatingViews.Count;
        }
    }
}
