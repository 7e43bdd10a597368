/*
 * Wraps the quest HTTP endpoints on the Quests communicator: active quest, user progress, reward
 * claim and onboarding quest. Each is sent with no request body through the base SendRequestAsync
 * and returns a typed envelope.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Communication;

namespace IxbeLor.Quests.Communication
{
    public class QuestsService : BaseService, IQuestsApi
    {
        public QuestsService(CancellationToken cancellationToken)
            : base(ServerCommunicatorType.Quests, cancellationToken)
        {
        }

        public async Task<ServerResponseMessage<QuestsResponse>> GetActiveQuest()
            => await SendRequestAsync<BaseServerRequest, QuestsResponse>(null, "quests/active",
                HttpMethod.Get);
        
        public async Task<ServerResponseMessage<QuestsUserProgressionResponse>> GetQuestUserProgression()
            => await SendRequestAsync<BaseServerRequest, QuestsUserProgressionResponse>(null, "quests/user-progress",
                HttpMethod.Get);
        
        /// <summary>
        /// The path is a template with a {0} slot, and questId is passed to SendRequestAsync as an
        /// extra argument after the method.
        /// </summary>
        public async Task<ServerResponseMessage<QuestsClaimRewardResponse>> ClaimQuestRewards(string questId)
            => await SendRequestAsync<BaseServerRequest, QuestsClaimRewardResponse>(null, "quests/{0}/rewards",
                HttpMethod.Post, questId);

        /// <summary>
        /// The onboarding endpoint returns StagedQuestDataResponse, which holds the quest
        /// definition and the user's progress in one payload.
        /// </summary>
        public async Task<ServerResponseMessage<StagedQuestDataResponse>> GetStagedQuestData()
            => await SendRequestAsync<BaseServerRequest, StagedQuestDataResponse>(null, "quests/onboarding",
                HttpMethod.Get);
    }
}
