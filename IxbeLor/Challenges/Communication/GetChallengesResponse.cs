/*
 * Defines the contract for the challenge-progress reply as nested data classes whose JSON keys are
 * fixed by DataMember names. The challenge list sits under "data" and then "challenges". Each
 * challenge carries its target metagame and the user's progress metagame, which callers compare to
 * work out progress. Its reward list is what popups total per reward type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeLor.Challenges.Data;
using IxbeLor.Core.Communication;
using IxbeLor.Tournaments.Data;

namespace IxbeLor.Challenges.Communication
{
    [DataContract]
    public class GetChallengesResponse : BaseResponse
    {
        /// <summary>
        /// Under DataContract, only members marked with DataMember are bound, so a new property
        /// needs the attribute to be read from the reply.
        /// </summary>
        [DataMember(Name = "data")]
        public CommonData Data { get; set; }

        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "challenges")]
            public List<UserChallengeModel> Challenges { get; set; }
        }

        [DataContract]
        public class UserChallengeModel
        {
            [DataMember(Name = "gameId")]
            public string GameId { get; set; }
            [DataMember(Name = "challengeId")]
            public string ChallengeId { get; set; }
            [DataMember(Name = "tournamentId")]
            public string TournamentId { get; set; }
            [DataMember(Name = "name")]
            public string Name { get; set; }
            [DataMember(Name = "orderIndex")]
            public int OrderIndex { get; set; }
            /// <summary>
            /// StartAt and EndAt are non-nullable, so a missing key leaves DateTime's default value
            /// rather than null.
            /// </summary>
            [DataMember(Name = "startAt")]
            public DateTime StartAt { get; set; }
            [DataMember(Name = "endAt")]
            public DateTime EndAt { get; set; }
            [DataMember(Name = "type")]
            public ChallengeType Type { get; set; }
            [DataMember(Name = "assets")]
            public Assets Assets { get; set; }
            [DataMember(Name = "rewards")]
            public List<Reward> Rewards { get; set; }
            /// <summary>
            /// Metagame holds the goal and UserProgressMetagame holds how far the user has got; for
            /// example, an AmountOfTimes of 3 against 1 means one of three plays is done.
            /// </summary>
            [DataMember(Name = "metagame")]
            public ChallengeMetagame Metagame { get; set; }
            [DataMember(Name = "userProgressMetagame")]
            public ChallengeMetagame UserProgressMetagame { get; set; }
            [DataMember(Name = "userProgressStatus")]
            public ChallengeStatus UserProgressStatus { get; set; }
        }

        /// <summary>
        /// Both fields are nullable: a challenge may be measured by Amount or by AmountOfTimes.
        /// StagedChallengeData checks Amount first and falls back to AmountOfTimes.
        /// </summary>
        [DataContract]
        public class ChallengeMetagame
        {
            [DataMember(Name = "amount")]
            public decimal? Amount { get; set; }
            [DataMember(Name = "amountOfTimes")]
            public int? AmountOfTimes { get; set; }
        }

        [DataContract]
        public class Assets
        {
            [DataMember(Name = "popUp")]
            public string PopUp { get; set; }
            [DataMember(Name = "floatingIcon")]
            public string FloatingIcon { get; set; }
            [DataMember(Name = "chestIcon")]
            public string ChestIcon { get; set; }
            [DataMember(Name = "headerTournament")]
            public string HeaderTournament { get; set; }
        }

        /// <summary>
        /// A challenge can list several rewards of the same type; the popup controller adds up
        /// their amounts per type.
        /// </summary>
        [DataContract]
        public class Reward
        {
            [DataMember(Name = "type")]
            public RewardType Type { get; set; }
            [DataMember(Name = "amount")]
            public decimal Amount { get; set; }
        }
    }
}
