/*
 * Orders and runs the popups shown at app launch. PreloadData copies the local app-launch
 * configuration into _appLaunchConfig, waits for the order-data preloader, and then builds an
 * order with no exclusion list. CreatePopupOrder and StartPopupSequence both read
 * _appLaunchConfig, which is set only in PreloadData, so PreloadData must run first.
 * GetDefaultKeyValuePair writes the configured default order as JSON under the category's remote
 * key. TakeOrderedAppLaunchPopupTypes filters and sorts the preloaded order list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Configuration;
using IxbeLor.Features.App;
using IxbeLor.Managers;
using IxbeLor.RemoteSettings.Base;
using IxbeLor.RemoteSettings.PopupOrdering;
using Newtonsoft.Json;

namespace IxbeLor.RemoteSettings.AppLaunchPopupOrdering
{
    public class AppLaunchPopupOrderingManager : PopupOrderingManager<AppLaunchPopupOrderingManager, AppLaunchPopupType,
        PopupOrderData<AppLaunchPopupType>>
    {
        protected override RemoteSettingsCategory Category => RemoteSettingsCategory.AppLaunch;
        protected override string CategoryName => "PopUps";
        private PopupOrderConfiguration<AppLaunchPopupType, PopupOrderConfig<AppLaunchPopupType>, AppLaunchSequenceNode>
            _appLaunchConfig;

        protected override async Task PreloadData()
        {
            _appLaunchConfig = GameServiceManager.Instance.SDKConfiguration.AppLaunchConfigurationObject
                .configurationData;
            await OrderDataPreloader.PreloadDataObject();
            // The order is built only after the preloader await completes, and null is passed as
            // the exclusion list.
            CreatePopupOrder(null);
        }

        public void CreatePopupOrder(AppLaunchPopupType[] excludeTypes)
        {
            // The configured DefaultOrder is the fallback that the base overload receives together
            // with the exclusions.
            CreatePopupOrder(excludeTypes, _appLaunchConfig.DefaultOrder);
        }


        public async Task StartPopupSequence(CancellationToken token, int hideScreenTimeOutMils)
        {
            // The configured app-launch nodes go to the base sequence runner, and the token and
            // timeout are passed through unchanged.
            await StartPopupSequence<AppLaunchSequenceNode>(_appLaunchConfig.AppLaunchNodes, token,
                hideScreenTimeOutMils);
        }

        public override KeyValuePair<string, string> GetDefaultKeyValuePair()
        {
            // This reads the configuration straight from GameServiceManager rather than from
            // _appLaunchConfig, so it works before PreloadData has run. Only IsEnable, OrderIndex
            // and PopUpType are copied from each entry.
            var defaultDataList = GameServiceManager.Instance.SDKConfiguration.AppLaunchConfigurationObject
                .configurationData.DefaultOrder.Select(popupOrderConfig => new PopupOrderData<AppLaunchPopupType>
                {
                    IsEnable = popupOrderConfig.IsEnable,
                    OrderIndex = popupOrderConfig.OrderIndex,
                    PopUpType = popupOrderConfig.PopUpType
                }).ToList();

            // The key is RemoteCategoryNameFormat filled with Category and the literal "PopUps".
            return new KeyValuePair<string, string>(string.Format(RemoteCategoryNameFormat, Category, CategoryName),
                JsonConvert.SerializeObject(defaultDataList));
        }

        public AppLaunchPopupType[] TakeOrderedAppLaunchPopupTypes(int count)
        {
            // Enabled entries are sorted by ascending OrderIndex, with ties keeping list order,
            // and at most count types are taken. For example, enabled indices 3, 1 and 2 with
            // count 2 give the types at indices 1 and 2. A count of zero or less gives an empty
            // array.
            return PreloadedData.Where(data => data.IsEnable).OrderBy(data => data.OrderIndex)
                .Select(data => data.PopUpType).Take(count).ToArray();
        }

        /// <summary>
        /// TakeOrderedAppLaunchPopupTypes reads through this property, so it sees whatever list the
        /// preloader currently holds.
        /// </summary>
        public List<PopupOrderData<AppLaunchPopupType>> PreloadedData => OrderDataPreloader.PreloadedDataObject;
    }
}
