/*
 * Makes the out-of-cash popup ordering configuration available as a Unity asset type.
 */
namespace IxbeLor.RemoteSettings.OutOfCashPopupOrdering
{
    using PopupOrdering;
    using Configuration;
    using UnityEngine;

    /// <summary>
    /// CreateAssetMenu lets the asset be created from the editor's Create menu. The class body is
    /// empty, so all of its behavior comes from the generic base.
    /// </summary>
    [CreateAssetMenu(menuName = "GameService/Configurations/OutOfCashConfiguration", fileName = "OutOfCashConfiguration")]
    public class OutOfCashConfigurationObject : ConfigurationObject<PopupOrderConfiguration<OutOfCashPopUpType, PopupOrderConfig<OutOfCashPopUpType>, OutOfCashSequenceNode>>
    {
    }
}
