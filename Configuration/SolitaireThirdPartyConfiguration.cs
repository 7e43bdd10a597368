/*
 * A Unity configuration asset that stores, for each development environment, a list of SkAdNetwork
 * identifier strings. Callers pass an environment and get back the list for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using IxbeLor.Configuration;
using IxbeLor.Core.Utils;

namespace Configuration
{
    [CreateAssetMenu(
        menuName = "Solitaire/Configurations/SolitaireThirdPartyConfiguration",
        fileName = "SolitaireThirdPartyConfiguration")]
    public class SolitaireThirdPartyConfigurationObject : ConfigurationObject<SolitaireThirdPartyConfiguration>
    {
        
    }
    
    [Serializable]
    public class SolitaireThirdPartyConfiguration
    {
        [Space]
        [SerializeField]
        private List<SolitaireThirdPartySkAdData> solitaireThirdPartySkAdDatas;
        
        public List<string> GetSkAdNetworkIdentifiers(DevEnvironmentType devEnvironmentType)
        {
            // Returns the list of the first entry whose environment matches, so a later entry with
            // the same environment is ignored. Returns null when no entry matches. The stored list
            // itself is returned, so a caller that changes it changes the asset's data.
            return solitaireThirdPartySkAdDatas
                .FirstOrDefault(data => data.DevEnvironmentType == devEnvironmentType)
                ?.SkAdNetworkIdentifiers;
        }
        
        [Serializable]
        public class SolitaireThirdPartySkAdData
        {
            [SerializeField]
            private DevEnvironmentType devEnvironmentType;
        
            [SerializeField]
            private List<string> sKAdNetworkIdentifiers;
            
            public List<string> SkAdNetworkIdentifiers => sKAdNetworkIdentifiers;

            public DevEnvironmentType DevEnvironmentType => devEnvironmentType;
        }
    }
}
