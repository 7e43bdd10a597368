using System.Threading.Tasks;
using IxbeLor.Core.Communication;
using Newtonsoft.Json;
using IxbeLor.Stamps.Data;
using UnityEngine.Networking;
using WebRequestFactory = IxbeLor.Core.Communication.WebRequestFactory;

namespace IxbeLor.Stamps.Communication
{
    public interface IStampsService
    {
        Task<ServerResponseMessage<UserStampsResponse>> GetUserProgressAsync(string stampId);

        Task<ServerResponseMessage<StampsResponse>> GetActiveStampsAsync();
        
        Task<ServerResponseMessage<BaseResponse>> RevealStampAsync(string stampId);
    }
}
