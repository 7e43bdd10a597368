/*
 * Declares an SDK settings type that adds nothing to SDKConfiguration, plus an asset class that
 * can be created from the Solitaire menu in the editor.
 */
using System;
using IxbeLor.Configuration;
using UnityEngine;

namespace Configuration
{
    [Serializable]
    public class SolitaireSDKConfiguration : SDKConfiguration
    {
    }
    
    [CreateAssetMenu(fileName = nameof(SolitaireSDKConfiguration), menuName = "Solitaire/Configurations/" + nameof(SolitaireSDKConfiguration))]
    public class SolitaireSDKConfigurationObject : SDKConfigurationObject { }
}
