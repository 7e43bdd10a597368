/*
 * Declares async Trophy Royale calls: status, results and claim take no arguments, while booster
 * read and activation take a Trophy Royale id, with activation also taking a DateTime end date;
 * both booster calls return TrophyRoyaleBoosterResponse.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.Core.Communication;

namespace IxbeLor.TrophyRoyale.Communication
{
    public interface ITrophyRoyaleApi
    {
        Task<ServerResponseMessage<TrophyRoyaleStatusResponse>> GetTrophyRoyaleStatusAsync();

        Task<ServerResponseMessage<TrophyRoyaleResultsResponse>> GetTrophyRoyaleResultsAsync();

        Task<ServerResponseMessage<TrophyRoyaleBoosterResponse>> GetTrophyRoyaleBoosterAsync(string trophyRoyaleId);

        Task<ServerResponseMessage<TrophyRoyaleBoosterResponse>> PostActivateTrophyRoyaleBoosterAsync(
            string trophyRoyaleId, DateTime endDate);

        Task<ServerResponseMessage<TrophyRoyaleClaimResponse>> PostTrophyRoyaleClaimAsync();
    }
}
