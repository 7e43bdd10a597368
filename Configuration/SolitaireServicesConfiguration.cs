/*
 * Holds one gateway communicator configuration for each environment (dev, staging, production) and
 * picks one by environment type. The chosen configuration then has the custom gateway URL from
 * Preferences applied on top of it. The whole class is wrapped as a configuration asset.
 */
using System;
using IxbeLor.Configuration;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using static IxbeLor.Configuration.ServicesConfiguration;
using IxbeLor.Core.Utils;
using UnityEngine;

namespace Configuration
{
    [Serializable]
    public class SolitaireServicesConfiguration
    {
        [SerializeField] CommunicatorConfiguration devGatewayCommunicatorConfiguration = new CommunicatorConfiguration();

        [Space, SerializeField]
        CommunicatorConfiguration stagingGatewayCommunicatorConfiguration = new CommunicatorConfiguration();

        [Space, SerializeField]
        CommunicatorConfiguration productionGatewayCommunicatorConfiguration = new CommunicatorConfiguration();

        public CommunicatorConfiguration GetConfiguration(DevEnvironmentType environmentType)
        {
            // The custom gateway URL stored in Preferences is applied to the configuration for the
            // given environment. What an empty stored URL does is decided by
            // WithCustomServerAddress.
            return GetGatewayConfigForEnvironment(environmentType).WithCustomServerAddress(LazySingleton<Preferences>.Instance.CustomGatewayUrl);
        }

        CommunicatorConfiguration GetGatewayConfigForEnvironment(DevEnvironmentType environmentType)
        {
            return environmentType switch
            {
                DevEnvironmentType.Dev => devGatewayCommunicatorConfiguration,
                DevEnvironmentType.Stage => stagingGatewayCommunicatorConfiguration,
                DevEnvironmentType.Production => productionGatewayCommunicatorConfiguration,
                _ => throw new ArgumentOutOfRangeException(nameof(environmentType), environmentType, null)
            };
        }
    }
    
    [CreateAssetMenu(fileName = nameof(SolitaireServicesConfiguration), menuName = "Solitaire/Configurations/" + nameof(SolitaireServicesConfiguration))]
    public class SolitaireServicesConfigurationObject : ConfigurationObject<SolitaireServicesConfiguration> { }
}
