/*
 * Extends the leaderboard popup view with an onboarding prize pool panel and onboarding-aware
 * buttons. Reset shows the close button and hides the prize pool. Initialization hides the close
 * button while the player is in either onboarding tournament, and it picks the play-again sprite.
 */
using IxbeLor.Leaderboard.Views;
using IxbeLor.Core.Common;
using Managers;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Features.Leaderboard
{
    public class SolitaireLeaderboardPopupView : LeaderboardPopupView
    {
        [UnityEngine.Header("Onboarding")]
        [SerializeField] 
        protected GameObject prizePool;
        [SerializeField]
        protected TextMeshProUGUI prizePoolAmountText;
        
        [SerializeField] Sprite yellowButtonSprite;
        [SerializeField] Sprite greenButtonSprite;
        
        public override void ResetState()
        {
            base.ResetState();
            
            closeButton.gameObject.SetActive(true);
            prizePool.gameObject.SetActive(false);
        }


        /// <summary>
        /// The play-again sprite is set only after the onboarding status lookup completes, because
        /// that step follows the await.
        /// </summary>
        public override async void Initialize()
        {
            base.Initialize();
            var tutorialStatus = await LazySingleton<SolitaireOnboardingManager>.Instance.GetGameplayOnboardingStatus();
            if (tutorialStatus == GameplayOnboardingStatus.TutorialTournament || tutorialStatus == GameplayOnboardingStatus.WelcomeTournament)
            {
                closeButton.gameObject.SetActive(false);
            }
            
            // Yellow only for a token tournament with play-again enabled; green otherwise.
            playAgainButton.image.sprite = Intent.IsTokenTournament && Intent.EnablePlayAgain ? yellowButtonSprite : greenButtonSprite;
        }

        public virtual void SetActivePrizePool(bool isActive)
        {
            prizePool.gameObject.SetActive(isActive);
        }
        
        public virtual void SetPrizePool(string value)
        {
            prizePoolAmountText.text = value;
        }
    }
}
