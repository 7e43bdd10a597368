/*
 * Sends analytics to Segment through a native bridge. Init creates an Android bridge and
 * initialises it with the Segment key for the current environment, and events and user
 * identification then pass through that bridge. The bridge lives in a static field, so all
 * instances share the most recently initialised one.
 */
using System.Collections.Generic;
using IxbeLor.Configuration;
using IxbeLor.Core.Extensions;
using IxbeLor.Plugins.Segment;
using UnityEngine;

namespace IxbeLor.Core.Analytics
{
    public class SegmentAnalyticsTracker : AnalyticsTracker
    {
        private static BaseSegmentBridge _segmentInternalBridge;
        
        public override void Init(SDKConfiguration sdkConfiguration)
        {
            _segmentInternalBridge = new SegmentAndroidBridge();
            _segmentInternalBridge.InitSegment(sdkConfiguration.ThirdPartyConfiguration.GetSegmentSdkKey(sdkConfiguration.CurrentEnvironment));
        }

        protected override void LogEventInternal(string eventName, Dictionary<string, string> payload)
        {
            _segmentInternalBridge.SendEvent(eventName, payload);
        }

        public void IdentifyUserOnAppStartup(string userId, string sessionId, string email = null, string phone = null, string realCashBalance = null, string bonusCashBalance = null, string virtualCurrencyBalance = null, string userLevel = null, string rtpCash = null)
        {
            try
            {
                // Seven optional values become empty strings when null, so only userId and
                // sessionId can reach the bridge as given. The bridge takes email before
                // sessionId, which differs from this method's parameter order.
                _segmentInternalBridge.IdentifyUser(userId, email??"", sessionId, phone??"", realCashBalance??"", bonusCashBalance??"", virtualCurrencyBalance??"", userLevel??"", rtpCash??"");
            }
            catch (System.Exception e)
            {
                Debug.LogWarning($"Can't identify user ({userId}), reason: {e.Message}, {e.StackTrace}");
            }
        }
    }
}
