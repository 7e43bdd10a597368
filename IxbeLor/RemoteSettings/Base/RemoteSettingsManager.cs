/*
 * Singleton entry point for reading remote settings. Each call is forwarded to a
 * RemoteSettingsService, and the server response is returned unchanged. Init must run before
 * either getter, because the service is only created there with the given cancellation token.
 * Calling a getter first throws a NullReferenceException.
 */
using System.Threading;
using System.Threading.Tasks;

using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;

namespace IxbeLor.RemoteSettings.Base
{
    public class RemoteSettingManager : LazySingleton<RemoteSettingManager>
    {
        private RemoteSettingsService _remoteSettingsService;
        public void Init(CancellationToken cancellationToken)
        {
            _remoteSettingsService = new RemoteSettingsService(cancellationToken);
        }

        public async Task<ServerResponseMessage<RemoteSettingsCategoryResponse>> GetCategory(RemoteSettingsCategory category)
        {
            var response = await _remoteSettingsService.GetSettingsCategory(category);;

            return response;
        }

        public async Task<ServerResponseMessage<RemoteSettingsCategoryElementResponse>> GetCategoryElement(RemoteSettingsCategory category, string elementName)
        {
            var response = await _remoteSettingsService.GetSettingsCategoryElement(category, elementName);

            return response;
        }
    }
}
