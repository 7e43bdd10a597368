/*
 * Groups the services and third-party configuration assets into one serializable settings class,
 * and makes it available as an asset that can be created from the editor. Both properties read
 * configurationData from the referenced assets, so both fields must be assigned in the inspector
 * before either property is read.
 */
using IxbeLor.Configuration;
using System;
using UnityEngine;

namespace Configuration
{
    [Serializable]
    public class SolitaireConfiguration 
    {
        [SerializeField] SolitaireServicesConfigurationObject solitaireServicesConfigurationObject;

        [SerializeField] SolitaireThirdPartyConfigurationObject solitaireThirdPartyConfigurationObject;

        public SolitaireServicesConfiguration SolitaireServicesConfiguration => solitaireServicesConfigurationObject.configurationData;

        public SolitaireThirdPartyConfiguration SolitaireThirdPartyConfiguration => solitaireThirdPartyConfigurationObject.configurationData;
    }
    
    [CreateAssetMenu(fileName = nameof(SolitaireConfiguration), menuName = "Solitaire/Configurations/" + nameof(SolitaireConfiguration))]
    public class SolitaireConfigurationObject : ConfigurationObject<SolitaireConfiguration> { }
}
