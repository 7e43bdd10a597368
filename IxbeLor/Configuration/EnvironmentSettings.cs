/*
 * Serializable per-environment build settings (environment type, scope, bundle identifier and iOS
 * manual provisioning values), entered in the Unity inspector.
 */
using IxbeLor.Core.Utils;
using UnityEngine;

namespace IxbeLor.Configuration
{
  [System.Serializable]
  public class EnvironmentSettings
  {
    public DevEnvironmentType EnvironmentType => environmentType;
    public string Scope => scope;
    public string BundleIdentifier => bundleIdentifier;
    public InnerProvisioningProfileType IOSManualProvisioningProfileType => iosManualProvisioningProfileType;
    public string IOSManualProvisioningProfileID => iosManualProvisioningProfileID;
    public string AppleDeveloperTeamID => appleDeveloperTeamID;

    /// <summary>
    /// SerializeField lets Unity store these private fields. The get-only properties above let
    /// other code read them but not change them.
    /// </summary>
    [SerializeField] private DevEnvironmentType environmentType;
    [SerializeField] private string scope;
    [SerializeField] private string bundleIdentifier;
    [SerializeField] private InnerProvisioningProfileType iosManualProvisioningProfileType;
    [SerializeField] private string iosManualProvisioningProfileID;
    [SerializeField] private string appleDeveloperTeamID;
  }
}
