/*
 * Declares three parameterless async quest reads: the active quest, the user's quest progression
 * and staged quest data, each wrapped in ServerResponseMessage.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Communication;

namespace IxbeLor.Quests.Communication
{
    public interface IQuestsApi
    {
        Task<ServerResponseMessage<QuestsResponse>> GetActiveQuest();

        Task<ServerResponseMessage<QuestsUserProgressionResponse>> GetQuestUserProgression();

        Task<ServerResponseMessage<StagedQuestDataResponse>> GetStagedQuestData();
    }
}
