/*
 * Shows the stamp just earned with a deposit, and a second stamp when a bonus was granted.
 * Initialize draws the card from the previous snapshot. ShowAsync plays particles, animates the
 * stamp count up toward the new value and then plays the FadeIn content animation. With a bonus
 * pending, the first action click animates the extra stamp with the bonus text instead of raising
 * ActionClicked; the next click raises it.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Stamps.Controllers;
using IxbeLor.Stamps.UI;
using TMPro;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Stamps.Views
{
    public class StampsPopupView : NavView<StampsPopupControllerIntent>
    {
        private const string FadeInAfterStampsAnimationName = "FadeIn";

        private const string InfoTextDefault = "You just earned a stamp with your deposit!";
        private const string InfoTextBonus = "Enjoy a bonus stamp on us to complete your stamp card!";
        
        #region public events

        public event Action ActionClicked = () => { };

        #endregion

        #region serizalized
        
        [SerializeField] private StampsView stampsView;

        [SerializeField] private Image titleImage;
        [SerializeField] private TextMeshProUGUI infoText;
        [SerializeField] private Button actionButton;

        [Space, Header("Animation")]  
        [SerializeField] private ParticleSystem fireworkParticles;
        [SerializeField] private ParticleSystem starParticles;
        
        [SerializeField] private Animation contentAnimation;
        
        #endregion
        
        #region override region

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            
            actionButton.onClick.AddListener(OnActionClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            
            actionButton.onClick.RemoveListener(OnActionClicked);
        }
        
        /// <summary>
        /// Hides the title, button and text, and stops both particle systems so that ShowAsync
        /// starts them afresh.
        /// </summary>
        public override void ResetState()
        {
            base.ResetState();
            
            fireworkParticles.Stop();
            starParticles.Stop();
        
            titleImage.gameObject.SetActive(false);
            actionButton.gameObject.SetActive(false);
            infoText.gameObject.SetActive(false);
        }
        
        public override async Task ShowAsync()
        {
            await base.ShowAsync();

            await Task.Delay(100); 
            fireworkParticles.Play();
            starParticles.Play();

            await Task.Delay(500);
            
            // The value is the collected count to animate to. Example: previous 3 and current 5
            // with a bonus animate to 4 now, leaving the 5th for the action click.
            var toolIndex = Intent.BonusStampRequested ? Intent.ActiveUserStampsData.CollectedStamps - 1 : Intent.ActiveUserStampsData.CollectedStamps;
            
            await stampsView.ShowStampAnimation(toolIndex);

            await contentAnimation.PlayAsync(FadeInAfterStampsAnimationName);
        }
        
       

        public override void Initialize()
        {
            base.Initialize();

            // Starts from the previous snapshot, so the new stamp can then be animated onto the
            // card.
            stampsView.Initialize(Intent.PreviousActiveUserStampsData);

            infoText.text = InfoTextDefault;
        }
        #endregion

        #region private methods

        private async void OnActionClicked()
        {
            try
            {
                titleImage.gameObject.SetActive(false);
                actionButton.gameObject.SetActive(false);
                infoText.gameObject.SetActive(false);

                if (Intent.BonusStampRequested)
                {
                    titleImage.gameObject.SetActive(true);
                    infoText.text = InfoTextBonus;
                    // Cleared so the next click takes the else branch and raises ActionClicked.
                    Intent.BonusStampRequested = false;

                    fireworkParticles.Play();
                    starParticles.Play();
                    
                    await Task.Delay(500);
                    
                    // Animates to the full current count, covering the bonus stamp.
                    await stampsView.ShowStampAnimation(Intent.ActiveUserStampsData.CollectedStamps);
                    
                    await contentAnimation.PlayAsync(FadeInAfterStampsAnimationName);
                }
                else
                {
                    ActionClicked();
                }
            }
            catch (Exception e)
            {
                // Errors are logged here because an async void handler cannot be awaited by its
                // caller.
                Debug.LogError($"Exception on action clicked : {e.Message}");
            }

            
        }
        #endregion
    }
}
