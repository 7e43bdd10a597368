/*
 * Holds per-environment build settings, such as scope, bundle identifier and iOS signing values,
 * in a serialized list exposed through an asset created from the editor's asset menu. Each getter
 * repeats the same lookup: the first entry whose environment type matches wins, and the
 * null-conditional access turns a missing entry into null.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeLor.Core.Utils;
using UnityEngine;

namespace IxbeLor.Configuration
{
  [System.Serializable]
  public class EnvironmentConfiguration
  {
    public string GetScope(DevEnvironmentType devEnvironmentType)
    {
      var environmentSetting = environmentSettings.FirstOrDefault((es => es.EnvironmentType == devEnvironmentType));
      return environmentSetting?.Scope;
    }
    
    public string GetBundleIdentifier(DevEnvironmentType devEnvironmentType)
    {
      var environmentSetting = environmentSettings.FirstOrDefault((es => es.EnvironmentType == devEnvironmentType));
      return environmentSetting?.BundleIdentifier;
    }
    
    /// <summary>
    /// The return type is nullable so that an environment with no entry yields null instead of a
    /// default value of the type.
    /// </summary>
    public InnerProvisioningProfileType? GetIOSManualProvisioningProfileType(DevEnvironmentType devEnvironmentType)
    {
      var environmentSetting = environmentSettings.FirstOrDefault((es => es.EnvironmentType == devEnvironmentType));
      return environmentSetting?.IOSManualProvisioningProfileType;
    }
    
    public string GetIOSManualProvisioningProfileID(DevEnvironmentType devEnvironmentType)
    {
      var environmentSetting = environmentSettings.FirstOrDefault((es => es.EnvironmentType == devEnvironmentType));
      return environmentSetting?.IOSManualProvisioningProfileID;
    }
    
    public string GetAppleDeveloperTeamID(DevEnvironmentType devEnvironmentType)
    {
      var environmentSetting = environmentSettings.FirstOrDefault((es => es.EnvironmentType == devEnvironmentType));
      return environmentSetting?.AppleDeveloperTeamID;
    }

    /// <summary>
    /// The list starts empty, so a fresh instance answers every lookup with null instead of
    /// throwing.
    /// </summary>
    [SerializeField] private List<EnvironmentSettings> environmentSettings = new List<EnvironmentSettings>();
  }
  
  [CreateAssetMenu(menuName = "GameService/Configurations/EnvironmentConfiguration", fileName = "EnvironmentConfiguration")]
  public class EnvironmentConfigurationObject : ConfigurationObject<EnvironmentConfiguration>
  {
  }
}
