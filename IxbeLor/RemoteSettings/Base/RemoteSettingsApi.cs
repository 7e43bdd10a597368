/*
 * Declares async remote settings reads: either a whole category, or one element of that category
 * named by a string; the category is chosen by a RemoteSettingsCategory value.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Communication;

namespace IxbeLor.RemoteSettings.Base
{
    public interface RemoteSettingsApi
    {
        Task<ServerResponseMessage<RemoteSettingsCategoryResponse>> GetSettingsCategory(RemoteSettingsCategory category);

        Task<ServerResponseMessage<RemoteSettingsCategoryElementResponse>> GetSettingsCategoryElement(
            RemoteSettingsCategory category, string categoryElementName);
    }
}
