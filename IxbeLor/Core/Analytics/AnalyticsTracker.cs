/*
 * Base for analytics back ends: subclasses implement setup and event delivery, and the public
 * LogEvent forwards straight to their protected LogEventInternal.
 */
using System.Collections.Generic;
using IxbeLor.Configuration;
using UnityEngine;

namespace IxbeLor.Core.Analytics
{
    public abstract class AnalyticsTracker : MonoBehaviour
    {
        public abstract void Init(SDKConfiguration sdkConfiguration);
        protected abstract void LogEventInternal(string eventName, Dictionary<string, string> payload);

        public void LogEvent(string eventName, Dictionary<string, string> payload)
        {
            LogEventInternal(eventName, payload);
        }
    }
}
