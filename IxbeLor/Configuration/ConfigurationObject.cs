using UnityEngine;

namespace IxbeLor.Configuration
{
  /// <summary>
  /// A ScriptableObject asset that holds one configuration class.
  /// </summary>
  public class ConfigurationObject<T> : ScriptableObject
  {
    /// <summary>
    /// Serialized with the asset. Each subclass fixes T to one configuration class, so one asset
    /// holds exactly one configuration.
    /// </summary>
    public T configurationData;
  }
}
