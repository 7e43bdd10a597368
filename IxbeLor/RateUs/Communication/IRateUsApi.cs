/*
 * Declares one parameterless async call that fetches rate-us data as a RateUsResponse.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Communication;

namespace IxbeLor.RateUs.Communication
{
    public interface IRateUsApi
    {
        Task<ServerResponseMessage<RateUsResponse>> GetRateUsData();
    }
}
