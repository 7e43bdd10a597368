/*
 * Remote setting entry for the bonus cash box: a probability paired with a reward. The reward's
 * type and decimal amount are nested in InnerReward under the JSON keys rewardType and amount.
 */
using System.Runtime.Serialization;

using IxbeLor.Tournaments.Data;

namespace IxbeLor.RemoteSettings.BonusCashBox
{
    [DataContract]
    public class BonusCashBoxSettingsData
    {
        [DataMember(Name = "probability")]
        public decimal Probability { get; set; }

        [DataMember(Name = "reward")]
        public InnerReward Reward { get; set; }

        [DataContract]
        public class InnerReward
        {
            [DataMember(Name = "rewardType")]
            public RewardType RewardType { get; set; }

            [DataMember(Name = "amount")]
            public decimal Amount { get; set; }
        }
    }
}
