/*
 * Holds process-wide entry points. Initialize creates one persistent GameObject, and only on its
 * first call. The AppsFlyer and Assetario properties create their managers on first read unless a
 * value was assigned first, and Analytics forwards to its singleton.
 */
using System;
using IxbeLor.Core.AppsFlyer;
using IxbeLor.Core.Assetario;
using IxbeLor.Core.Analytics;
using UnityEngine;

namespace IxbeLor
{
    public static class BELTAREL
    {
        private static bool initialized = false;
        private static GameObject gameObject = null;
        private static AppsFlyerManager appsFlyer;
        private static AssetarioManager _assetario;

        public static void Initialize()
        {
            // A second call logs an error and returns without creating another GameObject.
            if (initialized)
            {
                Debug.LogError("[BELTAREL]is initialized");
                return;
            }
            
            initialized = true;

            CreateGameObject();
        }
        
        internal static GameObject GameObject => gameObject;

        private static void CreateGameObject()
        {
            gameObject = new GameObject("IxbeLor");

            // Keeps the object alive across scene loads.
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
        }
        
        private static AppsFlyerManager CreateAppsFlyer()
        {
            // ??= creates the manager only while the field is null, so assigning null through the
            // setter makes the next read create a fresh one.
            return appsFlyer ??= new AppsFlyerManager();
        }

        private static AssetarioManager CreateAssetario()
        {
            return _assetario ??= new AssetarioManager();
        }

        public static AppsFlyerManager AppsFlyer
        {
            get => CreateAppsFlyer();
            set => appsFlyer = value;
        }

        public static AssetarioManager Assetario
        {
            get => CreateAssetario();
            set => _assetario = value;
        }
        
        public static Analytics     Analytics     => Analytics.Instance;
    }
}
