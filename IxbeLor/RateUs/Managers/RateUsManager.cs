/*
 * Decides when the rate-us popup appears and keeps the player's rating record in
 * Preferences.RateUsData: a timestamp, the last rating and a server id. Init must run first, since
 * server calls go through the service it creates. EarlyRateUsDataCheck fills the record from the
 * server when none is stored; TryToShowRateUsPopup reads it to skip the popup after a 5-star
 * rating or within a day of the stored time. The popup controller updates the record through the
 * Store methods and sends ratings through SendRateUsData.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Managers;
using IxbeLor.RateUs.Communication;
using IxbeLor.RateUs.Controllers;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using UnityEngine;

namespace IxbeLor.RateUs.Managers
{
    public class RateUsManager : LazySingleton<RateUsManager>
    {
        private const int DaysOffset = 1;
        public const int MaxRating = 5;

        private RateUsService _rateUsService;
                
        private bool HasRateUsData => Preferences.Instance.RateUsData != null; 
        /// <summary>
        /// FiveStarRatingProvided and TimeToShowPopup dereference RateUsData, so they are read only
        /// after HasRateUsData is true.
        /// </summary>
        private bool FiveStarRatingProvided => Preferences.Instance.RateUsData.Rating == MaxRating; 
        /// <summary>
        /// TimeSpan.Days counts whole days: 23 hours after the stored time gives 0 and the popup
        /// stays hidden, while 24 hours gives 1.
        /// </summary>
        private bool TimeToShowPopup => (DateTime.UtcNow - Preferences.Instance.RateUsData.TimeDataReceived).Days >= DaysOffset; 

        public void Init(CancellationToken cancellationToken)
        {
            _rateUsService = new RateUsService(cancellationToken);
        }

        /// <summary>
        /// Early method to check if is necessary to call the full method TryToShowRateUsPopup
        /// </summary>
        /// <returns></returns>
        public async Task EarlyRateUsDataCheck()
        {
            if (HasRateUsData)
            {
                return;
            }
            
            var rateUsResponse = await _rateUsService.GetRateUsData();
            // A server error or empty result leaves no local record, so the next
            // TryToShowRateUsPopup shows the popup.
            if (!rateUsResponse.InternalError.HasValue && rateUsResponse.Response.Data != null)
            {
                // The time is set one day back so TimeToShowPopup is already true: now minus (now
                // − 1 day) is one whole day, meeting DaysOffset.
                Preferences.Instance.RateUsData = new Preferences.RateUsDataState(DateTime.UtcNow.AddDays(-DaysOffset),rateUsResponse.Response.Data.Rate, rateUsResponse.Response.Data.Id);
            }
        }

        /// <summary>
        /// Shows a rate us popup if needed.
        /// It will no show the popup if 5 stars have been provided or if there is not enough time from the last popup.
        /// </summary>
        /// <returns></returns>
        public async Task TryToShowRateUsPopup()
        {
            if (HasRateUsData)
            {
                if (FiveStarRatingProvided)
                {
                    Debug.Log("5 stars already provided");
                    return;
                }

                if (!TimeToShowPopup)
                {
                    Debug.Log("It's not time for rate us popup yet");
                    return;
                }
            }

            // Returns only when the controller completes, which happens after the popup view
            // unloads.
            await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<RateUsPopupController, bool>();
        }

        public async Task SendRateUsData(int rating, string reviewText)
        {
            // An id stored from a server response selects an update of that record; otherwise a
            // new one is created.
            if (HasRateUsData && !string.IsNullOrEmpty(Preferences.Instance.RateUsData.Id))
            {
                ServerResponseMessage<RateUsResponse> response = await _rateUsService.PutRateUsData(rating, reviewText, Preferences.Instance.RateUsData.Id);
                // On success the server's rate and id replace the local record, stamped with the
                // current time; on error the record written by StoreRateUsDataOnSend is kept.
                if (!response.InternalError.HasValue)
                {
                    Preferences.Instance.RateUsData = new Preferences.RateUsDataState(DateTime.UtcNow, response.Response.Data.Rate, response.Response.Data.Id);
                }
            }
            else
            {
                var response = await _rateUsService.PostRateUsData(rating, reviewText);
                if (!response.InternalError.HasValue)
                {
                    Preferences.Instance.RateUsData = new Preferences.RateUsDataState(DateTime.UtcNow, response.Response.Data.Rate, response.Response.Data.Id);
                }
            }
        }
        
        public void StoreRateUsDataOnSend(int rating)
        {
            if (HasRateUsData)
            {
                var actual = Preferences.Instance.RateUsData;
                Preferences.Instance.RateUsData = new Preferences.RateUsDataState(DateTime.UtcNow, rating, actual.Id);
            }
            else
            {
                // An empty id makes the next SendRateUsData create rather than update.
                Preferences.Instance.RateUsData = new Preferences.RateUsDataState(DateTime.UtcNow, rating, String.Empty);
            }
        }
        
        public void StoreRateUsDataTime()
        {
            if (HasRateUsData)
            {
                var actual = Preferences.Instance.RateUsData;
                // Only the time is refreshed, so showing the popup restarts the one-day wait
                // without losing rating or id.
                Preferences.Instance.RateUsData = new Preferences.RateUsDataState(DateTime.UtcNow, actual.Rating, actual.Id);
            }
            else
            {
                // Rating 0 is below MaxRating, so this record does not block later popups.
                Preferences.Instance.RateUsData = new Preferences.RateUsDataState(DateTime.UtcNow, 0, String.Empty);
            }
        }
    }
}
