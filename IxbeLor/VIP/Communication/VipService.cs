/*
 * Data contracts and the HTTP service for VIP status and the battle pass. Each VipService method
 * sends one request through BaseService.SendRequestAsync. Only reward collection sends a body. The
 * contracts describe the active battle pass, the user's progress with a free and a VIP reward per
 * tier, each carrying its own status, and the VIP status flags. Each reply's Data may be null, so
 * callers must check it before reading fields.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeLor.Core.Extensions;
using IxbeLor.Tournaments.Data;

namespace IxbeLor.VIP.Communication
{
    [DataContract]
    public class VipBattlePassResponse : BaseResponse
    {
        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "battlePassId")] public string BattlePassId { get; set; }
            /// <summary>
            /// Start and end times of the active battle pass as sent by the server.
            /// </summary>
            [DataMember(Name = "startAt")] public DateTime StartAt { get; set; }
            [DataMember(Name = "endAt")] public DateTime EndAt { get; set; }
            [DataMember(Name = "vipBattlePassPrice")] public decimal VipBattlePassPrice { get; set; }
        }

        [DataMember(Name = "data")]
        [CanBeNull]
        public CommonData Data { get; set; }
    }
    
    [DataContract]
    public class VipBattlePassUserProgressResponse : BaseResponse
    {
        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "battlePassId")] public string BattlePassId { get; set; }
            [DataMember(Name = "metagameNumber")] public int MetagameNumber { get; set; }
            [DataMember(Name = "keys")] public int Keys { get; set; }
            [DataMember(Name = "currentKeys")] public int CurrentKeys { get; set; }
            [DataMember(Name = "isVipBattlePassActivated")] public bool IsVipBattlePassActivated { get; set; }
            /// <summary>
            /// Starts as an empty list for instances created in code, so reading it on such an
            /// object does not hit null.
            /// </summary>
            [DataMember(Name = "battlePassProgress")] public IList<VipBattlePassProgress> BattlePassProgress { get; set; } = new List<VipBattlePassProgress>();
            [DataMember(Name = "grandPrizeModel")] public VipBattlePassReward GrandPrizeModel { get; set; }
        }

        [DataMember(Name = "data")]
        [CanBeNull]
        public CommonData Data { get; set; }
    }
    [DataContract]
    public class VipBattlePassProgress
    {
        [DataMember(Name = "keys")] public int Keys { get; set; }
        [DataMember(Name = "metagameNumber")] public int MetagameNumber { get; set; }
        /// <summary>
        /// Each progress tier carries both a free reward and a VIP reward, and each has its own
        /// status.
        /// </summary>
        [DataMember(Name = "freeReward")] public VipBattlePassReward FreeReward { get; set; }
        [DataMember(Name = "vipReward")] public VipBattlePassReward VipReward { get; set; }
    }
    
    [DataContract]
    public class VipBattlePassReward
    {
        /// <summary>
        /// The reward payload: its type and decimal amount.
        /// </summary>
        [DataMember(Name = "reward")] public Reward Reward { get; set; }
        [DataMember(Name = "status")] public VipBattlePassStatus Status { get; set; }
    }
    [DataContract]
    public class Reward
    {
        [DataMember(Name = "type")] public RewardType Type { get; set; }
        [DataMember(Name = "amount")] public decimal Amount { get; set; }
    }
    [DataContract]
    public class VipResponse : BaseResponse
    {
        [DataContract]
        public class CommonData
        {
            /// <summary>
            /// Two independent flags from the VIP status endpoint.
            /// </summary>
            [DataMember(Name = "isVip")] public bool IsVip { get; set; }
            
            [DataMember(Name = "isNeedActivateVip")]
            public bool IsNeedActivateVip { get; set; }
        }

        [DataMember(Name = "data")]
        [CanBeNull]
        public CommonData Data { get; set; }
    }

    public class VipService : BaseService, IVipApi
    {
        public VipService(CancellationToken cancellationToken) : base(ServerCommunicatorType.VipService,
            cancellationToken)
        {
        }

        /// <summary>
        /// GET and POST share the "user-vip" path and the VipResponse reply, and differ only in the
        /// HTTP method.
        /// </summary>
        public async Task<ServerResponseMessage<VipResponse>> GetVipStatusAsync()
        {
            return await SendRequestAsync<BaseServerRequest, VipResponse>(null, "user-vip", HttpMethod.Get);
        }

        public async Task<ServerResponseMessage<VipResponse>> PostVipStatusAsync()
        {
            return await SendRequestAsync<BaseServerRequest, VipResponse>(null, "user-vip", HttpMethod.Post);
        }

        public async Task<ServerResponseMessage<VipBattlePassResponse>> GetVipBattlePassAsync()
        {
            return await SendRequestAsync<BaseServerRequest, VipBattlePassResponse>(null, "battle-pass/active", HttpMethod.Get);
        }

        public async Task<ServerResponseMessage<VipBattlePassUserProgressResponse>> GetVipBattleUserProgressAsync()
        {
            return await SendRequestAsync<BaseServerRequest, VipBattlePassUserProgressResponse>(null, "battle-pass/user-progress", HttpMethod.Get);
        }

        /// <summary>
        /// Activation replies with the same progress contract as the user-progress query, so
        /// callers can refresh progress from this reply.
        /// </summary>
        public async Task<ServerResponseMessage<VipBattlePassUserProgressResponse>> PostVipBattlePassActivateAsync()
        {
            return await SendRequestAsync<BaseServerRequest, VipBattlePassUserProgressResponse>(null, "battle-pass/activate", HttpMethod.Post);
        }

        public async Task<ServerResponseMessage<VipBattlePassUserProgressResponse>> PostVipBattleCollectAsync(BattlePassRewardType prizeType, int? number)
        {
            // The prize type and the optional number are wrapped in a VipBattlePassCollectRequest
            // body, and the reply is the user-progress contract.
            return await SendRequestAsync<VipBattlePassCollectRequest, VipBattlePassUserProgressResponse>(new VipBattlePassCollectRequest(prizeType, number), "battle-pass/rewards", HttpMethod.Post);
        }
    }
}
