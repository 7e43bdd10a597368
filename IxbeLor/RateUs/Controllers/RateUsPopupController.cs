/*
 * Drives the two-step rate-us popup. It keeps the star count picked in the view, and on send it
 * stores that count locally, sends it to the server through RateUsManager without waiting, and
 * logs analytics. A rating below the maximum moves the view to its review panel, whose send
 * repeats the store-and-send with the typed text. A maximum rating opens the store deep link and
 * closes. Showing the popup stamps the current time in RateUsManager, and the popup's awaited
 * result is set only once the view unloads.
 */
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Managers;
using IxbeLor.RateUs.Managers;
using IxbeLor.RateUs.Views;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using UnityEngine;

namespace IxbeLor.RateUs.Controllers
{
    public class RateUsPopupController : NavViewControllerWithResult<RateUsPopupView, EmptyIntent, EmptyIntent, bool>
    {
        /// <summary>
        /// 1-based star count from the view; 0 until a star is picked.
        /// </summary>
        private int _givenRating;
        /// <summary>
        /// Only reset to empty here, so the send from the stars step carries empty text; typed text
        /// reaches the review handler as its argument instead.
        /// </summary>
        private string _reviewText;
        
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            
            View.CloseButtonClicked += OnCloseButtonClicked;
            View.StarsClicked += OnStarsClicked;
            View.StarsSendButtonClicked += OnStarsSendButtonClicked;
            View.ReviewSendButtonClicked += OnReviewSendButtonClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            
            View.CloseButtonClicked -= OnCloseButtonClicked;
            View.StarsClicked -= OnStarsClicked;
            View.StarsSendButtonClicked -= OnStarsSendButtonClicked;
            View.ReviewSendButtonClicked -= OnReviewSendButtonClicked;
        }

        public override void Show(object intent)
        {
            Analytics.Instance.LogEvent("viewed", "pop_up", "home", "rate_us");
            base.Show(intent);
            // Called after showing, so the stored time marks this display and TryToShowRateUsPopup
            // then waits a full day from now.
            RateUsManager.Instance.StoreRateUsDataTime();
        }

        protected override void OnViewLoadStarted()
        {
            base.OnViewLoadStarted();
            
            // Reset on each load so a reopened popup does not reuse the previous rating.
            _givenRating = 0;
            _reviewText = string.Empty;
        }

        protected override void OnViewUnloadFinished()
        {
            base.OnViewUnloadFinished();
            // Completes the awaited result with true on every close path, once the view has
            // unloaded; TryToShowRateUsPopup waits on this.
            Complete(true);
        }

        private void OnCloseButtonClicked()
        {
            Analytics.Instance.LogEvent("closed", "pop_up", "home", "rate_us");
            Close();
        }

        private void OnStarsClicked(int rating)
        {
            _givenRating = rating;
        }
        
        private void OnStarsSendButtonClicked()
        {
            try
            {
                // The local record is written before the send, so the rating stays recorded even
                // if the request fails.
                RateUsManager.Instance.StoreRateUsDataOnSend(_givenRating);
                RateUsManager.Instance.SendRateUsData(_givenRating, _reviewText).FireAndForget();
                Analytics.Instance.LogEvent("clicked", "submitted", "home", "rate_us", _givenRating.ToString());
                
                // With MaxRating 5, ratings 1 to 4 go to the review panel and only 5 goes to the
                // store link.
                if (_givenRating < RateUsManager.MaxRating)
                {
                    AudioPlaybackManager.Instance.PlayClickToOpenPopup();
                
                    Analytics.Instance.LogEvent("viewed", "pop_up", "home",
                        "write_a_review");
                    View.ShowReviewPopup();
                }
                else
                {
                    Application.OpenURL(GameServiceManager.Instance.SDKConfiguration.ExternalConfiguration
                        .AndroidGooglePlayStoreDeepLink);
                    Close();
                }
            }
            catch (System.Exception e)
            {
                // Any failure still closes the popup, which in turn completes its awaited result.
                Close();
                Debug.LogError("Error sending rate us data on stars popup " + e.Message);
            }
        }

        private void OnReviewSendButtonClicked(string review)
        {
            try
            {
                Analytics.Instance.LogEvent("clicked", "write_a_review",
                    "home", "write_a_review");
                // Stored and sent again with the typed review; SendRateUsData chooses update or
                // create by whether an id is stored at that moment.
                RateUsManager.Instance.StoreRateUsDataOnSend(_givenRating);
                RateUsManager.Instance.SendRateUsData(_givenRating, review).FireAndForget();
                Close();
            }
            catch (System.Exception e)
            {
                Close();
                Debug.LogError("Error sending rate us data on review popup " + e.Message);
            }
        }
    }
}
