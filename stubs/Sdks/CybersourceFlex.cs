// Stand-in for the Cybersource Flex Android plugin: the Java class that the project's FlexAndroidPluginBridge
// creates through AndroidJavaObject. Like the plugin it only tokenizes, it takes no payment: a card number that
// passes its check (Luhn) gets a transient token made from the card (expiry, masked number, ending in the last four
// digits); any other gets the callback's failure. It answers on the main thread, a moment later, as the plugin would.
using System.Linq;
using UnityEngine;

namespace com.velrovo.gameservices.cybersourceflexwrapper
{
    public class CybersourceFlexWrapper
    {
        public void CreateTransientToken(string jwt, string cardNumber, string securityCode, string expirationMonth, string expirationYear, AndroidJavaProxy callback)
        {
            string number = cardNumber ?? "";
            bool valid = number.Length >= 12 && number.All(char.IsDigit)
                && number.Reverse().Select((c, i) => i % 2 == 0 ? c - '0' : "0246813579"[c - '0'] - '0').Sum() % 10 == 0;
            string token = valid ? $"tt-{expirationMonth}{expirationYear}-{number.Substring(0, 6)}{new string('X', number.Length - 10)}{number.Substring(number.Length - 4)}" : null;
            Sdks.SdkConsole.Print("Cybersource", $"transient token for card ending {number.Substring(System.Math.Max(0, number.Length - 4))}: {token ?? "none, invalid card number"}");
            Sdks.SdkConsole.Later(() => callback.Invoke(valid ? "OnSuccess" : "OnFailure", new object[] { token ?? "Invalid card number." }));
        }
    }
}
