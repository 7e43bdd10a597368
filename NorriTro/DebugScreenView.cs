/*
 * Presents the debug screen's buttons and its two URL input fields to its controller. Each public
 * On…Clicked method raises one event. Every event starts with an empty handler, so Invoke works
 * even when nothing is subscribed. Apply sends both field texts out, and SetCustomUrlValues writes
 * them back in.
 */
using IxbeLor.Core.Navigation;
using System;
using TMPro;
using UnityEngine;

namespace NorriTro
{
    public class DebugScreenView : NavView<EmptyIntent>
    {
        /// <summary>
        /// Both fields are assigned in the inspector: OnApplyClicked reads them and
        /// SetCustomUrlValues overwrites them.
        /// </summary>
        [SerializeField] private TMP_InputField gatewayInputField;
        [SerializeField] private TMP_InputField identityInputField;
        /// <summary>
        /// The no-op initial handler keeps these events from being null after every subscriber has
        /// been removed.
        /// </summary>
        public event Action SignUpClicked = () => { return; };
        public event Action SignOutClicked = () => { return; };
        public event Action RegisterClicked = () => { return; };
        public event Action HomeClicked = () => { return; };
        public event Action RateUsClicked = () => { return; };
        public event Action CrashAppClicked = () => { return; };
        public event Action<string, string> ApplyClicked = (a, b) => { return; };
        public event Action ResetClicked = () => { return; };

        public void OnSignUpClicked()
        {
            SignUpClicked.Invoke();
        }
        public void OnSignOutClicked()
        {
            SignOutClicked.Invoke();
        }

        public void OnRegisterClicked()
        {
            RegisterClicked.Invoke();
        }
        public void OnRateUsClicked()
        {
            RateUsClicked.Invoke();
        }
        public void OnHomeClicked()
        {
            HomeClicked.Invoke();
        }

        public void OnCrashAppClicked()
        {
            CrashAppClicked.Invoke();
        }
        public void OnApplyClicked()
        {
            // Sends the gateway text first and the identity text second, matching the order of the
            // controller's parameters.
            ApplyClicked.Invoke(gatewayInputField.text, identityInputField.text);
        }
        public void OnResetClicked()
        {
            ResetClicked.Invoke();
        }
        public void SetCustomUrlValues(string gateway, string identity)
        {
            gatewayInputField.text = gateway;
            identityInputField.text = identity;
        }
    }
}
