// Stand-in for Firebase Crashlytics (Firebase.Crashlytics): prints what it is sent.
using System;
using Sdks;

namespace Firebase.Crashlytics
{
    public static class Crashlytics
    {
        public static void SetUserId(string identifier)
        {
            SdkConsole.Print("Firebase Crashlytics", $"user id: {identifier}");
        }

        public static void LogException(Exception exception)
        {
            SdkConsole.Print("Firebase Crashlytics", $"exception: {exception}");
        }
    }
}
