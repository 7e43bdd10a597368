// Stand-in for the AppLovin MAX Unity plugin (MaxSdkBase, MaxSdkAndroid, MaxSdkCallbacks): initializes,
// prints what it is asked, and never has an ad ready (no ad ever loads, none is shown).
using System;
using Sdks;

public abstract class MaxSdkBase
{
    /// <summary>
    /// This stub's configuration carries no values at all, while the MAX SDK fills it with details
    /// such as whether initialization succeeded and the user's country code.
    /// </summary>
    public class SdkConfiguration
    {
    }

    public class AdInfo
    {
        public string AdUnitIdentifier { get; internal set; }

        public string AdFormat { get; internal set; }

        public string NetworkName { get; internal set; }

        public string Placement { get; internal set; }

        public double Revenue { get; internal set; }
    }

    public class ErrorInfo
    {
    }

    public class Reward
    {
    }
}

public class MaxSdkAndroid : MaxSdkBase
{
    private const string Name = "AppLovin MAX";

    public static void SetSdkKey(string sdkKey)
    {
        SdkConsole.Print(Name, $"sdk key: {sdkKey}");
    }

    public static void InitializeSdk()
    {
        SdkConsole.Print(Name, "initialize");
        SdkConsole.Later(() => MaxSdkCallbacks.RaiseSdkInitialized(new SdkConfiguration()));
    }

    public static void SetUserId(string userId)
    {
        SdkConsole.Print(Name, $"user id: {userId}");
    }

    /// <summary>
    /// No load event follows here: neither OnAdLoadedEvent nor OnAdLoadFailedEvent is ever raised,
    /// whereas MAX answers each load with one of them.
    /// </summary>
    public static void LoadRewardedAd(string adUnitIdentifier)
    {
        SdkConsole.Print(Name, $"load rewarded ad {adUnitIdentifier}: none");
    }

    public static bool IsRewardedAdReady(string adUnitIdentifier)
    {
        return false;
    }

    public static void ShowRewardedAd(string adUnitIdentifier, string placement)
    {
        SdkConsole.Print(Name, $"show rewarded ad {adUnitIdentifier} ({placement}): not ready");
    }
}

public static class MaxSdkCallbacks
{
    public static event Action<MaxSdkBase.SdkConfiguration> OnSdkInitializedEvent;

    internal static void RaiseSdkInitialized(MaxSdkBase.SdkConfiguration sdkConfiguration)
    {
        OnSdkInitializedEvent?.Invoke(sdkConfiguration);
    }

    public static class Rewarded
    {
        public static event Action<string, MaxSdkBase.AdInfo> OnAdLoadedEvent;
        public static event Action<string, MaxSdkBase.ErrorInfo> OnAdLoadFailedEvent;
        public static event Action<string, MaxSdkBase.ErrorInfo, MaxSdkBase.AdInfo> OnAdDisplayFailedEvent;
        public static event Action<string, MaxSdkBase.AdInfo> OnAdHiddenEvent;
        public static event Action<string, MaxSdkBase.Reward, MaxSdkBase.AdInfo> OnAdReceivedRewardEvent;
        public static event Action<string, MaxSdkBase.AdInfo> OnAdRevenuePaidEvent;
    }

    public static class Interstitial
    {
        public static event Action<string, MaxSdkBase.AdInfo> OnAdRevenuePaidEvent;
    }

    public static class Banner
    {
        public static event Action<string, MaxSdkBase.AdInfo> OnAdRevenuePaidEvent;
    }

    public static class MRec
    {
        public static event Action<string, MaxSdkBase.AdInfo> OnAdRevenuePaidEvent;
    }
}
