/*
 * Gets a one-shot coarse device position through Unity's location service, and shows popups that
 * lead the user to system settings when location is off, permission is missing or the service
 * fails. GetLocation starts the service and checks its status once per second for up to 15
 * seconds. On success it stores the fix in Preferences, logs an analytics event, stops the service
 * and returns latitude and longitude. Timeouts and unexpected states go through
 * ShowLocationErrorAndRetryIfNeed, which stops the service, waits for the user's choice in a popup
 * and then either calls GetLocation again or returns null. IsAndroidPermissionGranted is a
 * separate check, and GetLocation does not call it itself.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using IxbeLor.Core.Navigation;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace IxbeLor.Managers {
    /// <summary>
    /// Immutable latitude and longitude pair returned by GetLocation, holding the values read from
    /// Unity's LastLocationInfo.
    /// </summary>
    public class LocationData {
        public LocationData(float latitude, float longitude) {
            Latitude = latitude;
            Longitude = longitude;
        }

        public float Latitude { get; }
        public float Longitude { get; }
    }

    public class LocationManager : LazySingleton<LocationManager> {
        private const string LocationPermission = "android.permission.ACCESS_COARSE_LOCATION";
        /// <summary>
        /// Both this and the next value go to Input.location.Start: the desired accuracy, and the
        /// minimum movement in meters before the service updates.
        /// </summary>
        private const float DesiredAccuracyInMeters = 500;
        private const float UpdateDistanceInMeters = 500;
        /// <summary>
        /// Upper limit on the one-second waits while the service is initializing, so the retry
        /// popup comes after about 15 seconds.
        /// </summary>
        private const int MaxPeriodOfTryLocationInitSec = 15;

        /// <summary>
        /// Returns true only when the coarse location permission is already granted or is granted
        /// by the request made in the ShouldAsk case. On refusal or denial it shows a popup whose
        /// button opens app settings, and returns false. Any status not matched below also gives
        /// false.
        /// </summary>
        public bool IsAndroidPermissionGranted(string requestText) {
            switch (AndroidRuntimePermissions.CheckPermission(LocationPermission)) {
                case AndroidRuntimePermissions.Permission.ShouldAsk: {
                    var requestPermissionResult = AndroidRuntimePermissions.RequestPermission(LocationPermission);
                    if (requestPermissionResult == AndroidRuntimePermissions.Permission.Granted) {
                        return true;
                    }

                    PopupNavManager.Instance.ShowInfoPopup(
                        "Location",
                        requestText,
                        "Settings",
                        AndroidRuntimePermissions.OpenSettings);
                    return false;
                }
                case AndroidRuntimePermissions.Permission.Granted:
                    return true;
                case AndroidRuntimePermissions.Permission.Denied: {
                    PopupNavManager.Instance.ShowInfoPopup(
                        "Location",
                        requestText,
                        "Settings",
                        AndroidRuntimePermissions.OpenSettings);
                    return false;
                }
            }

            return false;
        }

        [ItemCanBeNull]
        public async Task<LocationData> GetLocation(string requestText) {
            // With location switched off for the whole device there is nothing to start. The
            // popup's button opens Android's location source settings through the current Unity
            // activity, and the method returns null at once without waiting for the user.
            if (!Input.location.isEnabledByUser) {
                PopupNavManager.Instance.ShowInfoPopup(
                    "Location",
                    requestText,
                    "Settings",
                    () => {
                        var javaClass = new
                            AndroidJavaClass("com.unity3d.player.UnityPlayer");
                        var currentActivity =
                            javaClass.GetStatic<AndroidJavaObject>("currentActivity");
                        var intent = new
                            AndroidJavaObject(
                                "android.content.Intent",
                                "android.settings.LOCATION_SOURCE_SETTINGS");
                        currentActivity.Call("startActivity", intent);
                    });

                return null;
            }

            Input.location.Start(DesiredAccuracyInMeters, UpdateDistanceInMeters);

            var maxWait = MaxPeriodOfTryLocationInitSec;
            // Each pass waits one second without blocking the main thread. The loop ends when the
            // status leaves Initializing or after 15 passes, which leaves maxWait at 0.
            while (Input.location.status == LocationServiceStatus.Initializing && maxWait > 0) {
                await Task.Delay(1000);
                maxWait--;
            }

            if (maxWait < 1) {
                // Initialization has timed out.
                return await ShowLocationErrorAndRetryIfNeed(requestText);
            }

            switch (Input.location.status) {
                case LocationServiceStatus.Running: {
                    Debug.LogFormat("Location service live. status {0}", Input.location.status);
                    Debug.LogFormat("Location: " + Input.location.lastData.latitude + " " +
                                    Input.location.lastData.longitude + " " +
                                    Input.location.lastData.altitude + " " +
                                    Input.location.lastData.horizontalAccuracy + " " +
                                    Input.location.lastData.timestamp);

                    // The fix is also saved with a UTC timestamp before the service is stopped.
                    LazySingleton<Preferences>.Instance.LocationData = new Preferences.LocationDataState(DateTime.UtcNow, Input.location.lastData.latitude, Input.location.lastData.longitude);

                    MonoSingleton<Analytics>.Instance.LogEvent(
                        "shared",
                        "location");

                    // LastLocationInfo is a struct, so this local keeps the values read here after
                    // Stop.
                    var lastData = Input.location.lastData;
                    Input.location.Stop();
                    return new LocationData(lastData.latitude, lastData.longitude);
                }
                case LocationServiceStatus.Initializing:
                    return await ShowLocationErrorAndRetryIfNeed(requestText);
                // A failed service gets the settings popup instead of the retry popup, and the
                // method returns null without offering a retry.
                case LocationServiceStatus.Failed: {
                    PopupNavManager.Instance.ShowInfoPopup(
                        "Location",
                        requestText,
                        "Settings",
                        AndroidRuntimePermissions.OpenSettings);
                    Input.location.Stop();
                    return null;
                }
            }

            // Any other status, such as Stopped, falls through to the retry popup.
            return await ShowLocationErrorAndRetryIfNeed(requestText);
        }

        /// <summary>
        /// The popup's two callbacks complete the same TaskCompletionSource, true for Retry and
        /// false for the second callback. TrySetResult ignores any completion after the first.
        /// Retry calls GetLocation again, so repeated retries chain further awaits until a fix, a
        /// null path or a decline ends them.
        /// </summary>
        private async Task<LocationData> ShowLocationErrorAndRetryIfNeed(string requestText) {
            Input.location.Stop();
            var tcs = new TaskCompletionSource<bool>();

            PopupNavManager.Instance.ShowInfoPopup(
                "Location",
                $"Sorry! We couldn’t detect your location. Please try again!",
                "Retry",
                () => tcs.TrySetResult(true),
                true,
                () => tcs.TrySetResult(false));

            if (await tcs.Task) {
                return await GetLocation(requestText);
            }

            return null;
        }
    }
}
