/*
 * Sets up and wraps the AppsFlyer SDK. Init creates a helper GameObject whose callbacks route back
 * into this class, then configures and starts the SDK with the current environment's keys.
 * Conversion and app-open attribution data are logged and re-raised as events for registered
 * handlers. GenerateInviteLink turns the SDK's callback-based link generation into an awaitable
 * task, using a TaskCompletionSource that the helper's success or failure callback completes. Init
 * must run first so that the helper exists.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppsFlyerSDK;
using IxbeLor.Configuration;
using IxbeLor.Managers;
using UnityEngine;

namespace IxbeLor.Core.AppsFlyer
{
    public class AppsFlyerManager
    {
        /// <summary>
        /// Starts with an empty delegate, so the Invoke calls below need no null check.
        /// </summary>
        public event Action<Dictionary<string, object>> ConversionDataReceived = delegate { };
        public event Action<Dictionary<string, object>> AppOpenAttribution = delegate { };
        /// <summary>
        /// Holds only the most recent request: a new GenerateInviteLink call replaces it, and the
        /// next callback completes whichever task is stored at that time.
        /// </summary>
        private TaskCompletionSource<(bool campaignSaved, string error)> _inviteLinkTcs;
        
        protected AppsFlyerHelper AppsFlyerHelper;

        public virtual void Init()
        {
            // The helper is created first because initSDK takes it as the conversion data
            // listener.
            InitHelper();
            
            SDKConfiguration sdkConfig = GameServiceManager.Instance.SDKConfiguration;
            AppsFlyerSDK.AppsFlyer.setIsDebug(sdkConfig.IsDevelopmentBuild);
            AppsFlyerSDK.AppsFlyer.initSDK(sdkConfig.ThirdPartyConfiguration.GetAppsFlyerSdkKey(sdkConfig.CurrentEnvironment),
                sdkConfig.ThirdPartyConfiguration.GetAppsFlyerData(sdkConfig.CurrentEnvironment).GetAppId(), AppsFlyerHelper);

            AppsFlyerSDK.AppsFlyer.setAppInviteOneLinkID(sdkConfig.ThirdPartyConfiguration
                .GetAppsFlyerData(sdkConfig.CurrentEnvironment).ReferralData.OneLinkID);

            AppsFlyerSDK.AppsFlyer.startSDK();
        }
        
        /// <summary>
        /// Unsubscribing first means registering the same handler twice still delivers each
        /// callback only once.
        /// </summary>
        public void RegisterDataHandler(IAppsFlyerConversionDataHandler dataHandler)
        {
            ConversionDataReceived -= dataHandler.OnConversionDataReceived;
            AppOpenAttribution -= dataHandler.OnAppOpenAttribution;
            
            ConversionDataReceived += dataHandler.OnConversionDataReceived;
            AppOpenAttribution += dataHandler.OnAppOpenAttribution;
        }

        public void SendEvent(string eventName, Dictionary<string, string> payload)
        {
            AppsFlyerSDK.AppsFlyer.sendEvent(eventName, payload);
        }

        /// <summary>
        /// The task completes only when a success or failure callback arrives. The tuple's string
        /// is the link on success and the error text on failure.
        /// </summary>
        public async Task<(bool campaignSaved, string error)> GenerateInviteLink(
            AppsFlyerInviteLinkData inviteLinkData)
        {
            _inviteLinkTcs = new TaskCompletionSource<(bool campaignSaved, string error)>();
            AppsFlyerSDK.AppsFlyer.generateUserInviteLink(inviteLinkData.GetPayloadData(), AppsFlyerHelper);
            return await _inviteLinkTcs.Task;
        }

        protected void InitHelper()
        {
            GameObject helperGameObject = new GameObject("AppsFlyerHelper")
            {
                transform =
                {
                    parent = BELTAREL.GameObject.transform
                }
            };
            
            AppsFlyerHelper = helperGameObject.AddComponent<AppsFlyerHelper>();
            AppsFlyerHelper.UserInviteLinkGenerated = OnUserInviteLinkGenerated;
            AppsFlyerHelper.UserInviteLinkGeneratedFailure = OnUserInviteLinkGeneratedFailure;
            AppsFlyerHelper.ConversionDataSuccess = OnConversionDataSuccess;
            AppsFlyerHelper.AppOpenAttribution = OnAppOpenAttribution;
        }

        protected void OnConversionDataSuccess(Dictionary<string, object> data)
        {
            // Logs the payload at error level, one line per key, before raising the event.
            Debug.LogError($"Conversion MAIN GG : {data.Count}");

            foreach (var item in data)
            {
                Debug.LogError($"Key : {item.Key}, Value : {item.Value}");
            }
            
            ConversionDataReceived.Invoke(data);
        }

        protected void OnAppOpenAttribution(Dictionary<string, object> data)
        {
            Debug.LogError($"Attribution MAIN GG : {data.Count}");

            foreach (var item in data)
            {
                Debug.LogError($"Key : {item.Key}, Value : {item.Value}");
            }

            AppOpenAttribution.Invoke(data);
        }

        protected void OnUserInviteLinkGenerated(string userInviteLink)
        {
            // TrySetResult ignores a second result for the same task, and the null check covers
            // callbacks that arrive before any request.
            _inviteLinkTcs?.TrySetResult((true, userInviteLink));
        }

        protected void OnUserInviteLinkGeneratedFailure(string error)
        {
            // A failure completes the task normally with false rather than faulting it, so callers
            // check the flag instead of catching.
            _inviteLinkTcs?.TrySetResult((false, error));
        }
    }
}
