/*
 * Turns the how-to-win popup's continue and close button clicks into two public callbacks that the
 * controller subscribes to.
 */
using System;
using IxbeLor.Core.Navigation;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.HowToWin.Views
{
    public class HowToWinPopupView : NavView<EmptyIntent>
    {
        /// <summary>
        /// These are public delegate fields rather than events. Each starts as an empty handler, so
        /// the button listeners can invoke them with no subscriber.
        /// </summary>
        public Action OnContinueButtonClicked = () => { };
        public Action OnCloseButtonClicked = () => { };
        
        [SerializeField] private Button continueButton;
        [SerializeField] private Button closeButton;

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            
            continueButton.onClick.AddListener(OnContinueButtonClicked.Invoke);
            closeButton.onClick.AddListener(OnCloseButtonClicked.Invoke);
        }
        
        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            
            continueButton.onClick.RemoveListener(OnContinueButtonClicked.Invoke);
            closeButton.onClick.RemoveListener(OnCloseButtonClicked.Invoke);
        }
    }
}
