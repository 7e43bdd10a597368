/*
 * Unity component that receives AppsFlyer SDK callbacks and relays them to Action fields assigned
 * by its owner. Invite link success and failure pass their string straight through. Conversion and
 * app-open attribution strings are first parsed into dictionaries with the SDK's
 * CallbackStringToDictionary. The store link callback and the conversion and attribution failure
 * callbacks take no action.
 */
using System;
using System.Collections.Generic;
using AppsFlyerSDK;
using UnityEngine;

namespace IxbeLor.Core.AppsFlyer
{
    public class AppsFlyerHelper : MonoBehaviour, IAppsFlyerUserInvite, IAppsFlyerConversionData
    {
        /// <summary>
        /// These are public fields rather than events, so assigning one replaces any earlier
        /// handler; AppsFlyerManager.InitHelper sets all four.
        /// </summary>
        public Action<string> UserInviteLinkGenerated;
        public Action<string> UserInviteLinkGeneratedFailure;

        public Action<Dictionary<string, object>> ConversionDataSuccess;
        public Action<Dictionary<string, object>> AppOpenAttribution;

        public void onInviteLinkGenerated(string link)
        {
            UserInviteLinkGenerated?.Invoke(link);
        }

        public void onInviteLinkGeneratedFailure(string error)
        {
            UserInviteLinkGeneratedFailure?.Invoke(error);
        }

        public void onOpenStoreLinkGenerated(string link)
        {
        }

        public void onConversionDataSuccess(string conversionData)
        {
            Dictionary<string, object> conversionDataDictionary = AppsFlyerSDK.AppsFlyer.CallbackStringToDictionary(conversionData);
            ConversionDataSuccess?.Invoke(conversionDataDictionary);
        }

        public void onConversionDataFail(string error)
        {
        }

        public void onAppOpenAttribution(string attributionData)
        {
            Dictionary<string, object> attributionDataDictionary = AppsFlyerSDK.AppsFlyer.CallbackStringToDictionary(attributionData);
            AppOpenAttribution?.Invoke(attributionDataDictionary);
        }

        public void onAppOpenAttributionFailure(string error)
        {
        }
    }
}
