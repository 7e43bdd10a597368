/*
 * Declares the platform-neutral Segment analytics operations: initialising with an SDK key,
 * identifying a user with balances and level passed as strings, and sending a named event with
 * string properties.
 */
using System.Collections.Generic;

namespace IxbeLor.Plugins.Segment
{
    public abstract class BaseSegmentBridge
    {
        public abstract void InitSegment(string sdkKey);
        
        public abstract void IdentifyUser(string userId, string email, string sessionId, string phone,
            string realCashBalance, string bonusCashBalance, string virtualCurrencyBalance, string userLevel,
            string rtpCash);

        public abstract void SendEvent(string eventName, Dictionary<string, string> properties);
    }
}
