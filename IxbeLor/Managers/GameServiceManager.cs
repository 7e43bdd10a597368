/*
 * Bootstraps the app's services from a scene object. Awake registers this object as the singleton
 * and creates the app-close token that most managers receive. Init then runs startup in a fixed
 * order, reporting progress percentages to the caller: manager setup, Firebase, Remote Config
 * defaults and fetch, and the BELTAREL SDK inits, followed by token refresh and startup data load
 * for an authorized user. Once a user id is known, it initializes the AppLovin MAX ad SDK and
 * sends the user's identity to analytics, Crashlytics and Appboy, adding wallet balances and level
 * when later events arrive. Rewarded ads are reloaded after each hide, display failure or load
 * failure, using backoff for load failures. Logout and Clear reset feature managers, and quitting
 * saves preferences and cancels the shared token.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Auth.Managers;
using IxbeLor.BonusGift.Managers;
using IxbeLor.Challenges.Managers;
using IxbeLor.Configuration;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Timing;
using static IxbeLor.Core.Utils.Country;
using IxbeLor.DailyBonus.Managers;
using IxbeLor.DailyReward.Managers;
using IxbeLor.DeepLinks.Managers;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.InviteFriends.Managers;
using IxbeLor.LevelUpBonus.Managers;
using IxbeLor.Payment.Managers;
using static IxbeLor.Progression.Communication.UserProgressionResponse;
using IxbeLor.Progression.Managers;
using IxbeLor.Quests.Managers;
using IxbeLor.RateUs.Managers;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using IxbeLor.RemoteSettings.Base;
using IxbeLor.RemoteSettings.OutOfCashPopupOrdering;
using IxbeLor.Streaks.Managers;
using IxbeLor.Stamps.Managers;
using IxbeLor.Tournaments.Managers;
using IxbeLor.TrophyRoyale.Managers;
using IxbeLor.User.Communication;
using IxbeLor.User.Managers;
using IxbeLor.UserWallet.Data;
using IxbeLor.UserWallet.Managers;
using IxbeLor.VIP.Managers;
using Firebase;
using Firebase.Analytics;
using Firebase.Crashlytics;
using Firebase.RemoteConfig;
using JetBrains.Annotations;
using UnityEngine;

namespace IxbeLor.Managers
{
    /// <summary>Entry point: loads config asset, inits Firebase, RC, core managers, and initialized managers in order.</summary>
    public class GameServiceManager : MonoBehaviour
    {
        /// <summary>
        /// Set by InitializeSingleton during Awake, and null until the first GameServiceManager
        /// wakes.
        /// </summary>
        public static GameServiceManager Instance { get; private set; }

        public SDKConfiguration SDKConfiguration => sdkConfigurationObject.configurationData;
        /// <summary>
        /// Lazily parses the country list on first read and caches it in _countries. Init also
        /// fills the cache early when no user data is loaded. LoadCountriesJson throws
        /// FileNotFoundException if the resource is missing.
        /// </summary>
        public List<CountryData> Countries =>
            _countries ??= LoadCountriesJson();

        /// <summary>
        /// Both actions start with an empty delegate, so they can be invoked without a null check.
        /// </summary>
        public static Action OnLogout = delegate { };
        public static Action OnRateUsShouldBeChecked = delegate { };

        [SerializeField] private SDKConfigurationObject sdkConfigurationObject;
        [SerializeField] private bool dontDestroyOnLoad = true;
        /// <summary>
        /// Resources path, without extension, of the TextAsset holding the country list.
        /// </summary>
        private const string CountriesPathFull = "country-codes-full";
        /// <summary>
        /// Cancelled in OnApplicationQuit and handed to manager Init calls and InfiniteSecTimer, so
        /// their async work can observe the app closing.
        /// </summary>
        public CancellationToken AppCloseCT;
        private CancellationTokenSource _appCloseCTS;
        private List<CountryData> _countries;
        private FirebaseApp _firebaseApp;
        /// <summary>
        /// True once InitApplovinMaxSdk gets past its empty-id check. It is reset to false if
        /// initialization throws, so the next user info update retries. Clear does not reset it.
        /// </summary>
        private bool _isApplovinMaxInitialized;
        /// <summary>
        /// Counts consecutive rewarded ad load failures to size the retry delay, and goes back to
        /// zero on a successful load.
        /// </summary>
        private int _applovinMaxLoadRetryAttempt;
        /// <summary>
        /// Lets OnUserInfoUpdated identify the user only once. Clear resets it so a later update
        /// identifies again.
        /// </summary>
        private bool _isAnalyticsUserIdentified;
        /// <summary>
        /// Set at the end of Init. Until then OnApplicationPause logs nothing.
        /// </summary>
        private bool _isSDKInitialized;
        public FirebaseApp FirebaseApp => _firebaseApp;
        /// <summary>
        /// Each subscription here is matched by a removal in OnDisable, so a disabled or destroyed
        /// instance stops getting user and ad callbacks. One revenue handler serves interstitial,
        /// rewarded, banner and MREC formats.
        /// </summary>
        private void OnEnable()
        {
            UserManager.OnUserInfoUpdated += OnUserInfoUpdated;
            MaxSdkCallbacks.Rewarded.OnAdLoadedEvent += OnRewardedAdLoadedEvent;
            MaxSdkCallbacks.Rewarded.OnAdLoadFailedEvent += OnRewardedAdLoadFailedEvent;
            MaxSdkCallbacks.OnSdkInitializedEvent += ApplovinMaxSdkOnSdkInitializedEvent;
            MaxSdkCallbacks.Rewarded.OnAdHiddenEvent += OnRewardedAdHiddenEvent;
            MaxSdkCallbacks.Rewarded.OnAdDisplayFailedEvent += OnRewardedAdFailedToDisplayEvent;
            MaxSdkCallbacks.Interstitial.OnAdRevenuePaidEvent += OnAdRevenuePaidEvent;
            MaxSdkCallbacks.Rewarded.OnAdRevenuePaidEvent += OnAdRevenuePaidEvent;
            MaxSdkCallbacks.Banner.OnAdRevenuePaidEvent += OnAdRevenuePaidEvent;
            MaxSdkCallbacks.MRec.OnAdRevenuePaidEvent += OnAdRevenuePaidEvent;
        }

        private void OnDisable()
        {
            UserManager.OnUserInfoUpdated -= OnUserInfoUpdated;
            MaxSdkCallbacks.Rewarded.OnAdLoadedEvent -= OnRewardedAdLoadedEvent;
            MaxSdkCallbacks.Rewarded.OnAdLoadFailedEvent -= OnRewardedAdLoadFailedEvent;
            MaxSdkCallbacks.OnSdkInitializedEvent -= ApplovinMaxSdkOnSdkInitializedEvent;
            MaxSdkCallbacks.Rewarded.OnAdHiddenEvent -= OnRewardedAdHiddenEvent;
            MaxSdkCallbacks.Rewarded.OnAdDisplayFailedEvent -= OnRewardedAdFailedToDisplayEvent;
            MaxSdkCallbacks.Interstitial.OnAdRevenuePaidEvent -= OnAdRevenuePaidEvent;
            MaxSdkCallbacks.Rewarded.OnAdRevenuePaidEvent -= OnAdRevenuePaidEvent;
            MaxSdkCallbacks.Banner.OnAdRevenuePaidEvent -= OnAdRevenuePaidEvent;
            MaxSdkCallbacks.MRec.OnAdRevenuePaidEvent -= OnAdRevenuePaidEvent;
        }

        /// <summary>
        /// Caps rendering at 60 frames per second and registers the singleton. It then creates the
        /// token source, which must exist before Init because SetupManagers passes AppCloseCT to
        /// the managers.
        /// </summary>
        private void Awake()
        {
            Application.targetFrameRate = 60;

            InitializeSingleton();
            _appCloseCTS = new CancellationTokenSource();
            AppCloseCT = _appCloseCTS.Token;
        }

        /// <summary>Delete all the Notifications and Badges that was received while SDK is generation. </summary>
        /// <param name="hasFocus"> Indicate that the app is paused or not.</param>
        private void OnApplicationFocus(bool hasFocus)
        {
            // Losing focus does nothing; only regaining it clears the badge and delivered
            // notifications.
            if (hasFocus)
            {
                ResetAppBadges();
                NotificationManager.RemoveAllDeliveredNotifications();
            }
        }

        /// <summary>Reset the badge count of the apps icon. </summary>
        private void ResetAppBadges()
        {
            NotificationManager.SetApplicationBadgesCount(0);
        }

        private void OnApplicationQuit()
        {
            // Preferences are saved before the token is cancelled, so the save is not tied to
            // managers reacting to cancellation.
            Preferences.Instance.Save();

            // A default token (Awake never ran) cannot be cancelled, and an already cancelled
            // token is not cancelled again.
            if (AppCloseCT.CanBeCanceled && AppCloseCT.IsCancellationRequested == false)
            {
                _appCloseCTS.Cancel();
            }
        }

        /// <param name="loadDataProgressInPercents">Can be null. Gives an Action to get the progress of loading</param>
        /// <param name="loadDataFinished">Can be null. Gives an Action when the load is finished successfully</param>
        public async void Init([CanBeNull] Action<int> loadDataProgressInPercents,
            [CanBeNull] Action loadDataFinished)
        {
            // Must run after Awake, because the managers receive AppCloseCT. Steps are awaited one
            // after another. An unauthorized user sees progress 0, 10, 20, 30, 40, 50, 60, 100. A
            // failed token refresh reports 60, 70, 100. The refresh call's last callback reports
            // 80 when user data is present, then 90, then 100.
            NotificationManager.RemoveAllDeliveredNotifications();
            
            BELTAREL.Initialize();

            ResetAppBadges();

            loadDataProgressInPercents?.Invoke(0);

            // Runs before any await, so AuthManager and UserManager are initialized before the
            // authorization and user-data checks below.
            SetupManagers();

            loadDataProgressInPercents?.Invoke(10);

            // Must finish before InitRemoteConfig, because FetchDataAsync refuses to fetch while
            // _firebaseApp is null. A dependency failure therefore leaves Remote Config on its
            // defaults.
            await InitFirebase();

            loadDataProgressInPercents?.Invoke(20);

            await InitRemoteConfig();
            loadDataProgressInPercents?.Invoke(30);

            if (UserManager.Instance.UserData == null)
            {
                // With no user loaded yet, the country list is parsed now instead of on the first
                // read of Countries.
                _countries = LoadCountriesJson();
            }
            
            loadDataProgressInPercents?.Invoke(40);
            BELTAREL.Analytics.Init(SDKConfiguration);
            loadDataProgressInPercents?.Invoke(50);
            BELTAREL.AppsFlyer.Init();
            loadDataProgressInPercents?.Invoke(60);
            BELTAREL.Assetario.Init();

            // Only an authorized user goes through token refresh and the startup data load.
            if (AuthManager.Instance.IsUserAuthorized)
            {
                // If the token cannot be refreshed, cantRefreshToken reports 70 and clears all
                // feature and core data, including every PlayerPrefs key and UserManager's user.
                await AuthManager.Instance.TryToRefreshAuthTokenIfNeed(false, false,
                    cantRefreshToken: () =>
                    {
                        loadDataProgressInPercents?.Invoke(70);
                        Clear(withCoreData: true);
                    }, "loading", async () =>
                    {
                        // The ad SDK and analytics identity are set up here only if user data is
                        // already loaded. Otherwise OnUserInfoUpdated does it later. LoadData
                        // still runs, with a null user id in that case.
                        if (UserManager.Instance.UserData != null)
                        {
                            InitApplovinMaxSdk(  UserManager.Instance.UserData.UserId);
                            loadDataProgressInPercents?.Invoke(80);
                            AnalyticsIdentifyUser(SessionManager.Instance.CurrentSessionId, UserManager.Instance.UserData.UserId);    
                        }
                        var userId = UserManager.Instance.UserData?.UserId;
                        await AppStartupManager.Instance.LoadData(userId);
                        loadDataProgressInPercents?.Invoke(90);
                    });
            }

            loadDataProgressInPercents?.Invoke(100);
            // Set only after every step has finished, so pause and resume events from earlier are
            // not logged.
            _isSDKInitialized = true;
            MonoSingleton<Core.Analytics.Analytics>.Instance.LogEvent("launched", "app");
            loadDataFinished?.Invoke();
        }

        public void Logout()
        {
            // Clears core data first, then raises OnLogout, so listeners see an already emptied
            // state.
            Clear(true);
            OnLogout();
        }

        /// <summary>
        /// Feature managers are cleared on every call. withCoreData also deletes all PlayerPrefs
        /// keys and the current user. The session and the app-launch-sequence-finished flag are
        /// reset in both cases.
        /// </summary>
        public void Clear(bool withCoreData = false)
        {
            TournamentsManager.Instance.Clear();
            ProgressionManager.Instance.Clear();
            TrophyRoyaleManager.Instance.Clear();
            DailyRewardManager.Instance.Clear();
            DepositingCashManager.Instance.Clear();
            DepositPackageManager.Instance.Clear();
            ChallengesManager.Instance.Clear();
            QuestsManager.Instance.Clear();
            VipManager.Instance.Clear();
            EmailRewardManager.Instance.Clear();
            InviteFriendsManager.Instance.Clear();
            LevelUpBonusManager.Instance.Clear();
            UserWalletManager.Instance.Clear();
            UserOnboardingManager.Instance.Clear();
            StreaksManager.Instance.Clear();
            StampsManager.Instance.Clear();
            if (withCoreData)
            {
                PlayerPrefs.DeleteAll();
                UserManager.Instance.Clear();
                _isAnalyticsUserIdentified = false; // reset it to call in second time AnalyticsIdentifyUser if need
            }

            SessionManager.Instance.Clear();
            // Reset whatever withCoreData is, so the next user info update identifies the user
            // again.
            _isAnalyticsUserIdentified = false;
            AppStartupManager.Instance.IsShowAppLaunchSequenceFinished = false;
        }

        private void LoadRewardedAd()
        {
            // Picks the rewarded ad unit for the current environment. Invoke calls this by name
            // after a delay, so it must stay a parameterless method of this class.
            MaxSdkAndroid.LoadRewardedAd(SDKConfiguration.ThirdPartyConfiguration.GetApplovinMaxRewardedAdUnitId(SDKConfiguration.CurrentEnvironment));
        }
        
        #region InitMethods

        private void InitializeSingleton()
        {
            // Returns early if this same instance is already registered.
            if (Instance != null && Instance == this)
            {
                return;
            }

            if (dontDestroyOnLoad)
            {
                // With dontDestroyOnLoad set, a later instance logs a warning and destroys its own
                // GameObject, keeping the first one.
                if (Instance != null)
                {
                    Debug.unityLogger.LogWarning(nameof(GameServiceManager),
                        $"{nameof(InitializeSingleton)}: Multiple {nameof(GameServiceManager)}s detected in the scene. The duplicate {nameof(GameServiceManager)} will be destroyed.");
                    Destroy(gameObject);
                    return;
                }

                Instance = this;

                if (Application.isPlaying)
                {
                    // The survivor is kept across scene loads only in play mode.
                    DontDestroyOnLoad(gameObject);
                }
            }
            else
            {
                // Without dontDestroyOnLoad, the newest instance simply replaces Instance.
                Instance = this;
            }

            Debug.unityLogger.Log(nameof(GameServiceManager), $"{nameof(InitializeSingleton)}: Singleton created");
        }

        private async Task InitFirebase()
        {
            // On any status other than Available, the failure is only logged and _firebaseApp
            // stays null; FetchDataAsync checks for that.
            var dependencyStatus = await FirebaseApp.CheckAndFixDependenciesAsync();

            if (dependencyStatus == DependencyStatus.Available)
            {
                _firebaseApp = FirebaseApp.DefaultInstance;
            }
            else
            {
                Debug.LogError(string.Format(
                    "Could not resolve all Firebase dependencies: {0}",
                    dependencyStatus));
            }
        }

        private async Task InitRemoteConfig()
        {
            Dictionary<string, object> defaults = new();
            
            // These are the values that are used if we haven't connected
            // to Firebase yet
            var appLaunchPopupsOrderingPair = LazySingleton<AppLaunchPopupOrderingManager>.Instance.GetDefaultKeyValuePair();
            // Dictionary.Add throws on a duplicate key, so the two ordering managers must use
            // distinct keys, and neither may be "Onboarding_Starter_Pack".
            defaults.Add(appLaunchPopupsOrderingPair.Key, appLaunchPopupsOrderingPair.Value);
            
            var outOfCashPopupsOrderingPair = LazySingleton<OutOfCashPopupOrderingManager>.Instance.GetDefaultKeyValuePair();
            defaults.Add(outOfCashPopupsOrderingPair.Key, outOfCashPopupsOrderingPair.Value);
            
            // The starter pack flag defaults to off until a fetched value is activated.
            defaults.Add("Onboarding_Starter_Pack", false);
            
            // Defaults are registered even when Firebase dependencies failed, so Remote Config
            // reads still return these values.
            await FirebaseRemoteConfig.DefaultInstance.SetDefaultsAsync(defaults);
            await FetchDataAsync();
        }

        private async Task FetchDataAsync()
        {
            try
            {
                if (_firebaseApp == null)
                {
                    Debug.LogError("Do not use Firebase until it is properly initialized by calling InitFirebase");
                    return;
                }

                // A zero cache expiration asks for fresh values on each launch. Any exception from
                // the fetch or activation is only logged as a warning, so Init continues with the
                // defaults.
                await FirebaseRemoteConfig.DefaultInstance.FetchAsync(TimeSpan.Zero);
                await ActivateFetchedDataAsync();
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }
        }

        /// <summary>
        /// Activates fetched values only when the last fetch succeeded; otherwise the currently
        /// active values stay in place.
        /// </summary>
        internal static async Task ActivateFetchedDataAsync()
        {
            var remoteConfig = FirebaseRemoteConfig.DefaultInstance;
            var info = remoteConfig.Info;

            if (info.LastFetchStatus == LastFetchStatus.Success)
            {
                await remoteConfig.ActivateAsync();
                Debug.Log(string.Format("Remote data loaded and ready (last fetch time {0}).", info.FetchTime));
            }
        }

        private void SetupManagers()
        {
            // The same app-close token goes to each manager and to InfiniteSecTimer;
            // SessionManager.Init takes no token.
            AuthManager.Instance.Init(AppCloseCT);
            RegistrationManager.Instance.Init(AppCloseCT);
            DepositingCashManager.Instance.Init(AppCloseCT);
            UserManager.Instance.Init(AppCloseCT);
            UserWalletManager.Instance.Init(AppCloseCT);
            DailyBonusManager.Instance.Init(AppCloseCT);
            ProgressionManager.Instance.Init(AppCloseCT);
            VipManager.Instance.Init(AppCloseCT);
            TrophyRoyaleManager.Instance.Init(AppCloseCT);
            BonusGiftManager.Instance.Init(AppCloseCT);
            DailyRewardManager.Instance.Init(AppCloseCT);
            LevelUpBonusManager.Instance.Init(AppCloseCT);
            InfiniteSecTimer.Start(AppCloseCT);
            ChallengesManager.Instance.Init(AppCloseCT);
            InviteFriendsManager.Instance.Init(AppCloseCT);
            PaymentManager.Instance.Init(AppCloseCT);
            QuestsManager.Instance.Init(AppCloseCT);
            RateUsManager.Instance.Init(AppCloseCT);
            RemoteSettingManager.Instance.Init(AppCloseCT);
            TournamentsManager.Instance.Init(AppCloseCT);
            UserOnboardingManager.Instance.Init(AppCloseCT);
            SessionManager.Instance.Init();
            StreaksManager.Instance.Init(AppCloseCT);
            PopupNavManager.Instance.Init(AppCloseCT);
            CurrencyAnimationNavManager.Instance.Init(AppCloseCT);
            ScreenNavManager.Instance.Init(AppCloseCT);
            StampsManager.Instance.Init(AppCloseCT);
            EmailRewardManager.Instance.Init(AppCloseCT);
        }

        /// <summary>Load the Country List. </summary>
        /// <exception cref="FileNotFoundException"> Will be thrown when the config file is not found. </exception>
        private static List<CountryData> LoadCountriesJson()
        {
            // Resources.Load yields null for a missing asset, and the as cast yields null for a
            // non-text asset. Both cases end in the FileNotFoundException below.
            string textAssetContent =
            (Resources.Load(CountriesPathFull) as TextAsset)?.text;

            if (textAssetContent == null)
            {
                throw new FileNotFoundException("country-codes-full not found");
            }

            // Parses the JSON with Country.CreateFromJson and returns only its Countries list.
            return Core.Utils.Country.CreateFromJson(textAssetContent).Countries;
        }

        #endregion
        private void OnUserInfoUpdated(UserCommonData userData)
        {
            // Called on every user info update. The flags limit ad SDK setup to one success and
            // analytics identification to one per Clear.
            if (!_isApplovinMaxInitialized)
            {
                InitApplovinMaxSdk(userData.UserId);
            }
            
            if (!_isAnalyticsUserIdentified)
            {
                AnalyticsIdentifyUser(SessionManager.Instance.CurrentSessionId, userData.UserId);    
            }
        }
        
        private void InitApplovinMaxSdk(string userId)
        {
            try
            {
                // A null or empty id returns without setting the flag, so a later update with a
                // real id can still initialize.
                if (string.IsNullOrEmpty(userId))
                {
                    return;
                }
                
                // The flag is set before the SDK calls, and the catch clears it if any call
                // throws. After InitializeSdk, the SDK's initialized event triggers the first
                // rewarded load.
                _isApplovinMaxInitialized = true;
                MaxSdkAndroid.SetSdkKey(SDKConfiguration.ThirdPartyConfiguration.GetApplovinMaxSdkKey(SDKConfiguration.CurrentEnvironment));
                MaxSdkAndroid.InitializeSdk();
                MaxSdkAndroid.SetUserId(userId);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                _isApplovinMaxInitialized = false;
            }
        }
        
        private void AnalyticsIdentifyUser(string sessionId, string userId)
        {
            // Identity is sent in two phases. It goes out at once with contact data and no
            // balances or level, then again from the local handlers below when wallet and
            // progression updates arrive. Both handlers capture the same locals, so whichever
            // fires second reports both the balances and the level.
            _isAnalyticsUserIdentified = true;
            var email = UserManager.Instance.UserData?.Email;
            var phoneNumber = UserManager.Instance.UserData?.PhoneNumber;
            var isVip = UserManager.Instance.UserData?.IsVip ?? false;
            // Totals are narrowed to float for the Appboy attributes, and missing user data counts
            // as 0.
            var withdrawAmount = (float)(UserManager.Instance.UserData?.TotalWithdrawAmount ?? 0);
            var depositAmount = (float)(UserManager.Instance.UserData?.TotalDepositAmount ?? 0);
            // RTP cash is formatted with the invariant culture, and it stays null when no user
            // data is loaded.
            var rtpCash = UserManager.Instance.UserData != null
                ? UserManager.Instance.UserData.RtpCash.ToString(CultureInfo.InvariantCulture)
                : null;
            string cashBalance = null;
            string bonusCashBalance = null;
            string virtualCurrencyBalance = null;
            string userLevel = null;
            
            // Depositor is sent as the string "Yes" or "No", and missing user data counts as "No".
            var isDepositor = UserManager.Instance.UserData?.IsDepositor == true ? "Yes" : "No";

            // The first identify call passes only id, session, email and phone; the remaining five
            // values are null until the handlers fill them.
            MonoSingleton<Core.Analytics.Analytics>.Instance.IdentifyUserOnAppStartup(userId,
                sessionId, email, phoneNumber, null, null, null, null, null);
            
            // Null values are replaced with empty strings before reaching Crashlytics, Firebase
            // Analytics and Appboy.
            Crashlytics.SetUserId(userId ?? "");
            FirebaseAnalytics.SetUserId(userId ?? "");
            Appboy.AppboyBinding.ChangeUser(userId ?? "");
            Appboy.AppboyBinding.SetUserEmail(email ?? "");
            Appboy.AppboyBinding.SetUserPhoneNumber(phoneNumber ?? "");
            Appboy.AppboyBinding.SetCustomUserAttribute("session_id", sessionId);
            Appboy.AppboyBinding.SetCustomUserAttribute("depositor", isDepositor);
            Appboy.AppboyBinding.SetCustomUserAttribute("is_vip", isVip);
            Appboy.AppboyBinding.SetCustomUserAttribute("withdraw_total", withdrawAmount);
            Appboy.AppboyBinding.SetCustomUserAttribute("deposit_total", depositAmount);
            Appboy.AppboyBinding.SetCustomUserAttribute("rtp_ltd", rtpCash ?? "");

            // Both handlers unsubscribe themselves on their first call, so each reports once per
            // identification.
            UserWalletManager.OnUserWalletUpdated += SetUserCashWalletBalances;

            ProgressionManager.Instance.UserProgressionUpdated += OnUserProgressionUpdated;
            // Ends the method body before the local functions that the subscriptions above refer
            // to.
            return;

            void SetUserCashWalletBalances()
            {
                var valueToStringToFormatter = CultureInfo.InvariantCulture;
                // Unsubscribes first, so balance changes after the first one are not re-sent from
                // here.
                UserWalletManager.OnUserWalletUpdated -= SetUserCashWalletBalances;
                // Invariant culture keeps the decimal separator independent of device locale, so
                // 12.5 becomes "12.5", never "12,5".
                cashBalance = UserWalletManager.Instance.GetUserWallet(CurrencyType.Cash)
                    .ToString(valueToStringToFormatter);
                bonusCashBalance = UserWalletManager.Instance.GetUserWallet(CurrencyType.BonusCash)
                    .ToString(valueToStringToFormatter);

                virtualCurrencyBalance = UserWalletManager.Instance.GetUserWallet(CurrencyType.VirtualCurrency)
                    .ToString(valueToStringToFormatter);

                MonoSingleton<Core.Analytics.Analytics>.Instance.IdentifyUserOnAppStartup(
                    userId, sessionId, email, phoneNumber, cashBalance, bonusCashBalance, virtualCurrencyBalance,
                    userLevel, rtpCash);

                // If progression has not updated yet, userLevel is still null and goes to Appboy
                // as an empty string.
                SetAppBoyCustomUserAttribute(cashBalance ?? "", bonusCashBalance ?? "", virtualCurrencyBalance ?? "",
                    userLevel ?? "");
            }

            void OnUserProgressionUpdated(bool valueChanged, bool levelUp, UserProgression userProgression,
                bool isUserProgressionWasCached)
            {
                ProgressionManager.Instance.UserProgressionUpdated -= OnUserProgressionUpdated;
                // The level comes from the first progression update after identification and is
                // formatted with the invariant culture.
                userLevel = userProgression.Level.ToString(CultureInfo.InvariantCulture);

                MonoSingleton<Core.Analytics.Analytics>.Instance.IdentifyUserOnAppStartup(
                    userId, sessionId, email, phoneNumber, cashBalance, bonusCashBalance, virtualCurrencyBalance,
                    userLevel, rtpCash);

                // If the wallet has not updated yet, the balances are still null and go to Appboy
                // as empty strings.
                SetAppBoyCustomUserAttribute(cashBalance ?? "", bonusCashBalance ?? "", virtualCurrencyBalance ?? "",
                    userLevel ?? "");
            }
        }

        /// <summary>
        /// Sets the four balance and level attributes together. Callers pass empty strings for
        /// values not known yet.
        /// </summary>
        internal static void SetAppBoyCustomUserAttribute(string realCashBalance, string bonusCashBalanceParam,
            string virtualCurrencyBalanceParam, string userLevelParam)
        {
            Appboy.AppboyBinding.SetCustomUserAttribute("real_cash_balance", realCashBalance);
            Appboy.AppboyBinding.SetCustomUserAttribute("bonus_cash_balance", bonusCashBalanceParam);
            Appboy.AppboyBinding.SetCustomUserAttribute("virtual_currency_balance", virtualCurrencyBalanceParam);
            Appboy.AppboyBinding.SetCustomUserAttribute("player_level", userLevelParam);
        }

        private void ApplovinMaxSdkOnSdkInitializedEvent(MaxSdkBase.SdkConfiguration sdkConfiguration)
        {
            // The first rewarded ad is requested only once the SDK reports it is initialized.
            LoadRewardedAd();
        }   
        
        private void OnRewardedAdLoadedEvent(string adUnitId, MaxSdkBase.AdInfo adInfo)
        {
            // A successful load ends the failure streak, so the next failure starts again at a 2
            // second delay.
            _applovinMaxLoadRetryAttempt = 0;
        }

        private void OnRewardedAdLoadFailedEvent(string adUnitId, MaxSdkBase.ErrorInfo errorInfo)
        {
            _applovinMaxLoadRetryAttempt++;
            // The delay is 2 to the power of min(6, attempts) seconds. The first failure waits 2
            // s, the second 4 s and the third 8 s. From the sixth failure on, it is capped at 64
            // s.
            var retryDelay = Math.Pow(2, Math.Min(6, _applovinMaxLoadRetryAttempt));
            // Invoke schedules the retry on this MonoBehaviour without blocking the callback.
            Invoke(nameof(LoadRewardedAd), (float)retryDelay);
        }

        private void OnRewardedAdHiddenEvent(string adUnitId, MaxSdkBase.AdInfo adInfo)
        {
            // Loads the next rewarded ad as soon as one is closed, so another is ready to show.
            LoadRewardedAd();
        }

        private void OnRewardedAdFailedToDisplayEvent(string adUnitId, MaxSdkBase.ErrorInfo errorInfo, MaxSdkBase.AdInfo adInfo)
        {
            // A display failure also triggers a fresh load, so the failed ad is replaced.
            LoadRewardedAd();
        }
       
        private void OnAdRevenuePaidEvent(string adUnitId, MaxSdkBase.AdInfo impressionData)
        {
            // Revenue comes from the SDK's impression data, and the currency parameter is fixed as
            // USD.
            var revenue = impressionData.Revenue;
            // Log paid ad, see https://developers.google.com/analytics/devguides/collection/ga4/reference/events?client_type=firebase#paid_ad_impression
            var impressionParameters = new[] {
                new Parameter("ad_platform", "AppLovin"),
                new Parameter("ad_source", impressionData.NetworkName),
                new Parameter("ad_unit_name", impressionData.AdUnitIdentifier),
                new Parameter("ad_format", impressionData.AdFormat),
                new Parameter("value", revenue),
                new Parameter("currency", "USD")
            };

            // Logged under the event name "ad_impression" with the network, ad unit and format of
            // the shown ad.
            FirebaseAnalytics.LogEvent("ad_impression", impressionParameters);
        }

        private void OnApplicationPause(bool isPaused)
        {
            // Only after Init completes: pausing logs "backgrounded" and resuming logs "opened".
            if (_isSDKInitialized == true)
            {
                if(isPaused)
                    MonoSingleton<Core.Analytics.Analytics>.Instance.LogEvent("backgrounded", "app");
                else
                    MonoSingleton<Core.Analytics.Analytics>.Instance.LogEvent("opened", "app");
            }
        }
    }
}
