/*
 * Explains tokens in a popup and forwards the user to the store. Show stores the intent, logs a
 * view event tagged with the caller's SourceForEvents, and shows the view with no data. Tapping
 * get-token identifies the user for analytics, logs a deposit click, and runs the caller's
 * OpenStoreAction if one was supplied. The popup is not closed here.
 */
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.HomeScreen.Views;

using System;

using AnalyticsManager = IxbeLor.Core.Analytics.Analytics;

namespace IxbeLor.HomeScreen.Controllers
{
    public class VirtualCurrencyInfoPopupControllerIntent
    {
        public string SourceForEvents;
        public Action OpenStoreAction;
    }

    public class VirtualCurrencyInfoPopupController : NavViewController<VirtualCurrencyInfoPopupView, VirtualCurrencyInfoPopupControllerIntent, EmptyIntent>
    {
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.GetTokenClicked += OnGetTokenClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.GetTokenClicked -= OnGetTokenClicked;
        }

        public override void Show(object intent)
        {
            SetControllerIntent(intent);

            MonoSingleton<AnalyticsManager>.Instance.LogEvent("viewed",
                "pop_up",
                Intent.SourceForEvents,
                "what_are_tokens");

            ShowView(new EmptyIntent());
        }

        private void OnGetTokenClicked()
        {
            // The user is identified before the click event is logged.
            MonoSingleton<AnalyticsManager>.Instance.IdentifyUserInsideApp();

            MonoSingleton<AnalyticsManager>.Instance.LogEvent("clicked",
                "deposit",
                "pop_up",
                "what_are_tokens");

            Intent.OpenStoreAction?.Invoke();
        }
    }
}
