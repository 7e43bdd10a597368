/*
 * Unity asset that holds the app-launch popup configuration: its popup types, the order settings
 * for each type, and the sequence nodes that show them.
 */
using IxbeLor.Configuration;
using IxbeLor.RemoteSettings.PopupOrdering;
using UnityEngine;

namespace IxbeLor.RemoteSettings.AppLaunchPopupOrdering
{
    [CreateAssetMenu(menuName = "GameService/Configurations/AppLaunchConfiguration",
                     fileName = "AppLaunchConfiguration")]
    public class AppLaunchConfigurationObject : ConfigurationObject<PopupOrderConfiguration<AppLaunchPopupType,
        PopupOrderConfig<AppLaunchPopupType>, AppLaunchSequenceNode>>
    {
    }
}
