/*
 * Runs the right-hand group of home tab floating icons, a starter pack offer and a bonus cash box,
 * by reacting to events from shared singleton managers. SubscribeToEvents attaches handlers to the
 * onboarding, deposit package, progression and purchase managers and to the starter pack's click
 * event, and UnsubscribeFromEvents removes the same five. The starter pack is shown only on the
 * package manager's request, for a non-depositor who is allowed it. Progression updates and
 * finished purchases can only hide it. The cash box is initialised when onboarding reaches its
 * cash box step.
 */
using IxbeLor.User.Data;
using IxbeLor.CashBox.Data;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Sound;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Managers;
using static IxbeLor.Progression.Communication.UserProgressionResponse;
using IxbeLor.Progression.Managers;
using IxbeLor.User.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.HomeScreen.Home.UI
{
    public sealed class RightGroupFloatingIconsView : MonoBehaviour
    {
        [SerializeField] private StarterPackFloatingView starterPackFloatingView;
        [SerializeField] private CashBoxFloatingView cashBoxFloatingView;
        [SerializeField] private HorizontalLayoutGroup layoutGroup;

        public void SubscribeToEvents()
        {
            LazySingleton<UserOnboardingManager>.Instance.OnboardingDataUpdated += BonusCashBoxDataUpdated;
            LazySingleton<DepositPackageManager>.Instance.ShowStarterPackFloatingRequested += ShowStarterPack;
            LazySingleton<ProgressionManager>.Instance.UserProgressionUpdated += OnUserProgressionUpdated;
            LazySingleton<DepositingCashManager>.Instance.PurchaseFinished += OnPurchaseFinished;
            starterPackFloatingView.OnRootClicked += OnStarterPackRootClicked;
        }

        public void UnsubscribeFromEvents()
        {
            LazySingleton<UserOnboardingManager>.Instance.OnboardingDataUpdated -= BonusCashBoxDataUpdated;
            LazySingleton<DepositPackageManager>.Instance.ShowStarterPackFloatingRequested -= ShowStarterPack;
            LazySingleton<ProgressionManager>.Instance.UserProgressionUpdated -= OnUserProgressionUpdated;
            LazySingleton<DepositingCashManager>.Instance.PurchaseFinished -= OnPurchaseFinished;
            starterPackFloatingView.OnRootClicked -= OnStarterPackRootClicked;
        }

        /// <summary>
        /// Depositors and users without starter pack permission get the floating hidden instead;
        /// otherwise it shows with a countdown to the manager's end date.
        /// </summary>
        private void ShowStarterPack()
        {
            if (LazySingleton<UserManager>.Instance.IsDepositor ||
                !LazySingleton<UserOnboardingManager>.Instance.StarterPackIsAllowed)
            {
                starterPackFloatingView.Hide();
                return;
            }

            starterPackFloatingView.Show(LazySingleton<DepositPackageManager>.Instance.GetStarterPackTimerEndDate());
        }

        /// <summary>
        /// Repeats the hide check from ShowStarterPack but never shows the floating, so a user who
        /// becomes a depositor or loses permission loses the icon without waiting for a new show
        /// request; the parameters are not read.
        /// </summary>
        private void OnUserProgressionUpdated(bool valuesUpdated, bool levelUp, UserProgression progression,
            bool isUserProgressionWasCached)
        {
            if (LazySingleton<UserManager>.Instance.IsDepositor ||
                !LazySingleton<UserOnboardingManager>.Instance.StarterPackIsAllowed)
            {
                starterPackFloatingView.Hide();
                return;
            }
        }

        /// <summary>
        /// Any finished purchase hides the offer, whatever the deposit data says.
        /// </summary>
        private void OnPurchaseFinished(DepositData depositData, UserStatusAfterDeposit userStatusAfterDeposit)
        {
            starterPackFloatingView.Hide();
        }

        /// <summary>
        /// Detaches itself while the deposit flow is awaited, so further taps cannot start a second
        /// flow, and reattaches once the flow ends or throws; exceptions are swallowed so this
        /// async void handler does not rethrow into the click event.
        /// </summary>
        private async void OnStarterPackRootClicked()
        {
            starterPackFloatingView.OnRootClicked -= OnStarterPackRootClicked;

            try
            {
                MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();

                await LazySingleton<DepositPackageManager>.Instance.TryToShowStarterPackDepositFlow(false, null, null);
            }
            catch (System.Exception)
            {
                // ignored
            }

            starterPackFloatingView.OnRootClicked += OnStarterPackRootClicked;
        }

        /// <summary>
        /// Clears the layout's right padding and hides both floatings; they stay hidden until a
        /// show request or the cash box step arrives.
        /// </summary>
        public void ResetState()
        {
            layoutGroup.padding.right = 0;

            starterPackFloatingView.ResetState();
            cashBoxFloatingView.ResetState();
            
            starterPackFloatingView.gameObject.SetActive(false);
            cashBoxFloatingView.gameObject.SetActive(false);
        }
        
        private void BonusCashBoxDataUpdated(BaseOnboardingData baseData)
        {
            // Other onboarding data types and other steps are ignored; the cash box's async Init
            // is started without being awaited.
            if (baseData is BonusCashBoxOnboardingData bonusCashBoxOnboardingData &&
                bonusCashBoxOnboardingData.CurrentStep == UserOnboardingStep.CashBox)
            {
                cashBoxFloatingView.Init(bonusCashBoxOnboardingData).FireAndForget();
            }
        }
    }
}
