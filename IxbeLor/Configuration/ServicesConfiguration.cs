/*
 * Resolves the server address and API version for a dev environment and a server communicator
 * type. Each environment entry holds a gateway configuration and optional per-service entries. A
 * lookup takes the first service entry of the requested type, and otherwise falls back to the
 * gateway. The top-level lookup then applies any custom URL kept in Preferences, which replaces
 * the address but keeps the API version.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Data;
using IxbeLor.Core.Utils;
using UnityEngine;

namespace IxbeLor.Configuration
{
  [System.Serializable]
  public class ServicesConfiguration
  {
    [System.Serializable]
    public class CommunicatorConfiguration
    {
      public string ServerAddressUrl => serverAddressUrl;
      public string ApiVersion => apiVersion;

      [SerializeField] private string serverAddressUrl;
      [SerializeField] private string apiVersion;

      /// <summary>
      /// Leaves both fields null. The field initializers below use this constructor.
      /// </summary>
      public CommunicatorConfiguration()
      {
      }

      public CommunicatorConfiguration(string serverAddressUrl, string apiVersion)
      {
        this.serverAddressUrl = serverAddressUrl;
        this.apiVersion = apiVersion;
      }

      /// <summary>
      /// The same configuration on another server address, when one is set (the debug screen's custom URLs).
      /// </summary>
      public CommunicatorConfiguration WithCustomServerAddress(string customServerAddressUrl)
      {
        // A null or empty custom URL returns this same instance. Otherwise a new instance is built
        // with trailing slashes trimmed, so "host/api//" becomes "host/api".
        return string.IsNullOrEmpty(customServerAddressUrl)
          ? this
          : new CommunicatorConfiguration(customServerAddressUrl.TrimEnd('/'), apiVersion);
      }
    }

    [System.Serializable]
    public class ServiceConfiguration
    {
      public ServerCommunicatorType ServerCommunicatorType => serverCommunicatorType;
      public CommunicatorConfiguration CommunicatorConfiguration => communicatorConfiguration;

      [SerializeField] private ServerCommunicatorType serverCommunicatorType;
      [SerializeField] private CommunicatorConfiguration communicatorConfiguration = new CommunicatorConfiguration();
    }

    [System.Serializable]
    public class EnvironmentServicesConfiguration
    {
      public DevEnvironmentType DevEnvironmentType => devEnvironmentType;

      [SerializeField] private DevEnvironmentType devEnvironmentType;
      [Tooltip("Used by every service without its own entry")]
      [SerializeField] private CommunicatorConfiguration gatewayConfiguration = new CommunicatorConfiguration();
      [SerializeField] private List<ServiceConfiguration> services = new List<ServiceConfiguration>();

      public CommunicatorConfiguration GetConfiguration(ServerCommunicatorType serverCommunicatorType)
      {
        // The ?? applies to the whole chain. A matching service entry whose
        // CommunicatorConfiguration is null therefore also falls back to the gateway. When two
        // entries share a type, the first one wins.
        return services?.FirstOrDefault(service => service.ServerCommunicatorType == serverCommunicatorType)?.CommunicatorConfiguration
               ?? gatewayConfiguration;
      }
    }

    [SerializeField] private List<EnvironmentServicesConfiguration> environments = new List<EnvironmentServicesConfiguration>();

    public CommunicatorConfiguration GetConfiguration(DevEnvironmentType devEnvironmentType, ServerCommunicatorType serverCommunicatorType)
    {
      // When no environment matches, configuration is null and the method returns null. Any custom
      // URL is then ignored.
      var configuration = environments
        .FirstOrDefault(environment => environment.DevEnvironmentType == devEnvironmentType)
        ?.GetConfiguration(serverCommunicatorType);

      // Only AuthenticationService uses the custom identity URL; every other type uses the custom
      // gateway URL. Preferences returns an empty string when unset, which WithCustomServerAddress
      // treats as no override.
      var customServerAddressUrl = serverCommunicatorType == ServerCommunicatorType.AuthenticationService
        ? LazySingleton<Preferences>.Instance.CustomIdentityUrl
        : LazySingleton<Preferences>.Instance.CustomGatewayUrl;

      return configuration?.WithCustomServerAddress(customServerAddressUrl);
    }
  }

  [CreateAssetMenu(menuName = "GameService/Configurations/ServicesConfiguration", fileName = "ServicesConfiguration")]
  public class ServicesConfigurationObject : ConfigurationObject<ServicesConfiguration>
  {
  }
}
