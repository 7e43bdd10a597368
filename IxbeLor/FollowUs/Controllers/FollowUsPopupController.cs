/*
 * Controls the follow-us popup. It connects the view's close button and three social button events
 * to handlers, and removes them again on unsubscribe. Showing the popup and finishing its unload
 * each log an analytics event under follow_us. Each social click logs its own event, then opens
 * the matching link from the game service SDK configuration. The close button only calls Close;
 * the closed event is logged later, once the view has finished unloading.
 */
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Managers;

namespace IxbeLor.FollowUs.Controllers
{
    public class FollowUsPopupController : NavViewController<Views.FollowUsPopupView, EmptyIntent>
    {
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.CloseButtonClicked += OnCloseButtonClicked;
            View.InstagramButtonClicked += OnInstagramButtonClicked;
            View.TwitterButtonClicked += OnTwitterButtonClicked;
            View.FacebookButtonClicked += OnFacebookButtonClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.CloseButtonClicked -= OnCloseButtonClicked;
            View.InstagramButtonClicked -= OnInstagramButtonClicked;
            View.TwitterButtonClicked -= OnTwitterButtonClicked;
            View.FacebookButtonClicked -= OnFacebookButtonClicked;
        }
        
        protected override void OnViewUnloadFinished()
        {
            // The base unload handling runs first, so the closed event is logged after the view
            // has unloaded.
            base.OnViewUnloadFinished();
            
            MonoSingleton<Analytics>.Instance.LogEvent("closed", "follow_us",
                "gift", "fan_page");
        }

        public override void Show(object intent)
        {
            // The base Show runs before the viewed event is logged.
            base.Show(intent);
            
            MonoSingleton<Analytics>.Instance.LogEvent("viewed", "follow_us",
                "gift", "fan_page");
        }

        private void OnCloseButtonClicked()
        {
            Close();
        }
        
        /// <summary>
        /// Each social handler logs its click first, then opens the app or URL that the external
        /// configuration holds for that network.
        /// </summary>
        private void OnInstagramButtonClicked()
        {
            MonoSingleton<Analytics>.Instance.LogEvent("clicked", "instagram",
                "gift", "fan_page");
            
            GameServiceManager.Instance.SDKConfiguration.ExternalConfiguration.InstagramData.OpenAppOrURL();
        }

        private void OnTwitterButtonClicked()
        {
            MonoSingleton<Analytics>.Instance.LogEvent("clicked", "twitter",
                "gift", "fan_page");
            
            GameServiceManager.Instance.SDKConfiguration.ExternalConfiguration.TwitterData.OpenAppOrURL();
        }

        private void OnFacebookButtonClicked()
        {
            MonoSingleton<Analytics>.Instance.LogEvent("clicked", "facebook",
                "gift", "fan_page");
            
            GameServiceManager.Instance.SDKConfiguration.ExternalConfiguration.FacebookData.OpenAppOrURL();
        }
    }
}
