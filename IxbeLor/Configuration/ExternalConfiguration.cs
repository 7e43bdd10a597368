using System.Collections.Generic;
using System.Linq;
using IxbeLor.Core.Utils;
using UnityEngine;

namespace IxbeLor.Configuration
{
  [System.Serializable]
  public class ExternalConfiguration
  {
    [System.Serializable]
    public class SocialMediaData
    {
      public string WebURL => webUrl;

      [SerializeField] private string appDeeplinkAndroid;
      [SerializeField] private string appDeeplinkIOS;
      [SerializeField] private string webUrl;
      
      public string GetAppDeeplink()
      {
#if UNITY_IOS
        return appDeeplinkIOS;
#else
        return appDeeplinkAndroid;
#endif
      }
    }
    
    [System.Serializable]
    public class MerchantId
    {
      public DevEnvironmentType DevEnvironmentType => devEnvironmentType;
      public string ApplePayMerchantId => applePayMerchantId;
    
      [SerializeField] private DevEnvironmentType devEnvironmentType;
      [SerializeField] private string applePayMerchantId;
    }

    [SerializeField] private List<MerchantId> merchantIds;
    [SerializeField] private string attDescriptionIOS;
    
    [Header("App Links")]
    [SerializeField] private string androidGooglePlayStoreDeepLink;
    [SerializeField] private string iosAppStoreDeepLink;
    
    [Header("PayPal App Links")]
    [SerializeField] private string payPalDeepLinkStage;
    [SerializeField] private string payPalDeepLinkProd;
    
    [Header("FAQ")]
    [SerializeField] private string termsAndConditionsUrl;
    [SerializeField] private string faqUrl;
    [SerializeField] private string privacyPolicyUrl;

    [Header("Social Media")]
    [SerializeField] private SocialMediaData instagramData;
    [SerializeField] private SocialMediaData twitterData;
    [SerializeField] private SocialMediaData facebookData;

    public string GetApplePayMerchantId(DevEnvironmentType devEnvironmentType) =>
      merchantIds.FirstOrDefault((merchantId => merchantId.DevEnvironmentType == devEnvironmentType))
        ?.ApplePayMerchantId;

    public string ATTDescriptionIOS => attDescriptionIOS;
    public string TermsAndConditionsUrl => termsAndConditionsUrl;
    public string FaqUrl => faqUrl;
    public string PrivacyPolicyUrl => privacyPolicyUrl;
    public SocialMediaData InstagramData => instagramData;
    public SocialMediaData TwitterData => twitterData;
    public SocialMediaData FacebookData => facebookData;
    public string AndroidGooglePlayStoreDeepLink => androidGooglePlayStoreDeepLink;
    public string IosAppStoreDeepLink => iosAppStoreDeepLink;
    public string PayPalDeepLinkStage => payPalDeepLinkStage;
    public string PayPalDeepLinkProd => payPalDeepLinkProd;
  }
  
  [CreateAssetMenu(menuName = "GameService/Configurations/ExternalConfiguration", fileName = "ExternalConfiguration")]
  public class ExternalConfigurationObject : ConfigurationObject<ExternalConfiguration>
  {
  }
}
