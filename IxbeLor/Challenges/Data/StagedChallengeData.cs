/*
 * Holds a read-only snapshot of one staged challenge, built from the fields of a challenge reply
 * and used as the popup's data. GotProgress tells whether the user has made any progress, using
 * whichever measure the progress metagame carries.
 */
using System;
using System.Collections.Generic;
using IxbeLor.Challenges.Communication;
using IxbeLor.User.Data;

namespace IxbeLor.Challenges.Data
{
    public class StagedChallengeData
    {
        public string GameId { get; }

        public string ChallengeId { get; }

        public string TournamentId { get; }

        public string Name { get; }

        public DateTime StartAt { get; }

        public DateTime EndDate { get; }

        public ChallengeType Type { get; }

        public List<GetChallengesResponse.Reward> Rewards { get; }

        public GetChallengesResponse.ChallengeMetagame Metagame { get; }

        public ChallengeStatus UserProgressStatus { get; }

        public GetChallengesResponse.ChallengeMetagame UserProgressMetagame { get; }

        public bool IsNewProgress { get; }

        /// <summary>
        /// The endAt argument is stored as EndDate.
        /// </summary>
        public StagedChallengeData(string gameId, string challengeId, string tournamentId, string name, DateTime startAt,
            DateTime endAt, ChallengeType type, int orderIndex, List<GetChallengesResponse.Reward> rewards,
            GetChallengesResponse.ChallengeMetagame metagame, ChallengeStatus userProgressStatus,
            GetChallengesResponse.ChallengeMetagame userProgressMetagame, bool isNewProgress)
        {
            GameId = gameId;
            ChallengeId = challengeId;
            TournamentId = tournamentId;
            Name = name;
            StartAt = startAt;
            EndDate = endAt;
            Type = type;
            Rewards = rewards;
            Metagame = metagame;
            UserProgressStatus = userProgressStatus;
            UserProgressMetagame = userProgressMetagame;
            IsNewProgress = isNewProgress;
        }

        /// <summary>
        /// Needs a non-null UserProgressMetagame. If Amount is set, only Amount counts, so an
        /// Amount of 0 gives false even when AmountOfTimes is 2. If Amount is null, AmountOfTimes
        /// decides, and a null AmountOfTimes makes the comparison false.
        /// </summary>
        public bool GotProgress => UserProgressMetagame.Amount.HasValue
            ? UserProgressMetagame.Amount > decimal.Zero
            : UserProgressMetagame.AmountOfTimes > 0;
    }
}
