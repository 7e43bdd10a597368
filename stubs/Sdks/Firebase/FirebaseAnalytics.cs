// Stand-in for Firebase Analytics (Firebase.Analytics): prints every event and user id it is sent.
using System.Globalization;
using System.Linq;
using Sdks;

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public const string EventJoinGroup = "join_group";
        public const string EventPurchase = "purchase";
        public const string ParameterCurrency = "currency";
        public const string ParameterGroupId = "group_id";
        public const string ParameterItemId = "item_id";
        public const string ParameterTransactionId = "transaction_id";
        public const string ParameterValue = "value";

        public static void SetUserId(string userId)
        {
            SdkConsole.Print("Firebase Analytics", $"user id: {userId}");
        }

        public static void LogEvent(string name, string parameterName, string parameterValue)
        {
            LogEvent(name, new Parameter(parameterName, parameterValue));
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            var text = string.Join(", ", (parameters ?? new Parameter[0]).Select(p => $"{p.Name}={p.Value}"));
            SdkConsole.Print("Firebase Analytics", $"event {name}: {text}");
        }
    }

    public class Parameter
    {
        internal readonly string Name;
        internal readonly string Value;

        public Parameter(string parameterName, string parameterValue)
        {
            Name = parameterName;
            Value = parameterValue;
        }

        /// <summary>
        /// Unlike Firebase, which keeps this value a number, the stub stores it as
        /// invariant-culture text, so 9.99 prints as value=9.99.
        /// </summary>
        public Parameter(string parameterName, double parameterValue)
        {
            Name = parameterName;
            Value = parameterValue.ToString(CultureInfo.InvariantCulture);
        }
    }
}
