// Stand-in for the Braze (formerly Appboy) Unity SDK binding (Appboy.AppboyBinding): prints the user
// data it is sent.
using System.Globalization;
using Sdks;

namespace Appboy
{
    public static class AppboyBinding
    {
        private const string Name = "Braze";

        /// <summary>
        /// Unlike Braze, which makes this id the current user for the attributes that follow, the
        /// stub keeps nothing and only prints it.
        /// </summary>
        public static void ChangeUser(string userId)
        {
            SdkConsole.Print(Name, $"user: {userId}");
        }

        public static void SetUserEmail(string email)
        {
            SdkConsole.Print(Name, $"email: {email}");
        }

        public static void SetUserPhoneNumber(string phoneNumber)
        {
            SdkConsole.Print(Name, $"phone number: {phoneNumber}");
        }

        public static void SetCustomUserAttribute(string key, string value)
        {
            SdkConsole.Print(Name, $"attribute {key} = {value}");
        }

        public static void SetCustomUserAttribute(string key, bool value)
        {
            SdkConsole.Print(Name, $"attribute {key} = {value}");
        }

        public static void SetCustomUserAttribute(string key, float value)
        {
            SdkConsole.Print(Name, $"attribute {key} = {value.ToString(CultureInfo.InvariantCulture)}");
        }
    }
}
