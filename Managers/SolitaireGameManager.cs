/*
 * Drives the solitaire app's screen flow. On start it turns off multi-touch, initializes the
 * gameplay and onboarding managers, and shows a loading screen; when loading finishes, the user
 * goes to home if authorized and to landing if not. Home startup can preload user data behind a
 * HUD, then uses the onboarding status to open a tutorial game, a welcome popup or an invite-code
 * submission. Tournament join and restore events open the gameplay screen and record the
 * tournament id and play-again flag in static fields, which TournamentSubmitAsync later reads to
 * submit the score.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Configuration;
using Core.Navigation.Managers;
using Features.Gameplay;
using Features.Home;
using Features.Landing;
using Features.Loading;
using IxbeLor.Auth.Managers;
using IxbeLor.BonusGift.Data;
using IxbeLor.BonusGift.Managers;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.HomeScreen.Controllers;
using IxbeLor.HomeScreen.Naviagtion;
using IxbeLor.InviteFriends.Managers;
using IxbeLor.LoadingHUD.Managers;
using IxbeLor.Managers;
using IxbeLor.Streaks.Managers;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.Managers;
using IxbeLor.User.Managers;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Managers
{
    public class SolitaireGameManager : MonoSingleton<SolitaireGameManager>
    {
        [SerializeField] private SolitaireConfigurationObject solitaireConfigurationObject;
        /// <summary>
        /// Static, so these values outlive any one instance; the join and restore handlers write
        /// them and TournamentSubmitAsync reads them.
        /// </summary>
        private static string _tournamentId;
        private static string _streakId;
        /// <summary>
        /// Only OnTournamentJoined sets this flag; a restored tournament keeps whatever value the
        /// last join left.
        /// </summary>
        private static bool _isPlayAgain;
        
        public SolitaireConfiguration SolitaireConfiguration => solitaireConfigurationObject.configurationData;
        
        private void OnEnable()
        {
            // The events are static, so subscribing here and removing in OnDisable keeps a
            // disabled instance from still handling logout and tournament events.
            GameServiceManager.OnLogout += OnLogout;
            TournamentsManager.OnTournamentJoined += OnTournamentJoined;
            TournamentsManager.OnTournamentShouldBeRestored += OnTournamentShouldBeRestored;
        }
        
        private void OnDisable()
        {
            GameServiceManager.OnLogout -= OnLogout;
            TournamentsManager.OnTournamentJoined -= OnTournamentJoined;
            TournamentsManager.OnTournamentShouldBeRestored -= OnTournamentShouldBeRestored;
        }

        private void Start()
        {
            Input.multiTouchEnabled = false;
            // Runs before LoadData, so the onboarding manager is initialized before
            // StartHomeScreen queries it.
            InitManagers();
            LoadData();
        }

        private void LoadData()
        {
            ScreenNavManager.Instance.ShowScreen<SolitaireLoadingScreenController>(new SolitaireLoadingScreenControllerIntent
            {
                OnLoadingFinished = () =>
                {
                    var isUserAuthorized = LazySingleton<AuthManager>.Instance.IsUserAuthorized;
                    if (isUserAuthorized)
                    {
                        // Passes false, so an already-authorized user reaches home without the
                        // preload step.
                        StartHomeScreen(false).FireAndForget();
                    }
                    else
                    {
                        ShowLandingScreen();
                    }
                }
            });
        }
        
        private void ShowLandingScreen()
        {
            // After sign-in the home flow runs with preload enabled, so user data is loaded for
            // the signed-in user before home appears.
            ScreenNavManager.Instance.ShowScreen<SolitaireLandingScreenController>(new SolitaireLandingScreenControllerIntent
            {
                OnUserSignedIn = () => { StartHomeScreen(true).FireAndForget(); }
            });
        }

        /// <summary>
        /// When isNeedToPreloadData is true, loads startup data for the current user id while the
        /// loading HUD is shown. It then shows the home tab and, based on onboarding status, may
        /// open tutorial gameplay or a popup on top of it.
        /// </summary>
        private async Task StartHomeScreen(bool isNeedToPreloadData)
        {
            if (isNeedToPreloadData)
            {
                LazySingleton<LoadingHUDManager>.Instance.Show();
                // The finally block hides the HUD even if LoadData throws; the exception then
                // leaves this method and skips the rest of the home flow.
                try
                {
                    await LazySingleton<AppStartupManager>.Instance.LoadData(LazySingleton<UserManager>.Instance.UserData.UserId);
                }
                finally
                {
                    LazySingleton<LoadingHUDManager>.Instance.Hide();
                }
            }

            // The status is awaited before home is shown, so the switch below acts on a value that
            // is already known.
            var onboardingStatus = await LazySingleton<SolitaireOnboardingManager>.Instance.GetGameplayOnboardingStatus();
            
            ScreenNavManager.Instance.ShowScreen<SolitaireHomeScreenController>(new HomeScreenControllerIntent
            {
                StartTab = HomeScreenTab.Home
            });

            switch (onboardingStatus)
            {
                case GameplayOnboardingStatus.TutorialTournament:
                    // The tutorial runs as a new game under a fixed tournament id, with no user
                    // data or best score.
                    GameplayScreenNavManager.Instance.ShowScreen<SolitaireGameplayScreenController>(
                        new SolitaireGameplayScreenControllerIntent
                        {
                            Tournament = new Tournament
                            {
                                TournamentId = "TutorialTournament"
                            },
                            GameplayUserData = null,
                            BestScore = null,
                            IsNewGame = true,
                            GameplayOnboardingStatus = GameplayOnboardingStatus.TutorialTournament,
                        });
                    break;
                
                case GameplayOnboardingStatus.WelcomeTournament:
                    PopupNavManager.Instance.ShowPopup<Features.GameplayOnboarding.GameplayWelcomeTournamentOnboardingPopupController>();
                    break;
                default:
                    try
                    {
                        // The null-conditional check treats missing user data as unregistered.
                        // Failures are only logged, so the landing and loading screens still close
                        // below.
                        if (LazySingleton<UserManager>.Instance.UserData?.IsRegistered == true)
                        {
                            await LazySingleton<InviteFriendsManager>.Instance.TrySubmitInvitePromoCode(false);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                    }
                    break;
            }

            // These screens close last, on every branch, after home and any onboarding screen have
            // been shown.
            ScreenNavManager.Instance.CloseScreen<SolitaireLandingScreenController>();
            ScreenNavManager.Instance.CloseScreen<SolitaireLoadingScreenController>();
        }
        
        private void OnLogout() {
            Debug.LogWarning("OnLogout");
            // Home closes before landing opens; signing in from landing starts the home flow again
            // with preload.
            ScreenNavManager.Instance.CloseScreen<SolitaireHomeScreenController>();
            ShowLandingScreen();
        }

        private void OnTournamentShouldBeRestored(Tournament tournament, GameplayUserData gameplayUserData, BestScore bestScore,
            TaskCompletionSource<bool> parentTcs)
        {
            // Only the tournament id is updated. The parent TaskCompletionSource goes to the
            // screen, which resumes with IsNewGame false.
            _tournamentId = tournament.TournamentId;
            GameplayScreenNavManager.Instance.ShowScreen<SolitaireGameplayScreenController>(
                new SolitaireGameplayScreenControllerIntent
            {
                Tournament = tournament,
                GameplayUserData = gameplayUserData,
                BestScore = bestScore,
                ParentTcs = parentTcs,
                IsNewGame = false
            });
        }

        private void OnTournamentJoined(Tournament tournament, GameplayUserData gameplayUserData, BestScore bestScore, List<BonusGiftDto> bonusGifts, bool isPlayAgain)
        {
            _tournamentId = tournament.TournamentId;
            _isPlayAgain = isPlayAgain;
            // Bonus gifts are stored before the gameplay screen opens.
            LazySingleton<BonusGiftManager>.Instance.StoreBonusGifts(bonusGifts);
            GameplayScreenNavManager.Instance.ShowScreen<SolitaireGameplayScreenController>(
                new SolitaireGameplayScreenControllerIntent
            {
                Tournament = tournament,
                GameplayUserData = gameplayUserData,
                BestScore = bestScore,
                IsNewGame = true
            });
        }

        public async Task<ServerResponseMessage<SubmitTournamentScoreResponse>> TournamentSubmitAsync()
        {
            // The streak id is fetched only on a normal submit. On play-again, the static
            // _streakId left by the previous submit is sent again. For example, if a first submit
            // fetched streak "A", a later play-again submit also sends "A". The id is null when
            // there is no active streak data.
            if(!_isPlayAgain)
            {
                _streakId = (await LazySingleton<StreaksManager>.Instance.GetActiveStreaksData())?.StreakId;
            }
            return await LazySingleton<TournamentsManager>.Instance.TournamentSubmitAsync(_tournamentId, _isPlayAgain, _streakId);
        }
        
        private void InitManagers()
        {
            // Both managers get the same app-close cancellation token.
            LazySingleton<SolitaireGameplayManager>.Instance.Init(GameServiceManager.Instance.AppCloseCT);
            LazySingleton<SolitaireOnboardingManager>.Instance.Init(GameServiceManager.Instance.AppCloseCT);
        }
    }
}
