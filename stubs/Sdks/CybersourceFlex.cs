// Stand-in for the Cybersource Flex Android plugin: the Java class that the project's FlexAndroidPluginBridge
// creates through AndroidJavaObject. Billing is unpaid here: it never makes a card token, it answers the
// callback's failure (on the main thread, a moment later, as the plugin would).
using UnityEngine;

namespace com.velrovo.gameservices.cybersourceflexwrapper
{
    public class CybersourceFlexWrapper
    {
        public void CreateTransientToken(string jwt, string cardNumber, string securityCode, string expirationMonth, string expirationYear, AndroidJavaProxy callback)
        {
            Sdks.SdkConsole.Print("Cybersource", $"transient token for card ending {cardNumber?.Substring(System.Math.Max(0, cardNumber.Length - 4))}: none");
            Sdks.SdkConsole.Later(() => callback.Invoke("OnFailure", new object[] { "Card payments are not available." }));
        }
    }
}
