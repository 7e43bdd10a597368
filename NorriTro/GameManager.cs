/*
 * Starts the game services when the scene starts. Once data loading finishes, it shows the home
 * screen for an authorized user and the debug screen for anyone else. While enabled, it listens to
 * the static tournament-joined, tournament-restore and logout events. Joining or restoring a
 * tournament shows the test gameplay display, and logout swaps the home screen for the debug
 * screen.
 */
using IxbeLor;
using IxbeLor.BonusGift.Managers;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.HomeScreen.Controllers;
using IxbeLor.HomeScreen.Naviagtion;
using IxbeLor.Managers;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.Managers;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace NorriTro
{
    public class GameManager : MonoBehaviour
    {
        [SerializeField]
        private TestGameplayDisplayController testGameplayDisplayController;

        private void Start()
        {
            // No progress callback is given. Only the finish callback is used, and it picks the
            // first screen.
            GameServiceManager.Instance.Init(loadDataProgressInPercents: null,
                loadDataFinished: () =>
                {
                    if (LazySingleton<IxbeLor.Auth.Managers.AuthManager>.Instance.IsUserAuthorized)
                    {
                        ScreenNavManager.Instance.ShowScreen<HomeScreenController>(new HomeScreenControllerIntent
                        {
                            StartTab = HomeScreenTab.Home
                        });
                    }
                    else
                    {
                        ScreenNavManager.Instance.ShowScreen<DebugScreenController>();
                    }
                });
        }

        private void OnEnable()
        {
            TournamentsManager.OnTournamentJoined += OnTournamentJoined;
            TournamentsManager.OnTournamentShouldBeRestored += OnTournamentShouldBeRestored;
            GameServiceManager.OnLogout += OnLogout;
        }

        /// <summary>
        /// On restore, play-again is always false, and the caller's TaskCompletionSource goes to
        /// the display so it can signal back.
        /// </summary>
        private void OnTournamentShouldBeRestored(Tournament tournament, GameplayUserData gameplayUserData, BestScore bestScore, TaskCompletionSource<bool> parentTcs)
        {
            testGameplayDisplayController.Show(tournament, gameplayUserData, false, parentTcs);
        }

        /// <summary>
        /// Bonus gifts are stored before gameplay is shown. A fresh join passes no
        /// TaskCompletionSource.
        /// </summary>
        private void OnTournamentJoined(Tournament tournament, GameplayUserData gameplayUserData, BestScore bestScore, List<IxbeLor.BonusGift.Data.BonusGiftDto> bonusGifts, bool isPlayAgain)
        {
            LazySingleton<BonusGiftManager>.Instance.StoreBonusGifts(bonusGifts);
            testGameplayDisplayController.Show(tournament, gameplayUserData, isPlayAgain, null);
        }

        /// <summary>
        /// These events are static, so the handlers must be removed here, or the managers would
        /// keep calling this object after it is disabled or destroyed.
        /// </summary>
        private void OnDisable()
        {
            TournamentsManager.OnTournamentJoined -= OnTournamentJoined;
            TournamentsManager.OnTournamentShouldBeRestored -= OnTournamentShouldBeRestored;
            GameServiceManager.OnLogout -= OnLogout;
        }

        /// <summary>
        /// Closes the home screen and then shows the debug screen, where the user can sign in
        /// again.
        /// </summary>
        private void OnLogout()
        {
            ScreenNavManager.Instance.CloseScreen<HomeScreenController>();
            ScreenNavManager.Instance.ShowScreen<DebugScreenController>();
        }
    }
}
