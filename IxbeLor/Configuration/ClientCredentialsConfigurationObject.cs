/*
 * Stores client id and secret pairs per development environment as a serialized list, wrapped in a
 * configuration asset that can be created from the editor's asset menu.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeLor.Core.Utils;
using UnityEngine;

namespace IxbeLor.Configuration
{
  [System.Serializable]
  public class ClientCredentialsConfiguration
  {
    [System.Serializable]
    public class ClientCredential
    {
      public DevEnvironmentType DevEnvironmentType => devEnvironmentType;
      public string ClientId => clientId;
      public string ClientSecret => clientSecret;

      [SerializeField] private string clientId;
      [SerializeField] private string clientSecret;
      [SerializeField] private DevEnvironmentType devEnvironmentType;
    }

    [SerializeField] private List<ClientCredential> _clientCredentials;

    /// <summary>
    /// Returns the first entry whose environment matches, so a later duplicate for the same
    /// environment is never used, and returns null when no entry matches.
    /// </summary>
    public ClientCredential GetClientCredential(DevEnvironmentType devEnvironmentType) =>
      _clientCredentials.FirstOrDefault((clientCredential => clientCredential.DevEnvironmentType == devEnvironmentType));
  }
  
  [CreateAssetMenu(menuName = "GameService/Configurations/ClientCredentialsConfiguration", fileName = "ClientCredentialsConfiguration")]
  public class ClientCredentialsConfigurationObject : ConfigurationObject<ClientCredentialsConfiguration>
  {
  }
}
