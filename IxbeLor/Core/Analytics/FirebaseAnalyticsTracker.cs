/*
 * A tracker whose Init and LogEventInternal take no action, so events routed to it through
 * Analytics produce no output from this class.
 */
using System.Collections.Generic;
using IxbeLor.Configuration;
using IxbeLor.DepositingCash.Managers;
using Firebase.Analytics;
using Firebase.Extensions;
using UnityEngine;
using IxbeLor.Core.Extensions;

namespace IxbeLor.Core.Analytics
{
    public class FirebaseAnalyticsTracker : AnalyticsTracker
    {
        public override void Init(SDKConfiguration sdkConfiguration)
        {
        }

        protected override void LogEventInternal(string eventName, Dictionary<string, string> properties)
        {
        }
    }
}
