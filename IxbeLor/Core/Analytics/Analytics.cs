/*
 * Fans analytics out to a serialized list of trackers: Init hands the SDK configuration to each
 * tracker, and every LogEvent reaches each tracker in list order. The long LogEvent overload turns
 * named optional fields into a dictionary keyed by lower-case names such as id_string before
 * forwarding. User identification goes only to a SegmentAnalyticsTracker in the list, if one
 * exists. IdentifyUserInsideApp first gathers the values from the user, session, wallet and
 * progression managers. Identification failures are caught and logged as warnings instead of
 * thrown.
 */
using System.Collections.Generic;
using IxbeLor.Configuration;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Managers;
using IxbeLor.Progression.Managers;
using IxbeLor.User.Managers;
using IxbeLor.UserWallet.Data;
using IxbeLor.UserWallet.Managers;
using UnityEngine;

namespace IxbeLor.Core.Analytics
{
    public partial class Analytics : MonoSingleton<Analytics>
    {
        /// <summary>
        /// Filled in the Unity inspector, and its order is the order in which trackers get Init and
        /// events. An empty list turns every call into a no-op.
        /// </summary>
        [SerializeField] private List<AnalyticsTracker> trackers = new List<AnalyticsTracker>();

        /// <summary>
        /// Call before any LogEvent, because the Segment tracker creates its bridge in Init and
        /// logs through that bridge.
        /// </summary>
        public void Init(SDKConfiguration sdkConfiguration)
        {
            foreach (AnalyticsTracker tracker in trackers)
            {
                tracker.Init(sdkConfiguration);
            }
        }

        public void LogEvent(string eventName, Dictionary<string, string> payload)
        {
            LogEventInternal(eventName, payload);
        }

        /// <summary>
        /// Each optional argument becomes one entry only when IsNullOrEmpty is false for it, and
        /// action becomes the event name. For example, a call that sets only action and screen
        /// sends a payload with the single key screen.
        /// </summary>
        public void LogEvent(string action, string @object = null, string screen = null, string value1 = null,
            string value2 = null, string direction = null, string idString = null, string realCash = null,
            string bonusCash = null, string token = null, string xp = null, string misc = null, string name = null)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();

            if (!@object.IsNullOrEmpty())
                properties.Add("object", @object);

            if (!screen.IsNullOrEmpty())
                properties.Add("screen", screen);

            if (!value1.IsNullOrEmpty())
                properties.Add("value1", value1);

            if (!value2.IsNullOrEmpty())
                properties.Add("value2", value2);

            if (!direction.IsNullOrEmpty())
                properties.Add("direction", direction);

            if (!idString.IsNullOrEmpty())
                properties.Add("id_string", idString);

            if (!realCash.IsNullOrEmpty())
                properties.Add("real_cash", realCash);

            if (!bonusCash.IsNullOrEmpty())
                properties.Add("bonus_cash", bonusCash);

            if (!token.IsNullOrEmpty())
                properties.Add("token", token);

            if (!xp.IsNullOrEmpty())
                properties.Add("xp", xp);

            if (!misc.IsNullOrEmpty())
                properties.Add("misc", misc);

            if (!name.IsNullOrEmpty())
                properties.Add("name", name);

            // Resolves to the dictionary overload, since properties is a Dictionary<string,
            // string>.
            LogEvent(action, properties);
        }

        /// <summary>
        /// The same dictionary instance goes to every tracker, so a tracker that changes it changes
        /// what later trackers receive.
        /// </summary>
        private void LogEventInternal(string eventName, Dictionary<string, string> payload)
        {
            foreach (var t in trackers)
            {
                t.LogEvent(eventName, payload);
            }
        }

        /// <summary>
        /// Formats one quoted pair; for example, ToKvpFormat("level", 3) returns "level": "3".
        /// </summary>
        public static string ToKvpFormat(object key, object value)
        {
            return $"\"{key}\": \"{value}\"";
        }

        /// <summary>
        /// Only the Segment tracker has an identify call, so it is looked up by type; if the list
        /// has none, nothing happens. Find returns the first match only.
        /// </summary>
        public void IdentifyUserOnAppStartup(string userId, string sessionId, string email = null, string phone = null,
            string realCashBalance = null, string bonusCashBalance = null, string virtualCurrencyBalance = null,
            string userLevel = null, string rtpCash = null)
        {
            try
            {
                var segmentAnalyticsTracker =
                    trackers.Find(t => t is SegmentAnalyticsTracker) as SegmentAnalyticsTracker;

                if (segmentAnalyticsTracker != null)
                    segmentAnalyticsTracker.IdentifyUserOnAppStartup(userId, sessionId, email, phone, realCashBalance,
                        bonusCashBalance, virtualCurrencyBalance, userLevel, rtpCash);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning($"Can't identify user ({userId}), reason: {e.Message}, {e.StackTrace}");
            }
        }

        /// <summary>
        /// Builds the identify values from current manager state and leaves rtpCash null, which the
        /// Segment tracker sends as an empty string.
        /// </summary>
        public void IdentifyUserInsideApp()
        {
            try
            {
                // If UserData is null, this line throws and the catch below logs a warning instead
                // of identifying.
                string userId = UserManager.Instance.UserData.UserId;
                string email = UserManager.Instance.UserData?.Email ?? "";
                string sessionId = SessionManager.Instance.CurrentSessionId;
                string phone = UserManager.Instance.UserData?.PhoneNumber ?? "";
                string realCashBalance =
                    $"{UserWalletManager.Instance.GetUserWallet(CurrencyType.Cash)}";
                string bonusCashBalance =
                    $"{UserWalletManager.Instance.GetUserWallet(CurrencyType.BonusCash)}";
                string virtualCurrencyBalance =
                    $"{UserWalletManager.Instance.GetUserWallet(CurrencyType.VirtualCurrency)}";
                // A null UserProgression interpolates to an empty string rather than throwing.
                string userLevel =
                    $"{ProgressionManager.Instance.UserProgression?.Level}";
                string rtpCash = null;
                // Segment failures are caught inside that call, so this catch only covers failures
                // while reading the managers.
                IdentifyUserOnAppStartup(userId, sessionId, email, phone, realCashBalance, bonusCashBalance,
                    virtualCurrencyBalance, userLevel, rtpCash);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning($"Can't identify user. Reason: {e.Message}, {e.StackTrace}");
            }
        }
    }
}
