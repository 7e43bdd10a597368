/*
 * Holds third-party SDK keys per dev environment, along with support-desk identifiers, all edited
 * in the inspector. Each per-environment getter finds the first EnvironmentKeys entry whose type
 * matches the argument and returns one value from it. When no entry matches, the null-conditional
 * access makes the getter return null instead of throwing. The support-desk values are shared by
 * all environments.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeLor.Core.Utils;
using UnityEngine;

namespace IxbeLor.Configuration
{
  [System.Serializable]
  public class ThirdPartyConfiguration
  {
    [System.Serializable]
    public class AppsFlyerReferralData
    {
      public string OneLinkID => oneLinkID;
      public string Campaign => campaign;
      public string Channel => channel;

      [SerializeField] private string oneLinkID;
      [SerializeField] private string campaign;
      [SerializeField] private string channel;
    }

    [System.Serializable]
    public class AppsFlyerData
    {
      public AppsFlyerReferralData ReferralData => referralData;

      [SerializeField] private string appIdAndroid;
      [SerializeField] private string appIdIOS;
      [SerializeField] private AppsFlyerReferralData referralData = new AppsFlyerReferralData();

      /// <summary>
      /// Returns the value of appIdAndroid.
      /// </summary>
      public string GetAppId()
      {
        return appIdAndroid;
      }
    }

    [System.Serializable]
    public class EnvironmentKeys
    {
      public DevEnvironmentType DevEnvironmentType => devEnvironmentType;
      public string ApplovinMaxSdkKey => applovinMaxSdkKey;
      public string ApplovinMaxRewardedAdUnitId => applovinMaxRewardedAdUnitId;
      public string SegmentSdkKey => segmentSdkKey;
      public string AppsFlyerSdkKey => appsFlyerSdkKey;
      public AppsFlyerData AppsFlyerData => appsFlyerData;

      [SerializeField] private DevEnvironmentType devEnvironmentType;
      [SerializeField] private string applovinMaxSdkKey;
      [SerializeField] private string applovinMaxRewardedAdUnitId;
      [SerializeField] private string segmentSdkKey;
      [SerializeField] private string appsFlyerSdkKey;
      [SerializeField] private AppsFlyerData appsFlyerData = new AppsFlyerData();
    }

    public string ZendeskApplicationId => zendeskApplicationId;
    public string ZendeskClientId => zendeskClientId;

    [SerializeField] private List<EnvironmentKeys> environmentKeys = new List<EnvironmentKeys>();

    /// <summary>
    /// Header only groups the following fields under a label in the inspector.
    /// </summary>
    [Header("Zendesk")]
    [SerializeField] private string zendeskUrl;
    [SerializeField] private string zendeskApplicationId;
    [SerializeField] private string zendeskClientId;

    public string GetApplovinMaxSdkKey(DevEnvironmentType devEnvironmentType) => GetKeys(devEnvironmentType)?.ApplovinMaxSdkKey;

    public string GetApplovinMaxRewardedAdUnitId(DevEnvironmentType devEnvironmentType) => GetKeys(devEnvironmentType)?.ApplovinMaxRewardedAdUnitId;

    public string GetSegmentSdkKey(DevEnvironmentType devEnvironmentType) => GetKeys(devEnvironmentType)?.SegmentSdkKey;

    public string GetAppsFlyerSdkKey(DevEnvironmentType devEnvironmentType) => GetKeys(devEnvironmentType)?.AppsFlyerSdkKey;

    public AppsFlyerData GetAppsFlyerData(DevEnvironmentType devEnvironmentType) => GetKeys(devEnvironmentType)?.AppsFlyerData;

    /// <summary>
    /// The URL is read through this method, while the two ids use properties.
    /// </summary>
    public string GetZendeskUrl() => zendeskUrl;

    /// <summary>
    /// If two entries share an environment type, the first in list order wins. With no match the
    /// result is null, and every caller above passes that null through.
    /// </summary>
    private EnvironmentKeys GetKeys(DevEnvironmentType devEnvironmentType) =>
      environmentKeys.FirstOrDefault(keys => keys.DevEnvironmentType == devEnvironmentType);
  }

  [CreateAssetMenu(menuName = "GameService/Configurations/ThirdPartyConfiguration", fileName = "ThirdPartyConfiguration")]
  public class ThirdPartyConfigurationObject : ConfigurationObject<ThirdPartyConfiguration>
  {
  }
}
