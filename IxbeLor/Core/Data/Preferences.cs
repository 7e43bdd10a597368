/*
 * Exposes typed properties over Unity PlayerPrefs, each stored under a key built with nameof from
 * the property name. Renaming a property therefore moves it to a new key, and the value saved
 * under the old key is no longer read. Strings default to empty, bools are stored as 1/0 ints,
 * dates as round-trip strings and objects as Newtonsoft JSON. Assigning null to a string or object
 * property deletes its key. Writes go through PlayerPrefs and reach disk when Save is called or
 * Unity saves PlayerPrefs itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using IxbeLor.Core.Common;
using IxbeLor.Quests.Communication;
using IxbeLor.Stamps.Communication;
using IxbeLor.TrophyRoyale.Communication;
using IxbeLor.User.Communication;
using IxbeLor.UserWallet.Data;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using static IxbeLor.Progression.Communication.UserProgressionResponse;

namespace IxbeLor.Core.Data
{
    /// <summary>
    /// Settings and cached data of the SDK, kept in PlayerPrefs.
    /// </summary>
    public class Preferences : LazySingleton<Preferences>
    {
        /// <summary>
        /// None of the setters call this, so writes that must survive a crash need an explicit Save
        /// afterwards.
        /// </summary>
        public void Save()
        {
            PlayerPrefs.Save();
        }

        #region Auth

        /// <summary>
        /// A missing token reads as an empty string, not null, so callers should test with
        /// IsNullOrEmpty.
        /// </summary>
        public string AccessToken
        {
            get => GetString(nameof(AccessToken));
            set => SetString(nameof(AccessToken), value);
        }

        /// <summary>
        /// A missing or unparsable value reads as DateTime.MinValue.
        /// </summary>
        public DateTime AccessTokenExpiresIn
        {
            get => GetDateTime(nameof(AccessTokenExpiresIn));
            set => SetDateTime(nameof(AccessTokenExpiresIn), value);
        }

        public string RefreshToken
        {
            get => GetString(nameof(RefreshToken));
            set => SetString(nameof(RefreshToken), value);
        }

        public string GuestValidationToken
        {
            get => GetString(nameof(GuestValidationToken));
            set => SetString(nameof(GuestValidationToken), value);
        }

        /// <summary>
        /// An empty value means no override; ServicesConfiguration then keeps the configured
        /// address.
        /// </summary>
        public string CustomGatewayUrl
        {
            get => GetString(nameof(CustomGatewayUrl));
            set => SetString(nameof(CustomGatewayUrl), value);
        }

        public string CustomIdentityUrl
        {
            get => GetString(nameof(CustomIdentityUrl));
            set => SetString(nameof(CustomIdentityUrl), value);
        }

        #endregion

        #region Sound

        /// <summary>
        /// Defaults to true when never written, so sound starts enabled on a fresh install.
        /// </summary>
        public bool MasterVolumeEnabled
        {
            get => GetBool(nameof(MasterVolumeEnabled), true);
            set => SetBool(nameof(MasterVolumeEnabled), value);
        }

        public bool SFXVolumeEnabled
        {
            get => GetBool(nameof(SFXVolumeEnabled), true);
            set => SetBool(nameof(SFXVolumeEnabled), value);
        }

        public bool MusicVolumeEnabled
        {
            get => GetBool(nameof(MusicVolumeEnabled), true);
            set => SetBool(nameof(MusicVolumeEnabled), value);
        }

        /// <summary>
        /// Volumes default to 1 when unset, and no range is enforced here.
        /// </summary>
        public float MasterVolume
        {
            get => PlayerPrefs.GetFloat(nameof(MasterVolume), 1f);
            set => PlayerPrefs.SetFloat(nameof(MasterVolume), value);
        }

        public float SFXVolume
        {
            get => PlayerPrefs.GetFloat(nameof(SFXVolume), 1f);
            set => PlayerPrefs.SetFloat(nameof(SFXVolume), value);
        }

        public float MusicVolume
        {
            get => PlayerPrefs.GetFloat(nameof(MusicVolume), 1f);
            set => PlayerPrefs.SetFloat(nameof(MusicVolume), value);
        }

        public bool HapticEnabled
        {
            get => GetBool(nameof(HapticEnabled), true);
            set => SetBool(nameof(HapticEnabled), value);
        }

        #endregion

        #region User data cache

        /// <summary>
        /// Defaults to false until a value is written.
        /// </summary>
        public bool IsDepositor
        {
            get => GetBool(nameof(IsDepositor));
            set => SetBool(nameof(IsDepositor), value);
        }

        /// <summary>
        /// Null when the key is missing or empty, or when its JSON cannot be read.
        /// </summary>
        [CanBeNull]
        public UserProgression UserProgression
        {
            get => GetObject<UserProgression>(nameof(UserProgression));
            set => SetObject(nameof(UserProgression), value);
        }

        /// <summary>
        /// Only checks that the key exists. A key holding unreadable JSON still counts as cached
        /// even though the getter returns null. After assigning null the key is deleted and this
        /// returns false.
        /// </summary>
        public bool IsUserProgressionCached()
        {
            return PlayerPrefs.HasKey(nameof(UserProgression));
        }

        [CanBeNull]
        public List<UserWalletDto> UserWalletData
        {
            get => GetObject<List<UserWalletDto>>(nameof(UserWalletData));
            set => SetObject(nameof(UserWalletData), value);
        }

        [CanBeNull]
        public UserOnboardingResponse.CommonData OnboardingData
        {
            get => GetObject<UserOnboardingResponse.CommonData>(nameof(OnboardingData));
            set => SetObject(nameof(OnboardingData), value);
        }

        [CanBeNull]
        public QuestsUserProgressionResponse QuestProgression
        {
            get => GetObject<QuestsUserProgressionResponse>(nameof(QuestProgression));
            set => SetObject(nameof(QuestProgression), value);
        }

        /// <summary>
        /// The properties have no setters, so reading back through Newtonsoft relies on the
        /// constructor parameter names matching the property names. Renaming one side leaves that
        /// value at its default.
        /// </summary>
        [CanBeNull]
        public LocationDataState LocationData
        {
            get => GetObject<LocationDataState>(nameof(LocationData));
            set => SetObject(nameof(LocationData), value);
        }

        [CanBeNull]
        public RateUsDataState RateUsData
        {
            get => GetObject<RateUsDataState>(nameof(RateUsData));
            set => SetObject(nameof(RateUsData), value);
        }

        #endregion

        #region Trophy royale

        [CanBeNull]
        public TrophyRoyaleBoosterResponse.CommonData TrophyRoyaleBooster
        {
            get => GetObject<TrophyRoyaleBoosterResponse.CommonData>(nameof(TrophyRoyaleBooster));
            set => SetObject(nameof(TrophyRoyaleBooster), value);
        }

        /// <summary>
        /// Stored as two keys built from the property name, one ending in "Id" and one ending in
        /// "Points". For example, ("t1", 40) writes "t1" to the Id key and 40 to the Points key.
        /// When nothing is stored, the tuple reads as ("", 0).
        /// </summary>
        public (string, int) UnclaimedTrophyRoyale
        {
            get => (GetString(nameof(UnclaimedTrophyRoyale) + "Id"), PlayerPrefs.GetInt(nameof(UnclaimedTrophyRoyale) + "Points", 0));
            set
            {
                // A null id deletes only the Id key; the Points key is still written.
                SetString(nameof(UnclaimedTrophyRoyale) + "Id", value.Item1);
                PlayerPrefs.SetInt(nameof(UnclaimedTrophyRoyale) + "Points", value.Item2);
            }
        }

        #endregion

        #region Deposits

        public string UnclaimedDepositWheelOfferId
        {
            get => GetString(nameof(UnclaimedDepositWheelOfferId));
            set => SetString(nameof(UnclaimedDepositWheelOfferId), value);
        }

        public string UnclaimedDepositWheelOfferActionToken
        {
            get => GetString(nameof(UnclaimedDepositWheelOfferActionToken));
            set => SetString(nameof(UnclaimedDepositWheelOfferActionToken), value);
        }

        /// <summary>
        /// Reads 0 when never set, which is indistinguishable from a stored index of 0.
        /// </summary>
        public int UnclaimedDepositWheelOfferWinItemIndex
        {
            get => PlayerPrefs.GetInt(nameof(UnclaimedDepositWheelOfferWinItemIndex), 0);
            set => PlayerPrefs.SetInt(nameof(UnclaimedDepositWheelOfferWinItemIndex), value);
        }

        /// <summary>
        /// Defaults to true, so the check runs until something sets this to false.
        /// </summary>
        public bool ShouldCheckForUnclaimedReward
        {
            get => GetBool(nameof(ShouldCheckForUnclaimedReward), true);
            set => SetBool(nameof(ShouldCheckForUnclaimedReward), value);
        }

        public bool DepositStarterPackPurchased
        {
            get => GetBool(nameof(DepositStarterPackPurchased));
            set => SetBool(nameof(DepositStarterPackPurchased), value);
        }

        public DateTime DepositStarterPackEndDate
        {
            get => GetDateTime(nameof(DepositStarterPackEndDate));
            set => SetDateTime(nameof(DepositStarterPackEndDate), value);
        }

        public DateTime DepositMissingSomethingPackPurchaseDate
        {
            get => GetDateTime(nameof(DepositMissingSomethingPackPurchaseDate));
            set => SetDateTime(nameof(DepositMissingSomethingPackPurchaseDate), value);
        }

        /// <summary>
        /// Int-coded type values default to 0 when never stored.
        /// </summary>
        public int DepositPersonalOfferCurrentType
        {
            get => PlayerPrefs.GetInt(nameof(DepositPersonalOfferCurrentType), 0);
            set => PlayerPrefs.SetInt(nameof(DepositPersonalOfferCurrentType), value);
        }

        public int STOfferTypeLastShown
        {
            get => PlayerPrefs.GetInt(nameof(STOfferTypeLastShown), 0);
            set => PlayerPrefs.SetInt(nameof(STOfferTypeLastShown), value);
        }

        public bool AllSTOfferTypesWereShown
        {
            get => GetBool(nameof(AllSTOfferTypesWereShown));
            set => SetBool(nameof(AllSTOfferTypesWereShown), value);
        }

        public int WinnerTipsTypeLastShown
        {
            get => PlayerPrefs.GetInt(nameof(WinnerTipsTypeLastShown), 0);
            set => PlayerPrefs.SetInt(nameof(WinnerTipsTypeLastShown), value);
        }

        public bool WinnerTipsAvailable
        {
            get => GetBool(nameof(WinnerTipsAvailable));
            set => SetBool(nameof(WinnerTipsAvailable), value);
        }

        public string TournamentTemplateIdForKeepPlayingOffer
        {
            get => GetString(nameof(TournamentTemplateIdForKeepPlayingOffer));
            set => SetString(nameof(TournamentTemplateIdForKeepPlayingOffer), value);
        }

        #endregion

        #region Bonus gifts, rewards, invites

        public bool FirstTournamentAsNonDepositorGiftShown
        {
            get => GetBool(nameof(FirstTournamentAsNonDepositorGiftShown));
            set => SetBool(nameof(FirstTournamentAsNonDepositorGiftShown), value);
        }

        public bool ChurnPreventionAsDepositorGiftShown
        {
            get => GetBool(nameof(ChurnPreventionAsDepositorGiftShown));
            set => SetBool(nameof(ChurnPreventionAsDepositorGiftShown), value);
        }

        public bool CashBoxBonusGiftShown
        {
            get => GetBool(nameof(CashBoxBonusGiftShown));
            set => SetBool(nameof(CashBoxBonusGiftShown), value);
        }

        [CanBeNull]
        public string EmailRewardId
        {
            // Unlike GetString, this returns null rather than empty when the key is absent.
            // Assigning null deletes the key, so the property reads null again.
            get => PlayerPrefs.HasKey(nameof(EmailRewardId)) ? PlayerPrefs.GetString(nameof(EmailRewardId)) : null;
            set => SetString(nameof(EmailRewardId), value);
        }

        public DateTime InviteFriendsPopupShownDate
        {
            get => GetDateTime(nameof(InviteFriendsPopupShownDate));
            set => SetDateTime(nameof(InviteFriendsPopupShownDate), value);
        }

        /// <summary>
        /// Each read deserializes a new list, or an empty one when missing. Adding to the returned
        /// list stores nothing; the list must be assigned back to persist.
        /// </summary>
        public List<string> UnclaimedTournamentResultsIds
        {
            get => GetObject<List<string>>(nameof(UnclaimedTournamentResultsIds)) ?? new List<string>();
            set => SetObject(nameof(UnclaimedTournamentResultsIds), value);
        }

        #endregion

        #region Level-up bonus

        public string LevelUpBonusId
        {
            get => GetString(nameof(LevelUpBonusId));
            set => SetString(nameof(LevelUpBonusId), value);
        }

        public int CompletedLevelUpBonuses
        {
            get => PlayerPrefs.GetInt(nameof(CompletedLevelUpBonuses), 0);
            set => PlayerPrefs.SetInt(nameof(CompletedLevelUpBonuses), value);
        }

        public int LastLevelUpBonusDisplayedLevel
        {
            get => PlayerPrefs.GetInt(nameof(LastLevelUpBonusDisplayedLevel), 0);
            set => PlayerPrefs.SetInt(nameof(LastLevelUpBonusDisplayedLevel), value);
        }

        #endregion

        #region Challenges and quests

        public List<string> ChallengesWithShownAnimation
        {
            get => GetObject<List<string>>(nameof(ChallengesWithShownAnimation)) ?? new List<string>();
            set => SetObject(nameof(ChallengesWithShownAnimation), value);
        }

        public List<string> CompletedChallengePopsShown
        {
            get => GetObject<List<string>>(nameof(CompletedChallengePopsShown)) ?? new List<string>();
            set => SetObject(nameof(CompletedChallengePopsShown), value);
        }

        public bool FirstStagedChallengeWasActivated
        {
            get => GetBool(nameof(FirstStagedChallengeWasActivated));
            set => SetBool(nameof(FirstStagedChallengeWasActivated), value);
        }

        public string SecondStagedChallengeId
        {
            get => GetString(nameof(SecondStagedChallengeId));
            set => SetString(nameof(SecondStagedChallengeId), value);
        }

        public bool SecondStagedChallengeRequested
        {
            get => GetBool(nameof(SecondStagedChallengeRequested));
            set => SetBool(nameof(SecondStagedChallengeRequested), value);
        }

        /// <summary>
        /// Defaults to true, so the challenge stays locked until a false value is written.
        /// </summary>
        public bool SecondStagedChallengeLocked
        {
            get => GetBool(nameof(SecondStagedChallengeLocked), true);
            set => SetBool(nameof(SecondStagedChallengeLocked), value);
        }

        public bool StagedQuestLocked
        {
            get => GetBool(nameof(StagedQuestLocked), true);
            set => SetBool(nameof(StagedQuestLocked), value);
        }

        #endregion

        #region Stamps and streaks

        [CanBeNull]
        public ActiveUserStampsData ActiveStampsData
        {
            get => GetObject<ActiveUserStampsData>(nameof(ActiveStampsData));
            set => SetObject(nameof(ActiveStampsData), value);
        }

        public string StampId
        {
            get => GetString(nameof(StampId));
            set => SetString(nameof(StampId), value);
        }

        [CanBeNull]
        public Tournaments.Data.Reward.InnerReward StampReward
        {
            get => GetObject<Tournaments.Data.Reward.InnerReward>(nameof(StampReward));
            set => SetObject(nameof(StampReward), value);
        }

        public bool StampsCollectPopupRequested
        {
            get => GetBool(nameof(StampsCollectPopupRequested));
            set => SetBool(nameof(StampsCollectPopupRequested), value);
        }

        [CanBeNull]
        public string UncollectedStampId
        {
            // Returns null when absent, not empty. Assigning null removes the key.
            get => PlayerPrefs.HasKey(nameof(UncollectedStampId)) ? PlayerPrefs.GetString(nameof(UncollectedStampId)) : null;
            set => SetString(nameof(UncollectedStampId), value);
        }

        public string StreakId
        {
            get => GetString(nameof(StreakId));
            set => SetString(nameof(StreakId), value);
        }

        [CanBeNull]
        public Tournaments.Data.Reward.InnerReward StreakReward
        {
            get => GetObject<Tournaments.Data.Reward.InnerReward>(nameof(StreakReward));
            set => SetObject(nameof(StreakReward), value);
        }

        public bool StreaksCollectPopupRequested
        {
            get => GetBool(nameof(StreaksCollectPopupRequested));
            set => SetBool(nameof(StreaksCollectPopupRequested), value);
        }

        [CanBeNull]
        public string UncollectedStreakId
        {
            get => PlayerPrefs.HasKey(nameof(UncollectedStreakId)) ? PlayerPrefs.GetString(nameof(UncollectedStreakId)) : null;
            set => SetString(nameof(UncollectedStreakId), value);
        }

        #endregion

        #region VIP

        public string VipBattlePassId
        {
            get => GetString(nameof(VipBattlePassId));
            set => SetString(nameof(VipBattlePassId), value);
        }

        public bool VipBattlePassInfoShown
        {
            get => GetBool(nameof(VipBattlePassInfoShown));
            set => SetBool(nameof(VipBattlePassInfoShown), value);
        }

        #endregion

        #region Floating icons

        /// <summary>
        /// The key depends on TPopup, so each popup type keeps its own state map of string ids to
        /// times.
        /// </summary>
        [CanBeNull]
        public Dictionary<TPopup, Dictionary<string, DateTime>> GetFloatingIconsNotificationState<TPopup>()
        {
            return GetObject<Dictionary<TPopup, Dictionary<string, DateTime>>>(FloatingIconsNotificationStateKey<TPopup>());
        }

        public void SetFloatingIconsNotificationState<TPopup>(Dictionary<TPopup, Dictionary<string, DateTime>> state)
        {
            SetObject(FloatingIconsNotificationStateKey<TPopup>(), state);
        }

        private static string FloatingIconsNotificationStateKey<TPopup>()
        {
            // For a type named FooPopup the key is "FloatingIconsNotificationState_FooPopup". Only
            // the short type name is used, so two types with the same name in different namespaces
            // share one key.
            return $"FloatingIconsNotificationState_{typeof(TPopup).Name}";
        }

        #endregion

        #region Nested data

        public class LocationDataState
        {
            public DateTime TimeDataReceived { get; }
            public float Latitude { get; }
            public float Longitude { get; }

            public LocationDataState(DateTime timeDataReceived, float latitude, float longitude)
            {
                TimeDataReceived = timeDataReceived;
                Latitude = latitude;
                Longitude = longitude;
            }
        }

        public class RateUsDataState
        {
            public DateTime TimeDataReceived { get; }
            public int Rating { get; }
            public string Id { get; }

            public RateUsDataState(DateTime timeDataReceived, int rating, string id)
            {
                TimeDataReceived = timeDataReceived;
                Rating = rating;
                Id = id;
            }
        }

        #endregion

        #region PlayerPrefs helpers

        private static string GetString(string key)
        {
            // With the empty-string default, a missing key reads as "".
            return PlayerPrefs.GetString(key, string.Empty);
        }

        private static void SetString(string key, string value)
        {
            // Null deletes the key instead of storing it, so later GetString reads "" and HasKey
            // returns false.
            if (value == null)
            {
                PlayerPrefs.DeleteKey(key);
                return;
            }

            PlayerPrefs.SetString(key, value);
        }

        private static bool GetBool(string key, bool defaultValue = false)
        {
            // Only a stored 1 reads as true; a stored 2, for example, reads as false. A missing
            // key reads as defaultValue.
            return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
        }

        private static void SetBool(string key, bool value)
        {
            PlayerPrefs.SetInt(key, value ? 1 : 0);
        }

        private static DateTime GetDateTime(string key)
        {
            var text = PlayerPrefs.GetString(key, string.Empty);
            // RoundtripKind keeps the DateTimeKind written by the "o" format, so a UTC value reads
            // back as UTC. Empty or malformed text yields DateTime.MinValue.
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var result)
                ? result
                : DateTime.MinValue;
        }

        private static void SetDateTime(string key, DateTime value)
        {
            // The "o" format with invariant culture produces text that GetDateTime parses back
            // without loss.
            PlayerPrefs.SetString(key, value.ToString("o", CultureInfo.InvariantCulture));
        }

        private static T GetObject<T>(string key) where T : class
        {
            var json = PlayerPrefs.GetString(key, string.Empty);
            // A missing key returns null without logging, which keeps absence separate from the
            // corrupt-data case below.
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception e)
            {
                // The failure is logged with the key and then reported as null, so callers see the
                // same result as a missing value. The bad JSON stays stored until it is
                // overwritten.
                Debug.LogError($"Preferences: can't read {key}: {e.Message}");
                return null;
            }
        }

        private static void SetObject<T>(string key, T value) where T : class
        {
            if (value == null)
            {
                PlayerPrefs.DeleteKey(key);
                return;
            }

            // Serialized with default Newtonsoft settings and no type information, so reads must
            // request the same type T that was written.
            PlayerPrefs.SetString(key, JsonConvert.SerializeObject(value));
        }

        #endregion
    }
}
