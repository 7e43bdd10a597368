// Stand-in for the AppsFlyer Unity SDK (AppsFlyerSDK): prints what it is sent. An invite link is made
// at once (a OneLink URL holding the link's parameters). A link the app is opened with
// (Application.deepLinkActivated) is reported as an app-open attribution with the link's query parameters
// (its pid as media_source), as OneLink deep links are.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Sdks;
using UnityEngine;

namespace AppsFlyerSDK
{
    public interface IAppsFlyerConversionData
    {
        void onConversionDataSuccess(string conversionData);

        void onConversionDataFail(string error);

        void onAppOpenAttribution(string attributionData);

        void onAppOpenAttributionFailure(string error);
    }

    public interface IAppsFlyerUserInvite
    {
        void onInviteLinkGenerated(string link);

        void onInviteLinkGeneratedFailure(string error);

        void onOpenStoreLinkGenerated(string link);
    }

    public static class AFInAppEvents
    {
        public const string PURCHASE = "af_purchase";
    }

    public static class AppsFlyer
    {
        private const string Name = "AppsFlyer";

        private static string _oneLinkId;
        private static IAppsFlyerConversionData _conversionDataListener;

        public static void setIsDebug(bool shouldEnable)
        {
            SdkConsole.Print(Name, $"debug: {shouldEnable}");
        }

        public static void initSDK(string devKey, string appID, MonoBehaviour gameObject)
        {
            SdkConsole.Print(Name, $"init: dev key {devKey}, app id {appID}");
            if (_conversionDataListener == null)
            {
                Application.deepLinkActivated += OnDeepLinkActivated;
            }

            _conversionDataListener = gameObject as IAppsFlyerConversionData;
        }

        public static void setAppInviteOneLinkID(string oneLinkId)
        {
            _oneLinkId = oneLinkId;
            SdkConsole.Print(Name, $"invite OneLink id: {oneLinkId}");
        }

        /// <summary>
        /// No conversion data follows here: onConversionDataSuccess and onConversionDataFail are
        /// never called, whereas AppsFlyer delivers one of them to the listener after the SDK
        /// starts.
        /// </summary>
        public static void startSDK()
        {
            SdkConsole.Print(Name, "start");
        }

        public static void sendEvent(string eventName, Dictionary<string, string> eventValues)
        {
            SdkConsole.Print(Name, $"event {eventName}: {JsonSerializer.Serialize(eventValues)}");
        }

        public static void generateUserInviteLink(Dictionary<string, string> parameters, MonoBehaviour gameObject)
        {
            var query = string.Join("&", new[] { "pid=af_app_invites" }.Concat((parameters ?? new Dictionary<string, string>())
                .Select(p => $"{Uri.EscapeDataString(p.Key)}={Uri.EscapeDataString(p.Value ?? string.Empty)}")));
            var link = $"https://app.onelink.me/{_oneLinkId}?{query}";
            SdkConsole.Print(Name, $"invite link: {link}");
            var listener = gameObject as IAppsFlyerUserInvite;
            SdkConsole.Later(() => listener?.onInviteLinkGenerated(link));
        }

        public static Dictionary<string, object> CallbackStringToDictionary(string str)
        {
            return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(str)
                .ToDictionary(p => p.Key, p => ToValue(p.Value));
        }

        private static object ToValue(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return element.TryGetInt64(out var number) ? number : element.GetDouble();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return element.GetBoolean();
                case JsonValueKind.Null:
                    return null;
                // In this stub, nested objects and arrays come back as their raw JSON text, while
                // AppsFlyer's own parser turns them into nested dictionaries and lists.
                default:
                    return element.GetRawText();
            }
        }

        private static void OnDeepLinkActivated(string url)
        {
            var start = url.IndexOf('?');
            var data = new Dictionary<string, string>();
            if (start >= 0)
            {
                foreach (var pair in url.Substring(start + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    var parts = pair.Split('=', 2);
                    data[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty;
                }
            }

            if (data.TryGetValue("pid", out var mediaSource) && !data.ContainsKey("media_source"))
            {
                data["media_source"] = mediaSource;
            }

            var attribution = JsonSerializer.Serialize(data);
            SdkConsole.Print(Name, $"app open attribution: {attribution}");
            _conversionDataListener?.onAppOpenAttribution(attribution);
        }
    }
}
