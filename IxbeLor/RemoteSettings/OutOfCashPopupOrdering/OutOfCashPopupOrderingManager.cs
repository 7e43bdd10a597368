/*
 * Specializes the generic popup ordering manager for the out-of-cash popups, reading the default
 * order and the app-launch nodes from the SDK configuration asset. PreloadData must finish first:
 * it caches the configuration, loads the remote order and builds PopupOrder, which IsActive and
 * StartPopupSequence rely on. IsActive gates the sequence on the user's state, on some entry
 * having been enabled, and on at least one enabled node reporting CanExecute.
 */
namespace IxbeLor.RemoteSettings.OutOfCashPopupOrdering
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Base;
    using Core.Common;
    using Managers;
    using Newtonsoft.Json;
    using PopupOrdering;
    using UnityEngine;
    using User.Managers;

    public class OutOfCashPopupOrderingManager : PopupOrderingManager<OutOfCashPopupOrderingManager, OutOfCashPopUpType, PopupOrderData<OutOfCashPopUpType>>
    {
        private PopupOrderConfiguration<OutOfCashPopUpType, PopupOrderConfig<OutOfCashPopUpType>, OutOfCashSequenceNode> _outOfCashConfig;
        private bool _isEnabled;

        protected override RemoteSettingsCategory Category => RemoteSettingsCategory.OutOfCash;
        protected override string CategoryName => "OutOfCashPopUps";

        /// <summary>
        /// Before PreloadData runs, _isEnabled is false, so the &amp;&amp; chain stops there and
        /// never reads the still-null config.
        /// </summary>
        public bool IsActive => _isEnabled && (LazySingleton<UserManager>.Instance.IsDepositor || LazySingleton<UserOnboardingManager>.Instance.IsOnboardingCompleted) 
                && CanExecuteSequence(_outOfCashConfig.AppLaunchNodes);
        
        protected override async Task PreloadData()
        {
            _outOfCashConfig = GameServiceManager.Instance.SDKConfiguration.OutOfCashConfigurationObject.configurationData;
            await OrderDataPreloader.PreloadDataObject();
            CreatePopupOrder();
        }
        
        /// <summary>
        /// Serializes the configured default order in the same JSON shape and under the same key,
        /// "OutOfCash_OutOfCashPopUps", that the remote list is read from.
        /// </summary>
        public override KeyValuePair<string, string> GetDefaultKeyValuePair()
        {
            var configOrder = GameServiceManager.Instance.SDKConfiguration.OutOfCashConfigurationObject.configurationData.DefaultOrder.Select(popupOrderConfig => new PopupOrderData<OutOfCashPopUpType>()
            {
                    IsEnable = popupOrderConfig.IsEnable, OrderIndex = popupOrderConfig.OrderIndex, PopUpType = popupOrderConfig.PopUpType,
            }).ToList();
            
            return new KeyValuePair<string, string>(string.Format(RemoteCategoryNameFormat, Category, CategoryName), JsonConvert.SerializeObject(configOrder));
        }

        public void CreatePopupOrder(OutOfCashPopUpType[] excludeTypes = null)
        {
            CreatePopupOrder(excludeTypes, _outOfCashConfig.DefaultOrder);
            // _isEnabled turns true once any entry is enabled and is never reset in this class, so
            // a later call that leaves every entry disabled keeps it true.
            foreach (var (_, (isEnabled, _)) in PopupOrder)
            {
                if (isEnabled)
                {
                    _isEnabled = true;
                    break;
                }
            }
        }
        
        public async Task StartPopupSequence(CancellationToken token, int hideScreenTimeOutMils)
        {
            await StartPopupSequence(_outOfCashConfig.AppLaunchNodes, token, hideScreenTimeOutMils);
        }
    }
}
