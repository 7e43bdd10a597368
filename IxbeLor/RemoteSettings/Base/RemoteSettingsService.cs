/*
 * Issues GET requests to the remote settings server through BaseService. Neither call sends a
 * body, so the request object is null. The category, and for a single element the element name,
 * fill the placeholders of the route template.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using IxbeLor.Core.Communication;

using Newtonsoft.Json;

namespace IxbeLor.RemoteSettings.Base
{
    public class RemoteSettingsService : BaseService, RemoteSettingsApi
    {
        public RemoteSettingsService(CancellationToken cancellationToken) : base(ServerCommunicatorType.RemoteSettings, cancellationToken) { }

        public async Task<ServerResponseMessage<RemoteSettingsCategoryResponse>> GetSettingsCategory(RemoteSettingsCategory category)
        {
            var serverResponse = await SendRequestAsync<BaseServerRequest, RemoteSettingsCategoryResponse>(
                null,
                "settings/{0}",
                HttpMethod.Get,
                category);

            return serverResponse;
        }

        public async Task<ServerResponseMessage<RemoteSettingsCategoryElementResponse>> GetSettingsCategoryElement(RemoteSettingsCategory category, string categoryElementName)
        {
            // Targets a single element under the category route, one path segment deeper than
            // GetSettingsCategory.
            var serverResponse = await SendRequestAsync<BaseServerRequest, RemoteSettingsCategoryElementResponse>(
                null,
                "settings/{0}/{1}",
                HttpMethod.Get,
                category,
                categoryElementName);

            return serverResponse;
        }
    }
}
