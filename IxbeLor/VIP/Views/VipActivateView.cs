/*
 * Activate-VIP screen with a single button. Clicks are forwarded through the ActivateClicked
 * event, and a controller can toggle an input-blocking overlay while it handles activation.
 */
using System;
using IxbeLor.Core.Navigation;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.VIP.Views
{
    public class VipActivateView : NavView<EmptyIntent>
    {
        /// <summary>
        /// The empty default handler lets ActivateClicked be invoked with no null check, even when
        /// nothing has subscribed.
        /// </summary>
        public event Action ActivateClicked = () => { };
        
        [SerializeField] private Button activateButton;
        [SerializeField] private GameObject inputBlocker;

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            activateButton.onClick.AddListener(OnActivateClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            activateButton.onClick.RemoveListener(OnActivateClicked);
        }

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset. Here it makes the
        /// blocker start hidden.
        /// </summary>
        private void Reset()
        {
            inputBlocker.SetActive(false);
        }

        private void OnActivateClicked()
        {
            ActivateClicked();
        }

        public void SetInputBlockerState(bool state)
        {
            inputBlocker.SetActive(state);
        }
    }
}
