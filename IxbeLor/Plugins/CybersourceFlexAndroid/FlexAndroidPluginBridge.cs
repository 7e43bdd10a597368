/*
 * Calls a Java wrapper class through Unity's JNI bridge to create a transient card token. It
 * passes along a proxy that implements the Java callback interface, and the proxy routes the Java
 * OnSuccess and OnFailure calls to the C# delegates supplied.
 */
using System;
using UnityEngine;

namespace IxbeLor.Plugins.CybersourceFlexAndroid
{
    public class FlexAndroidPluginBridge
    {
        private readonly AndroidJavaObject _pluginInstance;

        public FlexAndroidPluginBridge()
        {
            // The Java wrapper is created in the constructor, so each bridge owns one Java
            // instance.
            _pluginInstance = new AndroidJavaObject("com.velrovo.gameservices.cybersourceflexwrapper.CybersourceFlexWrapper");
        }
        
        public void CreateTransientToken(string jwt, string cardNumber, string securityCode, string expirationMonth, string expirationYear, Action<string> onSuccess, Action<string> onFailed)
        {
            // The field is set only in the constructor, so this check matters only if construction
            // left it null; onFailed then receives a fixed message.
            if (_pluginInstance == null)
            {
                onFailed?.Invoke("CybersourceFlexWrapper plugin Instance Error");
                return;
            }

            // Arguments follow the Java method's order: token, card number and security code, then
            // expiry month and year.
            _pluginInstance.Call("CreateTransientToken", jwt, cardNumber, securityCode, expirationMonth, expirationYear, new TokenCreationCallbackJavaProxy(onSuccess, onFailed));
        }

        private class TokenCreationCallbackJavaProxy : AndroidJavaProxy
        {
            private readonly Action<string> _onSuccess;
            private readonly Action<string> _onFailure;

            /// <summary>
            /// The base constructor names the Java interface this proxy implements; Java calls on
            /// it are matched by method name to OnSuccess and OnFailure below.
            /// </summary>
            public TokenCreationCallbackJavaProxy(Action<string> onSuccess, Action<string> onFailure) : base("com.velrovo.gameservices.cybersourceflexwrapper.TokenCreationCallback")
            {
                _onSuccess = onSuccess;
                _onFailure = onFailure;
            }

            // ReSharper disable once InconsistentNaming
            // ReSharper disable once UnusedMember.Local
            public void OnSuccess(string token)
            {
                _onSuccess(token);
            }

            // ReSharper disable once InconsistentNaming
            // ReSharper disable once UnusedMember.Local
            public void OnFailure(string error)
            {
                _onFailure(error);
            }
        }
    }
}
