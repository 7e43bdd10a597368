/*
 * Forwards each handled exception to both the Unity console and Firebase Crashlytics as a
 * non-fatal report. Init lazily creates one shared instance, and later calls return that same
 * object.
 */
using System;
using Firebase.Crashlytics;
using UnityEngine;

namespace IxbeLor.CrashlyticsManagement
{
    /// <summary>
    /// Reports handled exceptions to Firebase Crashlytics.
    /// </summary>
    public class CrashlyticsManager
    {
        private static CrashlyticsManager _instance;

        public static CrashlyticsManager Init()
        {
            return _instance ??= new CrashlyticsManager();
        }

        public void LogException(Exception exception)
        {
            Debug.LogException(exception);
            Crashlytics.LogException(exception);
        }
    }
}
