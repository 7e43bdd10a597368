// The scene as code: the objects the Unity scene would hold, their components and serialized settings.
// Scene.Build creates them (the engine stand-in's SceneFill gives every view its objects); Program runs the player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Configuration;
using Core.Navigation.Managers;
using Core.Sound;
using Features.Gameplay;
using Features.Gameplay.Data;
using Features.GameplayFinalScore;
using Features.GameplayHowToPlay;
using Features.GameplayOnboarding;
using Features.GameplaySettings;
using Features.GameplaySubmit;
using Features.Home;
using Features.Landing;
using Features.Leaderboard;
using Features.Loading;
using IxbeLor.Alert.Popups;
using IxbeLor.Auth.Controllers;
using IxbeLor.Auth.Views;
using IxbeLor.Content;
using IxbeLor.BonusGift.Controllers;
using IxbeLor.BuyToUnlockOffer.Controllers;
using IxbeLor.CashBox.Controllers;
using IxbeLor.Challenges.Controllers;
using IxbeLor.Configuration;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.Core.Timing;
using IxbeLor.Core.UI;
using IxbeLor.CurrencyAnimation.Controllers;
using IxbeLor.DailyReward.Controllers;
using IxbeLor.DailyReward.Managers;
using IxbeLor.DeepLinks.Controllers;
using IxbeLor.DepositingCash.Controllers;
using IxbeLor.DepositWheelOffer.Controllers;
using IxbeLor.EndlessDepositPackages.Controllers;
using IxbeLor.EndlessDepositPackages.UI;
using IxbeLor.EndlessDepositPackages.Views;
using IxbeLor.FollowUs.Controllers;
using IxbeLor.HomeScreen.Controllers;
using IxbeLor.HomeScreen.Gifts.Controllers;
using IxbeLor.HomeScreen.Home.Controllers;
using IxbeLor.HomeScreen.Naviagtion;
using IxbeLor.HomeScreen.Profile.Controllers;
using IxbeLor.HomeScreen.Profile.Views;
using IxbeLor.HomeScreen.Results.Controllers;
using IxbeLor.HomeScreen.Store.Controllers;
using IxbeLor.HomeScreen.Store.Views;
using IxbeLor.HomeScreen.UI;
using IxbeLor.HomeScreen.Views;
using IxbeLor.HowToWin.Controllers;
using IxbeLor.InviteFriends.Controllers;
using IxbeLor.Leaderboard.Controllers;
using IxbeLor.LevelUpBonus.Controllers;
using IxbeLor.LoadingHUD.Controllers;
using IxbeLor.Managers;
using IxbeLor.PausedGameplay.Controllers;
using IxbeLor.Payment.Withdraw;
using IxbeLor.Progression.Controllers;
using IxbeLor.Quests.Controllers;
using IxbeLor.RateUs.Controllers;
using IxbeLor.Stamps.Controllers;
using IxbeLor.Streaks.Controllers;
using IxbeLor.Tournaments.Controllers;
using IxbeLor.TrophyRoyale.Controllers;
using IxbeLor.User.Controllers;
using IxbeLor.VIP.Controllers;
using IxbeLor.WebView.Coontrollers;
using Managers;
using NorriTro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// Scene builds each root object with Add and keeps every root inactive until Build's final
    /// step. Until then, no component on them is woken by Unity before SceneData.Set has filled its
    /// private serialized fields by name. The helpers below only receive components that already
    /// exist and fill their fields in place.
    /// </summary>
    public static class Scene
    {
        /// <summary>The game server's address, set into both services configurations (SOLITAIRE_SERVER_URL overrides it; tests set it).</summary>
        public static string ServerUrl = (Environment.GetEnvironmentVariable("SOLITAIRE_SERVER_URL") ?? "http://localhost:5080").TrimEnd('/');

        // The controllers each nav manager shows (its ShowScreen/ShowPopup/ShowPopupAndWaitResultAsync call sites).
        private static readonly Type[] SdkPopups =
        {
            typeof(AlertPopupController), typeof(BonusCashBoxPopupController), typeof(BonusGiftPopupController),
            typeof(BuyToUnlockOfferPopupController), typeof(ChallengePopupController), typeof(ChooseAvatarPopupController),
            typeof(CollectPrizePopupController), typeof(CreditCardDetailsPopupController), typeof(DailyRewardPopupController),
            typeof(DailyRewardPrizeCollectPopupController), typeof(DeleteAccountPopupController), typeof(DepositCustomPackPopupController),
            typeof(DepositInfoCardPopupController), typeof(DepositInformationPopupController), typeof(DepositInnerInformationPopupController),
            typeof(DepositPayPalPopupController), typeof(DepositWheelOfferPopupController), typeof(DynamicDepositPackPopupController),
            typeof(EditProfilePopupController), typeof(EmailRewardPopupController), typeof(EndlessDepositPopupController),
            typeof(EnteringPromoCodeController), typeof(EntryFeeRefundPopupController), typeof(FollowUsPopupController),
            typeof(ForfeitingStreakBonusPopupController), typeof(HamburgerMenuPopupController), typeof(HelpPopupController),
            typeof(HowToWinPopupController), typeof(InAppModalResultsPopupController), typeof(InviteFriendsCongratsPopupController),
            typeof(InviteFriendsInfoPopupController), typeof(InviteFriendsPopupController), typeof(KeepPlayingOfferPopupController),
            typeof(LeaderboardPopupController), typeof(LevelUpBonusPopupController), typeof(LevelUpPopupController),
            typeof(LoadingHUDController), typeof(NeedMoreFundsPopupController), typeof(NeedMoreTokensPopupController),
            typeof(PausedGameplayPopupController), typeof(PickOneOfferPopupController), typeof(ProgressionMenuPopupController),
            typeof(QuestsFloatingPopupController), typeof(QuestsProgressionPopupController), typeof(RateUsPopupController),
            typeof(RegistrationPopupController), typeof(ScreenTakeoverOfferPopupController), typeof(SettingsDisplayController),
            typeof(SignInPopupController), typeof(SignOutPopupController), typeof(SignUpPopupController),
            typeof(StagedChallengePopupController), typeof(StampsInfoPopupController), typeof(StampsPopupController),
            typeof(StampsRevealPopupController), typeof(StreaksCollectPopupController), typeof(StreaksPopupController),
            typeof(TournamentPlayInfoPopupController), typeof(TournamentReplayInfoPopupController), typeof(TrophyRoyaleBoosterPopupController),
            typeof(TrophyRoyaleBoosterTooltipPopupController), typeof(TrophyRoyaleCollectController), typeof(TrophyRoyaleInactivePopupController),
            typeof(TrophyRoyalePendingPopupController), typeof(TrophyRoyaleRevealPopupController), typeof(VipActivateController),
            typeof(VipBattlePassActivateController), typeof(VipBattlePassController), typeof(VipBattlePassFinishedController),
            typeof(VipBattlePassPrizeCollectPopupController), typeof(VirtualCurrencyInfoPopupController), typeof(WebPopupController),
            typeof(WinnerTipsPopupController), typeof(WithdrawalPopupController)
        };

        /// <summary>
        /// Controllers that only the Solitaire scene registers with the popup nav manager, appended
        /// after SdkPopups.
        /// </summary>
        private static readonly Type[] SolitairePopups = { typeof(SolitaireLeaderboardPopupController), typeof(GameplayWelcomeTournamentOnboardingPopupController) };

        /// <summary>
        /// The currency animation nav manager's controllers, the same in both scenes; CurrencyPaths
        /// later fills the view of the CurrencyAnimationController added here.
        /// </summary>
        private static readonly Type[] CurrencyAnimations =
        {
            typeof(CurrencyAnimationController), typeof(TrophyRoyaleWinPointsAnimationController), typeof(VipBattlePassPointsAnimationController)
        };

        // In HomeScreenTab order: the home screen's scroll pages.
        private static readonly Type[] HomeTabs =
        {
            typeof(StoreController), typeof(ResultsController), typeof(HomeTabController), typeof(GiftsTabController), typeof(ProfileController)
        };

        /// <summary>
        /// The gameplay popup nav manager's controllers. AlertPopupController and
        /// PausedGameplayPopupController are also in SdkPopups, so in the Solitaire scene each gets
        /// a second, separate instance under this manager.
        /// </summary>
        private static readonly Type[] GameplayPopups =
        {
            typeof(AlertPopupController), typeof(GamePlayHowToPlayPopupViewController), typeof(GameplayFinalScorePopupController),
            typeof(GameplaySettingsPopupViewController), typeof(GameplaySubmitPopupController), typeof(PausedGameplayPopupController)
        };

        /// <summary>Creates the scene's objects: "Solitaire" (the game) or "NorriTro" (the SDK's test game).</summary>
        public static void Build(string sceneName)
        {
            // Only the exact name "NorriTro" selects the SDK test game; any other name builds the
            // Solitaire objects.
            bool norriTro = sceneName == "NorriTro";
            // Every root Add creates, in creation order. All searches these roots, and the last
            // step of Build activates each of them.
            List<GameObject> roots = new List<GameObject>();
            // Creates one inactive root named after T that carries a T component, puts the given
            // controllers on children of it, registers them with that component and returns the T.
            T Add<T>(params Type[] controllers) where T : Component
            {
                // A null parent makes the object a scene root. It is created inactive, so nothing
                // on it wakes while Build is still filling fields.
                GameObject go = SceneData.CreateInactive(typeof(T).Name, null, typeof(T));
                roots.Add(go);
                // With an empty controllers array, AddControllers leaves the component's
                // viewControllers field as it was.
                AddControllers(go.GetComponent<T>(), controllers);
                return go.GetComponent<T>();
            }
            // Passes true so inactive children are found, because every root is still inactive
            // while Build runs. The query is lazy, so each enumeration also sees objects added
            // after All was called.
            IEnumerable<T> All<T>() => roots.SelectMany(r => r.GetComponentsInChildren<T>(true));

            // One asset instance serves two purposes: the GameServiceManager gets it, and in the
            // Solitaire scene its CurrentEnvironment picks which game services configuration
            // receives the server address.
            SDKConfigurationObject sdkConfiguration = Resources.Load<SDKConfigurationObject>("SDKConfiguration");
            // Every environment's gateway is pointed at ServerUrl, not just the current one, so
            // whichever environment is selected talks to the same server.
            foreach (object environment in SceneData.Get<IList>(sdkConfiguration.configurationData.ServicesConfiguration, "environments"))
            {
                // The environment and its gatewayConfiguration are reached by field name, because
                // their types are not used directly here.
                SceneData.Set(SceneData.Get<object>(environment, "gatewayConfiguration"), "serverAddressUrl", ServerUrl);
            }
            // The manager receives the configuration after its gateway addresses have been
            // rewritten, so it never sees the asset's own addresses.
            SceneData.Set(Add<GameServiceManager>(), "sdkConfigurationObject", sdkConfiguration);
            // Fully qualified, so that this Analytics component type is the one meant.
            IxbeLor.Core.Analytics.Analytics analytics = Add<IxbeLor.Core.Analytics.Analytics>();
            // Both trackers are components on the analytics object itself, and the list holds them
            // in this order: Segment first, then Firebase.
            SceneData.Set(analytics, "trackers", new List<AnalyticsTracker>
            {
                analytics.gameObject.AddComponent<SegmentAnalyticsTracker>(), analytics.gameObject.AddComponent<FirebaseAnalyticsTracker>()
            });
            // The sound manager's mainMixer is a fresh AudioMixer created here.
            SceneData.Set(Add<SoundManager>(), "mainMixer", new AudioMixer());
            // Audio managers and the time manager take no controllers, so Add only creates their
            // roots.
            Add<AudioPlaybackManager>();
            Add<DailyRewardAudioPlaybackManager>();
            Add<TimeManager>();
            // The blocker's view object starts hidden, so input is not blocked until something
            // shows that view.
            SceneData.Get<GameObject>(Add<ScreenInputBlocker>(), "view").SetActive(false);
            // The screen controllers are registered in the order listed: debug then home for
            // NorriTro; loading, landing and home for Solitaire.
            Add<ScreenNavManager>(norriTro
                ? new[] { typeof(DebugScreenController), typeof(HomeScreenController) }
                : new[] { typeof(SolitaireLoadingScreenController), typeof(SolitaireLandingScreenController), typeof(SolitaireHomeScreenController) });
            // the popups' canvas (the web popup sizes its web view by the canvas' scale factor)
            Add<PopupNavManager>(norriTro ? SdkPopups : SdkPopups.Concat(SolitairePopups).ToArray()).gameObject.AddComponent<Canvas>();
            // The same three animation controllers are used in both scenes.
            Add<CurrencyAnimationNavManager>(CurrencyAnimations);
            // Scene-specific roots are created before the shared home screen, stamps and popup
            // wiring below, all of which search every root.
            if (norriTro)
            {
                // Only the NorriTro scene has the SDK's GameManager and its test gameplay display.
                GameManager gameManager = Add<GameManager>();
                // The display is read from the game manager's own field, so it already exists; it
                // is not created by Add.
                TestGameplayDisplayController display = SceneData.Get<TestGameplayDisplayController>(gameManager, "testGameplayDisplayController");
                // Hidden in the same way as the nav managers' views, until something shows it.
                display.gameObject.SetActive(false);
                // Following the naming rule in Buttons, this creates the children "SubmitButton"
                // and "AddOnePointButton", each calling the method of the same name on the
                // display.
                Buttons(display, "OnSubmitClicked", "OnAddOnePointClicked");
                // First() throws if the DebugScreenController registered above brought no
                // DebugScreenView.
                Buttons(All<DebugScreenView>().First(),
                    "OnSignUpClicked", "OnSignOutClicked", "OnRegisterClicked", "OnRateUsClicked", "OnHomeClicked", "OnCrashAppClicked", "OnApplyClicked", "OnResetClicked");
            }
            else
            {
                // The Solitaire scene's own configuration asset, loaded in the same way as the
                // SDK's.
                SolitaireConfigurationObject solitaireConfiguration = Resources.Load<SolitaireConfigurationObject>("SolitaireConfiguration");
                // Only the services configuration for the SDK's current environment is pointed at
                // ServerUrl here, unlike the loop above, which rewrites every SDK environment.
                SceneData.Set(solitaireConfiguration.configurationData.SolitaireServicesConfiguration.GetConfiguration(sdkConfiguration.configurationData.CurrentEnvironment),
                    "serverAddressUrl", ServerUrl);
                // The game manager receives the Solitaire configuration after its server address
                // has been set.
                SceneData.Set(Add<SolitaireGameManager>(), "solitaireConfigurationObject", solitaireConfiguration);
                Add<SolitaireAudioPlaybackManager>();
                // The gameplay screen controller's view holds the board; Board fills in its
                // placements, layout, timer, onboarding and card faces.
                Board(Add<GameplayScreenNavManager>(typeof(SolitaireGameplayScreenController)).gameObject);
                // Registers the gameplay popup controllers, including the second Alert and Paused
                // instances.
                Add<GameplayPopupNavManager>(GameplayPopups);
            }
            // ToList takes a snapshot of the home screen views, so the children added under them
            // in the loop do not disturb the enumeration.
            foreach (HomeScreenView homeScreen in All<HomeScreenView>().ToList())
            {
                // The content of the swipe controller's scroll rect is the parent that the tab
                // page controllers are created under.
                ScrollSwipeController swipe = SceneData.Get<ScrollSwipeController>(homeScreen, "scrollSwipeController");
                // the Solitaire scene's results tab is the game's own (it adds the welcome tournament's row)
                AddControllers(homeScreen.Navigation, norriTro ? HomeTabs : HomeTabs.Select(tab => tab == typeof(ResultsController) ? typeof(Features.Results.SolitaireResultsController) : tab).ToArray(),
                    swipe.ScrollRect.content);
                // One Canvas per page. Child i of the content is the page AddControllers just
                // created for tab i, so the list follows HomeTabs order; for example, index 2 is
                // HomeTabController's page.
                SceneData.Set(swipe, "tabCanvases", HomeTabs.Select((tab, i) => swipe.ScrollRect.content.GetChild(i).gameObject.AddComponent<Canvas>()).ToList());
                // Every button in the bottom nav, inactive ones included, gets an Animator.
                homeScreen.GetComponentInChildren<BottomNavView>(true).GetComponentsInChildren<Button>(true).ToList().ForEach(tab => tab.gameObject.AddComponent<Animator>());
                // each gifts and results counter on its red dot (the view hides the dot only)
                BottomNavView nav = homeScreen.GetComponentInChildren<BottomNavView>(true);
                // For example, "gifts" moves giftsRedDotCounter under giftsRedDot, so hiding the
                // dot also hides its counter.
                new[] { "gifts", "results" }.ToList().ForEach(dot => Under(nav, dot + "RedDotCounter", dot + "RedDot"));
                // The profile is found under the home screen, inactive included, because
                // ProfileController's page was created in the scroll content above.
                ProfileView profile = homeScreen.GetComponentInChildren<ProfileView>(true);
                // By the naming rule in Buttons, this creates the children RegisterButton,
                // SignInButton, DepositButton and EditProfileButton; the reparenting below finds
                // them by those names.
                Buttons(profile, "OnDepositClicked", "OnRegisterClicked", "OnSignInClicked", "OnEditProfileClicked");
                // the view's own withdrawal button withdraws (greyed out while one is pending); its tooltip's blocker shows with the tooltip
                SceneData.Get<Button>(profile, "withdrawalButton").onClick.AddListener(profile.OnWithdrawClicked);
                // The tooltip blocker starts hidden.
                SceneData.Get<Button>(profile, "withdrawalInfoTooltipBlockerButton").gameObject.SetActive(false);
                // a guest's buttons and a registered user's under the groups the view shows and hides; the transactions in the profile's own list
                new[] { "RegisterButton", "SignInButton" }.ToList().ForEach(button => profile.transform.Find(button).SetParent(SceneData.Get<GameObject>(profile, "guestUserUi").transform, false));
                // transform.Find looks only at direct children by name. The false argument to
                // SetParent keeps each button's local position relative to its new group.
                new[] { "withdrawalButton", "withdrawalInfoButton", "DepositButton", "EditProfileButton" }.ToList().ForEach(button => profile.transform.Find(button).SetParent(SceneData.Get<GameObject>(profile, "registeredUserUi").transform, false));
                // A new child named "scrollRect" carries the profile's ScrollRect, and the view's
                // field is pointed at it.
                SceneData.Set(profile, "scrollRect", Child(profile, "scrollRect").AddComponent<ScrollRect>());
                // The store view is found under this home screen's StoreController page.
                StoreView store = homeScreen.GetComponentInChildren<StoreView>(true);
                // Three packages, from child depositPackage1 to depositPackage3. Each gets four
                // named children carrying its two texts, button and banner, built in the order the
                // list holds them.
                SceneData.Set(store, "depositPackages", Enumerable.Range(1, 3).Select(i => Child(store, "depositPackage" + i)).Select(package => new StoreView.DepositPackage
                {
                    depositAmountText = Child(package.transform, "depositAmountText").AddComponent<TMPro.TextMeshProUGUI>(),
                    bonusAmountText = Child(package.transform, "bonusAmountText").AddComponent<TMPro.TextMeshProUGUI>(),
                    depositButton = Child(package.transform, "depositButton").AddComponent<Button>(),
                    banner = Child(package.transform, "banner").AddComponent<Image>()
                }).ToList());
                // HomeLists reads the navigation's viewControllers, so it must run after
                // AddControllers has registered the tabs.
                HomeLists(homeScreen);
            }
            // a stamps card starts with its first stamp slot and adds the rest from its stamp prefab
            All<IxbeLor.Stamps.UI.StampsView>().ToList().ForEach(card =>
            {
                // Only the first stamp slot is created here. The prefab object gets a StampItem as
                // well, so slots made from it carry the component.
                Child(SceneData.Get<GameObject>(card, "stampsContent").transform, "stampItem").AddComponent<IxbeLor.Stamps.UI.StampItem>();
                // The stamp prefab is the view's own field, so it already exists and only needs
                // the component.
                SceneData.Get<GameObject>(card, "stampPrefab").AddComponent<IxbeLor.Stamps.UI.StampItem>();
            });
            // the stamp popup's content fades in after the stamp: its text and action button show
            All<IxbeLor.Stamps.Views.StampsPopupView>().ToList().ForEach(popup =>
            {
                // One clip per popup, built in code.
                AnimationClip fadeIn = new AnimationClip();
                // Each curve sets m_IsActive to 1 at time 0 on a child path relative to the
                // Animation's object, so "infoText" and "actionButton" are active from the clip's
                // first frame.
                new[] { "infoText", "actionButton" }.ToList().ForEach(path => fadeIn.SetCurve(path, typeof(GameObject), "m_IsActive", new AnimationCurve(new Keyframe(0f, 1f))));
                // The Animation component sits on the popup's own object, so the clip's paths
                // resolve against the popup's children.
                Animation content = popup.gameObject.AddComponent<Animation>();
                // The clip is registered under the name "FadeIn".
                content.AddClip(fadeIn, "FadeIn");
                // The view's contentAnimation field points at this Animation.
                SceneData.Set(popup, "contentAnimation", content);
            });
            // Takes the roots list directly because it searches the roots itself instead of using
            // the local All.
            TournamentPopups(roots);
            // the rate-us popup's five stars
            All<IxbeLor.RateUs.Views.RateUsPopupView>().ToList().ForEach(rateUs => SceneData.Set(rateUs, "stars", Enumerable.Range(1, 5)
                .Select(i => Child(SceneData.Get<GameObject>(rateUs, "starsPopup").transform, "star" + i).AddComponent<IxbeLor.RateUs.UI.StarElement>()).ToArray()));
            // the help popup's ticket categories (the ticket's subject)
            All<HelpPopupView>().ToList().ForEach(help => SceneData.Get<TMPro.TMP_Dropdown>(help, "categoryDropdown")
                .AddOptions(new List<string> { "Account", "Payments and withdrawals", "Tournaments", "Other" }));
            // Elements creates six day entries on children "days 1" to "days 6", filling each
            // entry's reference fields.
            Elements(All<IxbeLor.DailyReward.Views.DailyRewardPopupView>().First(), "days", 6);
            // the progressive track's prize boxes (the track's first day is its start, each later day a box) and the prize popup's box pictures
            Elements(All<IxbeLor.DailyReward.Views.DailyRewardPopupView>().First(), "streakPrizes", 4);
            // Each field gets four blank sprites; for example, prizesOpenedSprites holds
            // prizesOpenedSprites1 to prizesOpenedSprites4.
            All<DailyRewardPrizeCollectPopupView>().ToList().ForEach(prize => new[] { "prizesOpenedSprites", "prizesClosedSprites" }.ToList()
                .ForEach(field => SceneData.Set(prize, field, Enumerable.Range(1, 4).Select(i => Sprite.Blank(field + i)).ToArray())));
            // This view comes from the CurrencyAnimationController registered with the currency
            // animation nav manager, so First() finds it in both scenes.
            CurrencyPaths(All<IxbeLor.CurrencyAnimation.Views.CurrencyAnimationView>().First());
            // the trophy royale inactive popup's three prize rows
            All<IxbeLor.TrophyRoyale.Views.TrophyRoyaleInactivePopupView>().ToList().ForEach(inactive => SceneData.Set(inactive, "trophyRoyaleItems",
                Enumerable.Range(1, 3).Select(i => Child(inactive, "trophyRoyaleItem" + i).AddComponent<IxbeLor.TrophyRoyale.UI.TrophyRoyaleItem>()).ToArray()));
            // the trophy royale rows' and prize popup's text colours: white, gold, silver, bronze
            All<IxbeLor.TrophyRoyale.UI.TrophyRoyaleItem>().Concat(SceneFill.PrefabRoot.GetComponentsInChildren<IxbeLor.TrophyRoyale.UI.TrophyRoyaleItem>(true)).ToList().ForEach(item => SceneData.Set(item, "textColours", Gradients(4)));
            // The collect view picks its colour by index in the same way, so it gets four
            // gradients.
            All<IxbeLor.TrophyRoyale.Views.TrophyRoyaleCollectView>().ToList().ForEach(collect => SceneData.Set(collect, "textColours", Gradients(4)));
            // The first avatar popup view, from ChooseAvatarPopupController in SdkPopups.
            ChooseAvatarPopupView chooseAvatar = All<ChooseAvatarPopupView>().First();
            // One Button per avatar element in the AvatarImages resource, each on a child named
            // after the avatar's Name and kept in the resource's order.
            List<Button> avatars = Resources.Load<AvatarImagesContainer>("AvatarImages").AvatarElements
                .Select(avatar => Child(chooseAvatar, avatar.Name).AddComponent<Button>()).ToList();
            // Both lists follow the same order, so button i and border i belong to the same
            // avatar.
            SceneData.Set(chooseAvatar, "avatarsButton", avatars);
            // Each border is a child named "border" under its avatar's button.
            SceneData.Set(chooseAvatar, "avatarsBorder", avatars.Select(avatar => Child(avatar, "border")).ToList());
            // The first endless deposit popup view.
            EndlessDepositPopupView endless = All<EndlessDepositPopupView>().First();
            // Four pack items on children package1 to package4.
            SceneData.Set(endless, "endlessDepositPackages", Enumerable.Range(1, 4).Select(i => Child(endless, "package" + i).AddComponent<EndlessDepositPackitem>()).ToArray());
            // the offers' pack slots; a buy-to-unlock pack shows one reward row per reward type; the deposit wheel's sections and their colours
            Elements(All<IxbeLor.DepositingCash.Views.PickOneOfferPopupView>().First(), "pickOneOfferViews", 3);
            // Three slots, on children "keepPlayingOfferViews 1" to "keepPlayingOfferViews 3".
            Elements(All<IxbeLor.DepositingCash.Views.KeepPlayingOfferPopupView>().First(), "keepPlayingOfferViews", 3);
            // Held as Component because only its fields are accessed by name.
            Component buyToUnlock = All<IxbeLor.BuyToUnlockOffer.Views.BuyToUnlockOfferPopupView>().First();
            // Three pack items on children package1 to package4's first three names, package1 to
            // package3.
            SceneData.Set(buyToUnlock, "items", Enumerable.Range(1, 3).Select(i => Child(buyToUnlock, "package" + i).AddComponent<IxbeLor.BuyToUnlockOffer.UI.BuyToUnlockPackItem>()).ToList());
            // The items list set just above is read back, and each pack gets four reward rows.
            SceneData.Get<List<IxbeLor.BuyToUnlockOffer.UI.BuyToUnlockPackItem>>(buyToUnlock, "items").ForEach(item => Elements(item, "rewards", 4,
                (reward, i) => SceneData.Set(reward, "rewardType", (IxbeLor.Tournaments.Data.RewardType)(i + 1))));
            // Also held as Component, with its parts reached by field name.
            Component wheel = All<IxbeLor.DepositWheelOffer.Views.DepositWheelOfferPopupView>().First();
            // Four wheel sections, on children "items 1" to "items 4".
            Elements(wheel, "items", 4);
            // A single curve from (0, 0) to (1, 1) for the spinning part.
            SceneData.Set(SceneData.Get<Component>(wheel, "spinningPart"), "animationCurves", new List<AnimationCurve> { new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)) });
            // Every value of the section colour enum, in the order Enum.GetValues returns them.
            Array colours = Enum.GetValues(typeof(IxbeLor.DepositingCash.Data.DepositWheelSectionColor));
            // One colour entry per enum value: entry i gets value i, so the count always matches
            // the enum.
            Elements(wheel, "colors", colours.Length, (colour, i) => SceneData.Set(colour, "prizeColor", colours.GetValue(i)));
            // the deposit information's terms text holds the link, so its clickable sits on that text
            Component depositInformation = All<IxbeLor.DepositingCash.Views.DepositInformationPopupView>().First();
            // DestroyImmediate removes the separate clickable text object at once, so later
            // searches for components no longer find it.
            UnityEngine.Object.DestroyImmediate(SceneData.Get<Component>(depositInformation, "termsAndConditionsClickableText").gameObject);
            // The link component goes onto the terms text's own object, and the field is pointed
            // at the new component.
            SceneData.Set(depositInformation, "termsAndConditionsClickableText", SceneData.Get<Component>(depositInformation, "termsAndConditionsText").gameObject.AddComponent<IxbeLor.Core.UI.ClickableLinkTextMeshPro>());
            // the challenge popups' progress bars fill in a second along the plain linear curve
            All<IxbeLor.Challenges.Views.ChallengePopupView>().Cast<Component>().Concat(All<IxbeLor.Challenges.Views.StagedChallengePopupView>()).ToList().ForEach(challenge => SceneData.Set(SceneData.Set(challenge, "progressCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f)), "progressAnimationTime", 1f));
            // the email reward popup's rows, one per reward type (cash, tokens, bonus cash, xp)
            Elements(All<IxbeLor.DeepLinks.Views.EmailRewardPopupView>().First(), "rewardsUI", 4, (reward, i) => SceneData.Set(reward, "rewardType", (IxbeLor.Tournaments.Data.RewardType)(i + 1)));
            // the points that fly from a finished tournament to the trophy royale icon (its target) and to the battle pass keys bar
            IxbeLor.TrophyRoyale.Views.TrophyRoyaleWinPointsAnimationView trophyPoints = All<IxbeLor.TrophyRoyale.Views.TrophyRoyaleWinPointsAnimationView>().First();
            // Eight flying points, on children winPoint1 to winPoint8.
            SceneData.Set(trophyPoints, "winPoints", Enumerable.Range(1, 8).Select(i => Child(trophyPoints, "winPoint" + i).AddComponent<IxbeLor.TrophyRoyale.UI.TrophyRoyaleWinPoint>()).ToList());
            // The first TrophyRoyaleFloatingView is set as the step that applies the points when
            // they land.
            SceneData.Set(trophyPoints, "applyStepController", All<IxbeLor.TrophyRoyale.UI.TrophyRoyaleFloatingView>().First());
            // the trophy royale icon's state buttons sit in their state objects, which the icon's reset hides
            All<IxbeLor.TrophyRoyale.UI.TrophyRoyaleFloatingView>().ToList().ForEach(icon => new[] { "lockedState", "unlockedState" }.ToList()
                .ForEach(state => Under(icon, state + "Button", state)));
            // The VIP battle pass counterpart of the trophy points, built the same way.
            IxbeLor.VIP.Views.VipBattlePassPointsAnimationView keys = All<IxbeLor.VIP.Views.VipBattlePassPointsAnimationView>().First();
            // Eight battle pass points, on children winPoint1 to winPoint8.
            SceneData.Set(keys, "winPoints", Enumerable.Range(1, 8).Select(i => Child(keys, "winPoint" + i).AddComponent<IxbeLor.VIP.UI.VipBattlePassWinPoint>()).ToList());
            // each floating icon's "new today" dot: the popup it stands for, one dot per offer, quest or challenge id
            var dots = new Dictionary<Type, IxbeLor.RemoteSettings.AppLaunchPopupOrdering.AppLaunchPopupType>
            {
                [typeof(IxbeLor.LevelUpBonus.UI.LevelUpBonusFloatingView)] = IxbeLor.RemoteSettings.AppLaunchPopupOrdering.AppLaunchPopupType.LevelUpBonusMetagame,
                [typeof(IxbeLor.Features.DepositWheelOffer.UI.DepositWheelOfferFloatingView)] = IxbeLor.RemoteSettings.AppLaunchPopupOrdering.AppLaunchPopupType.DepositWheelOffer,
                [typeof(IxbeLor.Quests.UI.QuestsFloatingView)] = IxbeLor.RemoteSettings.AppLaunchPopupOrdering.AppLaunchPopupType.Quests,
                [typeof(IxbeLor.VIP.UI.VipBattlePassFloatingView)] = IxbeLor.RemoteSettings.AppLaunchPopupOrdering.AppLaunchPopupType.VipBattlePass,
                [typeof(IxbeLor.Streaks.UI.StreaksFloatingView)] = IxbeLor.RemoteSettings.AppLaunchPopupOrdering.AppLaunchPopupType.StreakBonus,
                [typeof(IxbeLor.BuyToUnlockOffer.UI.BuyToUnlockFloating)] = IxbeLor.RemoteSettings.AppLaunchPopupOrdering.AppLaunchPopupType.BuyToUnlockOffer,
                [typeof(IxbeLor.EndlessDepositPackages.UI.EndlessDepositFloating)] = IxbeLor.RemoteSettings.AppLaunchPopupOrdering.AppLaunchPopupType.EndlessPack,
                [typeof(IxbeLor.HomeScreen.Home.UI.DynamicChallengeFloatingView)] = IxbeLor.RemoteSettings.AppLaunchPopupOrdering.AppLaunchPopupType.Challenges,
                [typeof(IxbeLor.HomeScreen.Home.UI.DynamicDepositFloatingView)] = IxbeLor.RemoteSettings.AppLaunchPopupOrdering.AppLaunchPopupType.DynamicDepositPackages
            };
            // Searches the roots and the prefab root. The match uses each component's exact
            // runtime type, so a subclass of a listed view gets no dot settings. ToList snapshots
            // the matches before the loop.
            foreach (MonoBehaviour floating in All<MonoBehaviour>().Concat(SceneFill.PrefabRoot.GetComponentsInChildren<MonoBehaviour>(true)).Where(f => dots.ContainsKey(f.GetType())).ToList())
            {
                // The first notification view anywhere in the floating view's hierarchy, inactive
                // included.
                IxbeLor.RemoteSettings.AppLaunchPopupOrdering.AppLaunchFloatingNotificationView dot =
                    floating.GetComponentInChildren<IxbeLor.RemoteSettings.AppLaunchPopupOrdering.AppLaunchFloatingNotificationView>(true);
                // The popup type comes from the dictionary entry for the floating view's exact
                // type.
                SceneData.Set(dot, "notificationType", dots[floating.GetType()]);
                // Set to true on every dot, per the comment above: one dot per offer, quest or
                // challenge id.
                SceneData.Set(dot, "uniqueIdRequired", true);
            }
            // Activated in creation order. Each root's components are woken only now, after every
            // field above has been set.
            roots.ForEach(r => r.SetActive(true));
        }

        /// <summary>The top bar's balances (cash, tokens) and the tab lists: each list its own scroll rect, its items made from prefabs with their sprites and colours.</summary>
        private static void HomeLists(HomeScreenView homeScreen)
        {
            // the tab pages stay active side by side in the scroll content (HomeScreenTabNavView never hides them)
            SceneData.Get<List<BaseViewController>>(homeScreen.Navigation, "viewControllers").ForEach(tab => SceneData.Get<Component>(tab, "view").gameObject.SetActive(true));
            // ... a screen's width apart (the content's horizontal layout), so a swipe goes from one page to the next
            // (the swipe controller and its scroll rect on one object, as in the prefab, so both get the page drags)
            ScrollSwipeController swipe = SceneData.Get<ScrollSwipeController>(homeScreen, "scrollSwipeController");
            // A new ScrollRect is added on the swipe controller's own object and takes over the
            // existing content.
            ScrollRect pagesRect = swipe.gameObject.AddComponent<ScrollRect>();
            pagesRect.content = swipe.ScrollRect.content;
            // The old ScrollRect is destroyed at once, and the swipe controller's scrollRect field
            // is then pointed at the new one.
            UnityEngine.Object.DestroyImmediate(swipe.ScrollRect);
            SceneData.Set(swipe, "scrollRect", pagesRect);
            Transform pages = pagesRect.content;
            // Example: with the five pages, page i sits at x = i × 1080, so page 3 (the gifts tab)
            // is at 3240.
            for (int i = 0; i < pages.childCount; i++)
            {
                pages.GetChild(i).localPosition = new Vector3(i * 1080f, 0f, 0f);
            }
            // The top bar is found under the home screen, inactive included.
            TopBarView topBar = homeScreen.GetComponentInChildren<TopBarView>(true);
            // Each balance is told which currency it shows: virtualCurrencyBalance shows
            // VirtualCurrency and cashBalance shows Cash.
            SceneData.Set(SceneData.Get<Component>(topBar, "virtualCurrencyBalance"), "balanceType", IxbeLor.UserWallet.Data.CurrencyType.VirtualCurrency);
            SceneData.Set(SceneData.Get<Component>(topBar, "cashBalance"), "balanceType", IxbeLor.UserWallet.Data.CurrencyType.Cash);
            // Creates an inactive prefab object under SceneFill.PrefabRoot with one T component,
            // then sets the T's fields by name from the given pairs.
            GameObject Prefab<T>(params (string field, object value)[] fields) where T : Component
            {
                // Created inactive, so the prefab's own components do not wake.
                GameObject prefab = SceneData.CreateInactive(typeof(T).Name, SceneFill.PrefabRoot.transform, typeof(T));
                fields.ToList().ForEach(f => SceneData.Set(prefab.GetComponent<T>(), f.field, f.value));
                return prefab;
            }
            // Every dynamic list under the home screen, inactive included. Each list makes its own
            // pair of prefabs, so two lists add four prefab objects.
            foreach (IxbeLor.Core.UI.DynamicVerticalScrollRect.DynamicVerticalScrollRect list in homeScreen.GetComponentsInChildren<IxbeLor.Core.UI.DynamicVerticalScrollRect.DynamicVerticalScrollRect>(true))
            {
                // Each list's scroll rect is a new child named "scrollRect".
                SceneData.Set(list, "scrollRect", Child(list, "scrollRect").AddComponent<ScrollRect>());
                // The prefab list holds the tournament item first and the result row second. The
                // tournament item gets two button sprites ("play", "play cash") and two prize pool
                // gradients; the result row gets four text gradients.
                SceneData.Set(list, "itemPrefabs", new List<GameObject>
                {
                    Prefab<IxbeLor.HomeScreen.Home.UI.TournamentItemController>(("buttonSprites", new List<Sprite> { Sprite.Blank("play"), Sprite.Blank("play cash") }),
                        ("prizePoolColors", Gradients(2).ToList())),
                    Prefab<IxbeLor.HomeScreen.Results.UI.ResultElement>(("textColours", Gradients(4)))
                });
            }
            // a result row's leaderboard button calls its own row (the prefab's onClick)
            SceneFill.PrefabRoot.GetComponentsInChildren<IxbeLor.HomeScreen.Results.UI.ResultElement>(true).ToList()
                .ForEach(row => PrefabOnClick.Wire(SceneData.Get<Button>(row, "leaderboardButton"), row, "OnLeaderboardButtonClicked"));
            // a card's trophy royale booster icon sorts itself above the list on its own canvas while its tooltip shows
            SceneFill.PrefabRoot.GetComponentsInChildren<IxbeLor.TrophyRoyale.UI.TrophyRoyaleBoosterIcon>(true).ToList().ForEach(icon => icon.gameObject.AddComponent<Canvas>());
        }

        /// <summary>Text colour gradients for a view that picks one by index (their colours are not drawn).</summary>
        private static TMPro.TMP_ColorGradient[] Gradients(int count) => Enumerable.Range(0, count).Select(i => ScriptableObject.CreateInstance<TMPro.TMP_ColorGradient>()).ToArray();

        /// <summary>A list of [Serializable] elements the view indexes: each element's references are children of "field N", named after them.</summary>
        private static void Elements(Component owner, string field, int count, Action<object, int> values = null)
        {
            // The field must already hold a list whose type has a generic argument, such as
            // List<T>; that argument is the element type created below.
            IList list = SceneData.Get<IList>(owner, field);
            // The element type is read from the list's own runtime type.
            Type type = list.GetType().GetGenericArguments()[0];
            // count elements are appended, numbered from 1 in the child names.
            for (int i = 0; i < count; i++)
            {
                // Activator.CreateInstance needs the element type to have a parameterless
                // constructor.
                object element = Activator.CreateInstance(type);
                // For example, "days" with i = 0 gives the child "days 1".
                GameObject parent = Child(owner, field + " " + (i + 1));
                // Follows Unity's serialization rule: public fields or [SerializeField] ones.
                // Value-type fields such as ints, enums and structs are skipped and keep their
                // defaults, so only references are filled here.
                foreach (System.Reflection.FieldInfo f in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                             .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.FieldType.IsValueType))
                {
                    // A Sprite field gets a blank sprite named after the field and no child
                    // object.
                    if (f.FieldType == typeof(Sprite))
                    {
                        f.SetValue(element, Sprite.Blank(f.Name));
                        continue;
                    }
                    // Every other reference field gets a child of "field N" named after the field.
                    GameObject go = Child(parent.transform, f.Name);
                    // A GameObject field takes the child itself; any other type gets a component
                    // of that type added to the child.
                    f.SetValue(element, f.FieldType == typeof(GameObject) ? go : go.AddComponent(f.FieldType));
                }
                // values runs after the references are filled and before the element joins the
                // list. Callers use it to set value fields such as rewardType, from index i.
                values?.Invoke(element, i);
                // Appended, so any elements already in the list stay in front of the new ones.
                list.Add(element);
            }
        }

        /// <summary>The currency animation's paths and items, in CurrencyAnimationType order (cash, tokens, xp, quest points).</summary>
        private static void CurrencyPaths(IxbeLor.CurrencyAnimation.Views.CurrencyAnimationView view)
        {
            // One apply step per CurrencyAnimationType: two balances, an xp progression value and
            // the quest progress bar.
            Type[] steps =
            {
                typeof(IxbeLor.Core.UI.CurrencyBalanceController), typeof(IxbeLor.Core.UI.CurrencyBalanceController),
                typeof(IxbeLor.Core.UI.ProgressionValueAnimationController), typeof(IxbeLor.Quests.UI.QuestsProgressBarView)
            };
            // Four CurrencyItemView children, "currencyItem 0" to "currencyItem 3", numbered from
            // 0, unlike in Elements.
            SceneData.Set(view, "currencyItems", steps.Select((step, i) => Child(view, "currencyItem " + i).AddComponent<IxbeLor.CurrencyAnimation.UI.CurrencyItemView>()).ToArray());
            // One path entry per step, in the same order as the items.
            SceneData.Set(view, "animationsData", steps.Select((step, i) =>
            {
                // Each path's holder carries its apply step, its particle parent and its icons.
                GameObject holder = Child(view, "animationData " + i);
                // The apply step component for path i is the i-th type in steps.
                Component apply = holder.AddComponent(step);
                // Only the two balance controllers take a currency: index 0 gets Cash and index 1
                // gets VirtualCurrency.
                if (i < 2)
                {
                    SceneData.Set(apply, "balanceType", i == 0 ? IxbeLor.UserWallet.Data.CurrencyType.Cash : IxbeLor.UserWallet.Data.CurrencyType.VirtualCurrency);
                }
                // A plain data object, created with new rather than as a component.
                IxbeLor.CurrencyAnimation.Views.CurrencyPathAnimationData data = new IxbeLor.CurrencyAnimation.Views.CurrencyPathAnimationData();
                // The path applies its result through the component on the holder.
                SceneData.Set(data, "applyStepController", apply);
                // Particles are parented to the holder's RectTransform.
                SceneData.Set(data, "particlesParent", holder.GetComponent<RectTransform>());
                // Five icon images per path, "icon 0" to "icon 4", under the holder.
                SceneData.Set(data, "icons", Enumerable.Range(0, 5).Select(n => Child(holder.transform, "icon " + n).AddComponent<Image>()).ToArray());
                return data;
            }).ToArray());
        }

        /// <summary>
        /// Creates a named child under parent's transform and returns it.
        /// </summary>
        private static GameObject Child(Component parent, string name)
        {
            // A GameObject made this way is active itself; whether it shows depends on its
            // parents.
            GameObject go = new GameObject(name);
            // Passing false keeps the new object's local values instead of keeping its world
            // position.
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>The nav manager's controllers, each on its own object with its view (hidden until shown).</summary>
        private static void AddControllers(Component navManager, Type[] controllers, Transform parent = null)
        {
            // Each controller gets its own child, named after its type, under parent when one is
            // given (the home tabs go into the scroll content) and otherwise under the nav
            // manager.
            List<BaseViewController> list = controllers.Select(type =>
            {
                // The cast assumes every listed type derives from BaseViewController.
                BaseViewController controller = (BaseViewController)Child(parent ?? navManager.transform, type.Name).AddComponent(type);
                // The view is read from the controller's own field and hidden.
                SceneData.Get<Component>(controller, "view").gameObject.SetActive(false);
                return controller;
            }).ToList();
            // An empty list leaves viewControllers as it was; for example, Add<TimeManager>()
            // passes no controllers.
            if (list.Count > 0)
            {
                // The list keeps the order of the controllers array.
                SceneData.Set(navManager, "viewControllers", list);
            }
        }

        /// <summary>The board's card placements (4 foundations, the deck, 3 hands, 7 columns) and the card's faces, named "Ace of Hearts".</summary>
        private static void Board(GameObject gameplay)
        {
            // The three board parts are found under the gameplay screen, inactive included.
            FoundationView foundations = gameplay.GetComponentInChildren<FoundationView>(true);
            DeckView deck = gameplay.GetComponentInChildren<DeckView>(true);
            ColumnsView columns = gameplay.GetComponentInChildren<ColumnsView>(true);
            // first + i steps through consecutive enum values, so Column_1 with a count of 7 gives
            // Column_1 and the next six values. Each placement's child is named after its enum
            // value.
            CardPlacementView[] Placements(Component owner, CardPlacementType first, int count) => Enumerable.Range(0, count)
                .Select(i => Placement(Child(owner, (first + i).ToString()).AddComponent<CardPlacementView>(), first + i)).ToArray();
            // Four foundation placements.
            SceneData.Set(foundations, "foundationCardPlacements", Placements(foundations, CardPlacementType.Foundation_1, 4));
            // Three hand placements.
            SceneData.Set(deck, "handCardPlacements", Placements(deck, CardPlacementType.Hand_1, 3));
            // The deck's placement already exists as a field, so only its type and sprites are
            // set.
            CardPlacementView deckPlacement = Placement(SceneData.Get<CardPlacementView>(deck, "deckCardPlacement"), CardPlacementType.Deck);
            // Seven column placements.
            SceneData.Set(columns, "columnCardPlacements", Placements(columns, CardPlacementType.Column_1, 7));
            // the layout: foundations in the top row, the hands and the deck at its right, the seven columns below; cards 100 x 140
            void Lay(Component view, float x, float y, float width, float height)
            {
                // The cast throws unless the view's transform is a RectTransform.
                RectTransform rect = (RectTransform)view.transform;
                // Each view's own rectTransform field points at the same transform that is laid
                // out here.
                SceneData.Set(view, "rectTransform", rect);
                // The position is local, relative to the view's parent.
                rect.localPosition = new Vector3(x, y, 0f);
                rect.sizeDelta = new Vector2(width, height);
            }
            // The foundations and the deck share the top row's origin; their placements spread
            // sideways inside it.
            Lay(foundations, 0f, 0f, 1000f, 160f);
            Lay(deck, 0f, 0f, 1000f, 160f);
            // The columns sit 700 below the top row.
            Lay(columns, 0f, -700f, 1000f, 1000f);
            // The foundations sit at x = -420 + 120 × i, that is -420, -300, -180 and -60, leaving
            // 20 between 100-wide cards.
            foundations.FoundationCardPlacements.Select((placement, i) => (placement, i)).ToList().ForEach(p => Lay(p.placement, -420f + 120f * p.i, 0f, 100f, 140f));
            // The hands sit at 120, 150 and 180, so each 100-wide hand card overlaps the one
            // before it by 70.
            SceneData.Get<CardPlacementView[]>(deck, "handCardPlacements").Select((placement, i) => (placement, i)).ToList().ForEach(p => Lay(p.placement, 120f + 30f * p.i, 0f, 100f, 140f));
            // The deck is at the row's right, at x = 420.
            Lay(deckPlacement, 420f, 0f, 100f, 140f);
            // The columns run from -360 to 360 (i = 6 gives -360 + 720), at y = 500 inside the
            // columns view.
            columns.ColumnCardPlacements.Select((placement, i) => (placement, i)).ToList().ForEach(p => Lay(p.placement, -360f + 120f * p.i, 500f, 100f, 140f));
            // The card prefab gets the same 100 × 140 size as the placements.
            Lay(SceneData.Get<CardView>(deckPlacement, "cardViewPrefab"), 0f, 0f, 100f, 140f);
            // The screen view holds the timer, the onboarding and their texts.
            SolitaireGameplayScreenView screen = gameplay.GetComponentInChildren<SolitaireGameplayScreenView>(true);
            // the game's timer text is the one its TimerView counts down in (m:ss, as the view first writes it)
            IxbeLor.Core.UI.TimerView timer = SceneData.Get<IxbeLor.Core.UI.TimerView>(screen, "timerView");
            // The timer's own text object is removed at once before the timer is pointed at the
            // screen's text.
            UnityEngine.Object.DestroyImmediate(SceneData.Get<TMPro.TextMeshProUGUI>(timer, "timerText").gameObject);
            // The timer now writes into the screen's timerText.
            SceneData.Set(timer, "timerText", SceneData.Get<TMPro.TextMeshProUGUI>(screen, "timerText"));
            // Together with the format below, hours are not shown.
            SceneData.Set(timer, "isShowZeroHours", false);
            // In a TimeSpan custom format the colon must be escaped; 90 seconds shows as "1:30".
            SceneData.Set(timer, "timerFormat", @"m\:ss");
            // All onboarding steps and the skip button are moved under this one object.
            GameObject onboarding = SceneData.Get<GameObject>(screen, "onboardingGO");
            // The six steps are read from the fields onboardingGOStep1 to onboardingGOStep6.
            foreach (GameObject step in Enumerable.Range(1, 6).Select(i => SceneData.Get<GameObject>(screen, "onboardingGOStep" + i)))
            {
                // false keeps each step's local layout under its new parent.
                step.transform.SetParent(onboarding.transform, false);
                // Each step starts hidden.
                step.SetActive(false);
            }
            // The skip button hides and shows together with the onboarding group.
            SceneData.Get<Button>(screen, "onboardingSkipButton").transform.SetParent(onboarding.transform, false);
            // Hiding the group hides every step and the skip button with it.
            onboarding.SetActive(false);
            // The board view whose card speed and end animation settings follow.
            BoardView board = gameplay.GetComponentInChildren<BoardView>(true);
            // All four card speed multipliers are set to 4.
            foreach (string speed in new[] { "fromDeckToHandCardSpeedMultiplier", "autoResolveCardSpeedMultiplier", "startAnimationCardSpeedMultiplier", "onClickCardSpeedMultiplier" })
            {
                SceneData.Set(board, speed, 4f);
            }
            // Four crown sprites, crown1 to crown4, for the end animation.
            SceneData.Set(board, "endAnimationCrownSprites", Enumerable.Range(1, 4).Select(i => Sprite.Blank("crown" + i)).ToArray());
            // One CardSpriteData per CardType, in the order Enum.GetValues returns them.
            SceneData.Set(SceneData.Get<CardView>(deckPlacement, "cardViewPrefab"), "cardFrontImageSprites", Enum.GetValues<CardType>().Select(type =>
            {
                // Each suit's faces are grouped under its type.
                CardSpriteData faces = new CardSpriteData();
                SceneData.Set(faces, "type", type);
                // One sprite per CardValue, named "<value> of <type>", as in "Ace of Hearts".
                SceneData.Set(faces, "cardFrontImageSprites", Enum.GetValues<CardValue>().Select(value => Sprite.Blank(value + " of " + type)).ToArray());
                // A 2 × 2 texture per value, so the textures are indexed like the sprites.
                SceneData.Set(faces, "cardFrontImageTextures", Enum.GetValues<CardValue>().Select(value => new Texture2D(2, 2)).ToArray());
                return faces;
            }).ToArray());
        }

        /// <summary>The tournament info popup's three podium prizes and colours; the four How to play pages; the game's leaderboard view and the rows' rank colours.</summary>
        private static void TournamentPopups(List<GameObject> roots)
        {
            // TournamentPlayInfoPopupController is in SdkPopups, so First() finds its view in both
            // scenes.
            IxbeLor.Tournaments.Views.TournamentPlayInfoPopupView playInfo = roots.SelectMany(r => r.GetComponentsInChildren<IxbeLor.Tournaments.Views.TournamentPlayInfoPopupView>(true)).First();
            // The amount texts are listed in podium order (first, second, third), each on an
            // "amountText" child of its place object.
            SceneData.Set(playInfo, "amountsText", new[] { "firstPlace", "secondPlace", "thirdPlace" }
                .Select(place => Child(SceneData.Get<GameObject>(playInfo, place).transform, "amountText").AddComponent<TMPro.TextMeshProUGUI>()).ToList());
            // Two gradients for the amount colours.
            SceneData.Set(playInfo, "colorsForAmounts", Gradients(2).ToList());
            // Two play button sprites, in order: green, then yellow.
            SceneData.Set(playInfo, "playButtonSprites", new List<Sprite> { Sprite.Blank("greenButton"), Sprite.Blank("yellowButton") });
            // Every How to play view under the roots, inactive included.
            foreach (GamePlayHowToPlayPopupView howToPlay in roots.SelectMany(r => r.GetComponentsInChildren<GamePlayHowToPlayPopupView>(true)))
            {
                // Four pages, step1 to step4, in order.
                SceneData.Set(howToPlay, "stepGameObjects", Enumerable.Range(1, 4).Select(i => Child(howToPlay, "step" + i)).ToList());
            }
            // Only the Solitaire scene registers this controller, so in NorriTro the loop does
            // nothing.
            foreach (SolitaireLeaderboardPopupController leaderboard in roots.SelectMany(r => r.GetComponentsInChildren<SolitaireLeaderboardPopupController>(true)))
            {
                // The view that came with the controller, saved so that it can be removed.
                Component baseView = SceneData.Get<Component>(leaderboard, "view");
                // A new inactive child named "view" carries the game's leaderboard view.
                SolitaireLeaderboardPopupView view = SceneData.CreateInactive("view", leaderboard.transform, typeof(SolitaireLeaderboardPopupView)).GetComponent<SolitaireLeaderboardPopupView>();
                // The controller's field is pointed at the new view before the old one is
                // destroyed.
                SceneData.Set(leaderboard, "view", view);
                // DestroyImmediate removes the old view's object at once, so later searches do not
                // find it.
                UnityEngine.Object.DestroyImmediate(baseView.gameObject);
                // Following the comment below, the prize pool text goes under its prize pool
                // group.
                Under(view, "prizePoolAmountText", "prizePool");
            }
            // each leaderboard's entry fee text under its entry fee, as the prize pool's above
            foreach (IxbeLor.Leaderboard.Views.LeaderboardPopupView board in roots.SelectMany(r => r.GetComponentsInChildren<IxbeLor.Leaderboard.Views.LeaderboardPopupView>(true)))
            {
                // Done for every leaderboard popup view under the roots, inactive included.
                Under(board, "entryFeeText", "entryFee");
            }
            // PrefabRoot is appended, so rows in prefabs get their gradients as well.
            foreach (IxbeLor.Leaderboard.UI.LeaderboardItem item in roots.Append(SceneFill.PrefabRoot).SelectMany(r => r.GetComponentsInChildren<IxbeLor.Leaderboard.UI.LeaderboardItem>(true)))
            {
                // Four gradients per row, picked by rank index.
                SceneData.Set(item, "textColours", Gradients(4));
            }
        }

        /// <summary>
        /// Sets a placement's type and sprites, then the stacking settings for columns.
        /// </summary>
        private static CardPlacementView Placement(CardPlacementView placement, CardPlacementType type)
        {
            // Sets the placement's type.
            SceneData.Set(placement, "cardPlacementType", type);
            // Three sprites in order: placement, ace, refresh.
            SceneData.Set(placement, "placementSprites", new[] { Sprite.Blank("placement"), Sprite.Blank("ace"), Sprite.Blank("refresh") });
            // Every enum value from Column_1 upward counts as a column; for example, Column_3
            // stacks downward, while Hand_2 keeps its defaults.
            if (type >= CardPlacementType.Column_1)
            {
                // Column cards stack downward.
                SceneData.Set(placement, "stackCardDirection", StackCardDirection.Down);
                // Closed cards stack 10 apart.
                SceneData.Set(placement, "spaceBetweenClosedCardsInStack", 10f);
                // Opened cards stack 30 apart, so their faces show more.
                SceneData.Set(placement, "spaceBetweenOpenedCardsInStack", 30f);
            }
            // Returns the same placement, so that calls can be chained inside Placements.
            return placement;
        }

        /// <summary>Puts the view's <paramref name="field"/> object under its <paramref name="group"/> object, which the view shows and hides.</summary>
        private static void Under(Component view, string field, string group) =>
            SceneData.Get<Component>(view, field).transform.SetParent(SceneData.Get<GameObject>(view, group).transform, false);

        /// <summary>A prefab button's onClick call: the engine stand-in copies no listeners, so each copy of the prefab wires its button to its own target.</summary>
        private class PrefabOnClick : MonoBehaviour
        {
            /// <summary>
            /// Serialized, so copies of the prefab carry the target and method.
            /// </summary>
            [SerializeField] private MonoBehaviour target;
            /// <summary>
            /// The name of a public method on the target that takes no parameters and returns void.
            /// </summary>
            [SerializeField] private string method;

            /// <summary>
            /// Set returns the object it set, so the two calls chain onto the same new
            /// PrefabOnClick.
            /// </summary>
            public static void Wire(Button button, MonoBehaviour target, string method) => SceneData.Set(SceneData.Set(button.gameObject.AddComponent<PrefabOnClick>(), "target", target), "method", method);

            /// <summary>
            /// Runs when the object is activated. It binds the method by name on the copy's own
            /// target, and Delegate.CreateDelegate throws if no matching method exists.
            /// </summary>
            private void Awake() => GetComponent<Button>().onClick.AddListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, method));
        }

        /// <summary>Buttons the scene wires to a behaviour's public click methods: "OnSignUpClicked" gets the child "SignUpButton".</summary>
        private static void Buttons(MonoBehaviour target, params string[] methods)
        {
            // One child button per method name.
            foreach (string method in methods)
            {
                // Substring(2) drops "On", and Replace turns "Clicked" into "Button":
                // "OnSignUpClicked" becomes "SignUpClicked", then "SignUpButton". The listener
                // calls the target's method of the same name.
                Child(target, method.Substring(2).Replace("Clicked", "Button")).AddComponent<Button>().onClick.AddListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, method));
            }
        }
    }
}
