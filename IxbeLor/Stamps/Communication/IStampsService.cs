/*
 * Declares async stamp calls: reading the active stamps, and reading progress for or revealing one
 * stamp selected by its string id; revealing yields only a BaseResponse.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Communication;
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace IxbeLor.Stamps.Communication
{
    public interface IStampsService
    {
        Task<ServerResponseMessage<UserStampsResponse>> GetUserProgressAsync(string stampId);

        Task<ServerResponseMessage<StampsResponse>> GetActiveStampsAsync();
        
        Task<ServerResponseMessage<BaseResponse>> RevealStampAsync(string stampId);
    }
}
