/*
 * Gathers the SDK's top-level settings into one serialized object: the environment, version and
 * build numbers, per-environment product names, and references to separate configuration assets
 * for credentials, environments, services, external links, third parties and popup ordering. The
 * five configuration properties read configurationData from their referenced assets on every
 * access. The two popup ordering properties return the assets themselves. SDKConfigurationObject
 * wraps the object as an asset created from the editor's asset menu.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeLor.Core.Attributes;
using IxbeLor.Core.Utils;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using IxbeLor.RemoteSettings.OutOfCashPopupOrdering;
using UnityEngine;

namespace IxbeLor.Configuration
{
  [System.Serializable]
  public class SDKConfiguration
  {
    [System.Serializable]
    public class ProductName
    {
      public DevEnvironmentType DevEnvironmentType => devEnvironmentType;
      public string Name => productName;

      [SerializeField] private string productName;
      [SerializeField] private DevEnvironmentType devEnvironmentType;
    }
    
    /// <summary>
    /// Each of these reads through a serialized reference, so the matching asset must be assigned
    /// in the inspector, or the access throws a NullReferenceException.
    /// </summary>
    public ClientCredentialsConfiguration ClientCredentialsConfiguration => clientCredentialsConfigurationObject.configurationData;
    public EnvironmentConfiguration EnvironmentConfiguration => environmentConfigurationObject.configurationData;
    public ServicesConfiguration ServicesConfiguration => servicesConfigurationObject.configurationData;
    public ExternalConfiguration ExternalConfiguration => externalConfigurationObject.configurationData;
    public ThirdPartyConfiguration ThirdPartyConfiguration => thirdPartyConfigurationObject.configurationData;
    public AppLaunchConfigurationObject AppLaunchConfigurationObject => appLaunchConfiguration;
    public OutOfCashConfigurationObject OutOfCashConfigurationObject => outOfCashConfiguration;

    /// <summary>
    /// The current environment and both build numbers have setters, so code can change them. The
    /// other values are read-only to callers.
    /// </summary>
    public DevEnvironmentType CurrentEnvironment
    {
      get => environmentType;
      set => environmentType = value;
    }

    public string BundleVersion => bundleVersion;
    public string GSClientVersion => gsClientVersion;

    public int BuildNumberAndroid
    {
      get => buildNumberAndroid;
      set => buildNumberAndroid = value;
    }
    
    public int BuildNumberIOS
    {
      get => buildNumberIOS;
      set => buildNumberIOS = value;
    }

    public bool IsDevelopmentBuild => isDevelopmentBuild;
    
    /// <summary>
    /// If several entries match, the first one wins. Unlike the other environment lookups, a
    /// missing entry gives an empty string rather than null. For example, with a single entry for
    /// one environment, asking for any other environment returns "".
    /// </summary>
    public string GetProductName(DevEnvironmentType devEnvironmentType)
    {
      return productNames.FirstOrDefault(productName => productName.DevEnvironmentType == devEnvironmentType)?.Name ?? "";
    }


    [SerializeField] protected DevEnvironmentType environmentType;
    [SerializeField] protected string bundleVersion;
    [SerializeField] protected int buildNumberAndroid;
    [SerializeField] protected int buildNumberIOS;
    [SerializeField] protected bool isDevelopmentBuild;
    [SerializeField] [HideInDerivedClass(nameof(SDKConfigurationObject))] private string gsClientVersion;
    [SerializeField] protected List<ProductName> productNames;

    [Space]
    [SerializeField] protected ClientCredentialsConfigurationObject clientCredentialsConfigurationObject;
    [SerializeField] protected EnvironmentConfigurationObject environmentConfigurationObject;
    [SerializeField] protected ServicesConfigurationObject servicesConfigurationObject;
    [SerializeField] protected ExternalConfigurationObject externalConfigurationObject;
    [SerializeField] protected ThirdPartyConfigurationObject thirdPartyConfigurationObject;
    
    [Space] 
    [Header("Popup Ordering")]
    [SerializeField] protected AppLaunchConfigurationObject appLaunchConfiguration;
    [SerializeField] protected OutOfCashConfigurationObject outOfCashConfiguration;
  }
  
  [CreateAssetMenu(menuName = "GameService/Configurations/SDKConfiguration", fileName = "SDKConfiguration")]
  public class SDKConfigurationObject : ConfigurationObject<SDKConfiguration>
  {
  }
}
