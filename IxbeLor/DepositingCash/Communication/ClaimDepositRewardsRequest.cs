/*
 * Request body for claiming deposit rewards, carrying one action token that serializes under the
 * JSON key actionToken.
 */
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;

namespace IxbeLor.DepositingCash.Communication
{
    [DataContract]
    public class ClaimDepositRewardsRequest : BaseServerRequest
    {
        public ClaimDepositRewardsRequest(string actionToken)
        {
            ActionToken = actionToken;
        }

        [DataMember(Name = "actionToken")]
        public string ActionToken { get; set; }
    }
}
