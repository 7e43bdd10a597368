/*
 * Holds per-session state: a lazily created session id and a set of features unlocked when the
 * user's level crosses a threshold during the session. Init subscribes to ProgressionManager's
 * progression updates. Each level-up reported on cached progression tries to unlock all three
 * features. Clear resets the id and the set and removes the subscription, so Init must be called
 * again for the next session.
 */
using System;
using System.Collections.Generic;
using IxbeLor.Core.Common;
using static IxbeLor.Progression.Communication.UserProgressionResponse;
using IxbeLor.Progression.Managers;
using IxbeLor.User.Managers;

namespace IxbeLor.Managers {
    public class SessionManager : LazySingleton<SessionManager> {
        /// <summary>
        /// A set, so adding the same feature again on a later level-up has no effect.
        /// </summary>
        private readonly HashSet<UnlockedFeature> _unlockedFeaturePerSession = new HashSet<UnlockedFeature>();
        private Guid? _currentSessionGuid;

        /// <summary>
        /// The Guid is created on first read and then kept, so every read returns the same id until
        /// Clear sets it back to null.
        /// </summary>
        public string CurrentSessionId => (_currentSessionGuid ?? (_currentSessionGuid = Guid.NewGuid())).ToString();

        /// <summary>
        /// Each call adds one more handler and Clear removes one, so calls to Init and Clear should
        /// come in pairs.
        /// </summary>
        public void Init() {
            LazySingleton<ProgressionManager>.Instance.UserProgressionUpdated += UserProgressionUpdated;
        }

        private void UserProgressionUpdated(bool valuesUpdated, bool levelUp, UserProgression progression,
            bool isUserProgressionWasCached) {
            // Updates where isUserProgressionWasCached is false are ignored, even when they report
            // a level-up.
            if (isUserProgressionWasCached && levelUp) {
                LazySingleton<SessionManager>.Instance.AddUnlockedFeatureDuringSession(UnlockedFeature.LimitedTimeOnlyTournaments, UnlockedFeature.DynamicDepositOffers, UnlockedFeature.HideStarterPack);
            }
        }

        /// <summary>
        /// Every feature uses level 4 as its threshold, and DynamicDepositOffers also requires that
        /// the user is not a depositor. An unknown value throws, and features already handled
        /// earlier in the same call stay added.
        /// </summary>
        public void AddUnlockedFeatureDuringSession(params UnlockedFeature[] features) {
            foreach (var feature in features) {
                switch (feature) {
                    case UnlockedFeature.DynamicDepositOffers: {
                        if (!LazySingleton<UserManager>.Instance.IsDepositor &&
                            IsAbleAddUnlockedFeatureDuringSession(4)) {
                            _unlockedFeaturePerSession.Add(feature);
                        }

                        break;
                    }
                    case UnlockedFeature.HideStarterPack: {
                        if (IsAbleAddUnlockedFeatureDuringSession(4)) {
                            _unlockedFeaturePerSession.Add(feature);
                        }

                        break;
                    }

                    case UnlockedFeature.LimitedTimeOnlyTournaments: {
                        if (IsAbleAddUnlockedFeatureDuringSession(4)) {
                            _unlockedFeaturePerSession.Add(feature);
                        }

                        break;
                    }
                    default:
                        throw new ArgumentException("Unsupported UnlockedFeature value");
                }
            }
        }

        /// <summary>
        /// Two rules apply. If the user became a depositor this session, the result is true while
        /// the current level is below the threshold. Otherwise it is true only for a non-depositor
        /// whose level crossed the threshold on this update. With threshold 4, previous level 3 and
        /// current 4 give true, while previous 4 and current 5 give false because the threshold was
        /// already passed.
        /// </summary>
        private bool IsAbleAddUnlockedFeatureDuringSession(int levelToUnlock) {
            if (LazySingleton<UserManager>.Instance.UserBecomeDepositorDuringSession) {
                if (LazySingleton<ProgressionManager>.Instance.UserProgression.Level < levelToUnlock) {
                    return true;
                }
            }
            else {
                if (!LazySingleton<UserManager>.Instance.IsDepositor &&
                    LazySingleton<ProgressionManager>.Instance.UserProgression.Level >= levelToUnlock &&
                    LazySingleton<ProgressionManager>.Instance.PrevUserProgression.Level < levelToUnlock) {
                    return true;
                }
            }

            return false;
        }

        public enum UnlockedFeature {
            DynamicDepositOffers,
            LimitedTimeOnlyTournaments,
            HideStarterPack
        }

        public void Clear() {
            _currentSessionGuid = null;
            _unlockedFeaturePerSession.Clear();
            LazySingleton<ProgressionManager>.Instance.UserProgressionUpdated -= UserProgressionUpdated;
        }
    }
}
