/*
 * Binds the submit popup's three buttons to two events. The submit button raises SubmitClicked,
 * while both the keep-playing and the close button raise KeepPlayingClicked, so closing counts as
 * keep playing. The onboarding object is hidden on reset and shown during initialization only when
 * the intent's status is TutorialTournament. ShowOnboarding lifts the submit button above other UI
 * by giving it its own sorting canvas and raycaster, and removes both after the first submit
 * click.
 */
using IxbeLor.Core.Navigation;
using Managers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Features.GameplaySubmit
{
    public class GameplaySubmitPopupView : NavView<GameplaySubmitPopupIntent>
    {
        [SerializeField]
        private Button submitButton;
        [SerializeField] 
        private Button keepPlayingButton;
        [SerializeField]
        private Button closeButton;
        
        public event System.Action SubmitClicked = () => { };
        public event System.Action KeepPlayingClicked = () => { };

        [SerializeField]
        private GameObject onboardingGO;

        public override void ResetState()
        {
            base.ResetState();

            onboardingGO.SetActive(false);
        }
        
        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            
            submitButton.onClick.AddListener(OnSubmitClicked);
            keepPlayingButton.onClick.AddListener(OnKeepPlayingClicked);
            closeButton.onClick.AddListener(OnKeepPlayingClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            
            // Removes every listener on the submit button, including a pending onboarding cleanup
            // listener added by ShowOnboarding.
            submitButton.onClick.RemoveAllListeners();
            keepPlayingButton.onClick.RemoveListener(OnKeepPlayingClicked);
            closeButton.onClick.RemoveListener(OnKeepPlayingClicked);
        }

        public override void Initialize()
        {
            base.Initialize();

            if (Intent.GameplayOnboardingStatus == GameplayOnboardingStatus.TutorialTournament)
            {
                onboardingGO.SetActive(true);
            }
        }
        
        public void ShowOnboarding()
        {
            // The button gets its own Canvas with overrideSorting so it draws by the Gameplay
            // layer's sorting order 4, independent of its parent canvas.
            submitButton.gameObject.AddComponent<Canvas>();
            var submitButtonCanvas = submitButton.GetComponent<Canvas>();
            submitButtonCanvas.overrideSorting = true;
            submitButtonCanvas.sortingLayerName = "Gameplay";
            submitButtonCanvas.sortingOrder = 4;
            
            // A nested canvas needs its own GraphicRaycaster for clicks on the button to be
            // detected through it.
            var submitButtonGraphicRaycaster = submitButton.gameObject.AddComponent<GraphicRaycaster>();

            UnityAction onOnboardingSubmitClicked = null;
            // The delegate is declared first and assigned afterwards so the lambda can remove
            // itself; it runs once, then destroys the raycaster before the canvas.
            onOnboardingSubmitClicked = () =>
            {
                submitButton.onClick.RemoveListener(onOnboardingSubmitClicked);
                Destroy(submitButtonGraphicRaycaster);
                Destroy(submitButtonCanvas);
            };
            submitButton.onClick.AddListener(onOnboardingSubmitClicked);
        }

        private void OnSubmitClicked()
        {
            SubmitClicked.Invoke();
        }
        
        private void OnKeepPlayingClicked()
        {
            KeepPlayingClicked.Invoke();
        }
    }
}
