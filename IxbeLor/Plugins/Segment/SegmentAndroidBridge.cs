/*
 * Implements the Segment bridge on Android. InitSegment creates a Java plugin object, and identify
 * and track calls are forwarded to it over JNI. InitSegment must run first: until pluginInstance
 * is set, the other calls only log an error. Event properties are copied into a java.util.HashMap
 * before they are passed on.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IxbeLor.Plugins.Segment
{
    public class SegmentAndroidBridge : BaseSegmentBridge
    {
        private AndroidJavaClass unityClass;
        private AndroidJavaObject unityActivity;
        private AndroidJavaObject pluginInstance;
        
        public override void InitSegment(string sdkKey)
        {
            unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            unityActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
            pluginInstance = new AndroidJavaObject("com.velrovo.gameservices.segmentevents.SegmentEvents");
            // On success, the current Unity activity is handed to the plugin's static
            // receiveUnityActivity before setup is called with the key.
            if (CheckPluginInstanceStatus())
            {
                Debug.LogWarning("SegmentEvents plugin instantiated successfully");
                pluginInstance.CallStatic("receiveUnityActivity", unityActivity);
                pluginInstance.Call("setup", sdkKey);
            }
        }

        public override void IdentifyUser(string userId, string email, string sessionId, string phone,
            string realCashBalance, string bonusCashBalance, string virtualCurrencyBalance, string userLevel,
            string rtpCash)
        {
            if (CheckPluginInstanceStatus())
            {
                pluginInstance.Call("identify", userId, email, sessionId, phone, realCashBalance, bonusCashBalance,
                    virtualCurrencyBalance, userLevel);
            }
        }

        public override void SendEvent(string eventName, Dictionary<string, string> properties)
        {
            if (CheckPluginInstanceStatus())
            {
                // Properties are converted to a new Java map on every call.
                pluginInstance.Call("track", eventName, ConvertDictionaryToJavaMap(properties));
            }
        }

        private bool CheckPluginInstanceStatus()
        {
            if (pluginInstance != null) return true;
            
            Debug.LogError("SegmentEvents plugin Instance Error");
            return false;
        }

        /// <summary>
        /// An empty dictionary yields an empty HashMap.
        /// </summary>
        private static AndroidJavaObject ConvertDictionaryToJavaMap(Dictionary<string, string> dictionary)
        {
            var javaMap = new AndroidJavaObject("java.util.HashMap");
            // Looks up HashMap.put(Object, Object) once by its JNI signature, then calls it for
            // each pair through raw JNI.
            var putMethodId = AndroidJNIHelper.GetMethodID(javaMap.GetRawClass(), "put",
                "(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");
            foreach (var pair in dictionary)
            {
                // Each key and value is converted into a JNI argument, and the previous value that
                // put returns is ignored.
                AndroidJNI.CallObjectMethod(javaMap.GetRawObject(), putMethodId,
                    AndroidJNIHelper.CreateJNIArgArray(new object[] {pair.Key, pair.Value}));
            }

            return javaMap;
        }
    }
}
