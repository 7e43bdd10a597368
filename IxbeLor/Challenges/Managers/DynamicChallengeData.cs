/*
 * Holds one dynamic challenge for the popup and floating views. ChallengesManager builds it from a
 * service model and its downloaded sprites. Every property is read-only and is set once in the
 * constructor. The end time, floating sprite and order index are stored in the fields inherited
 * from DynamicFloatingData, which the manager sorts by and the floating views read.
 */
using System;
using System.Collections.Generic;
using IxbeLor.Challenges.Communication;
using IxbeLor.Challenges.Data;
using IxbeLor.HomeScreen.Home.Data;
using UnityEngine;

namespace IxbeLor.Challenges.Managers
{
    public class DynamicChallengeData : DynamicFloatingData
    {
        public string GameId { get; }
        public string ChallengeId { get; }
        public string TournamentId { get; }
        public string Name { get; }
        public DateTime StartAt { get; }
        public ChallengeType Type { get; }
        public Sprite PopupSprite { get; }
        public Sprite HeaderTournament { get; }
        public Sprite ChestIconSprite { get; }
        public List<GetChallengesResponse.Reward> Rewards { get; }
        public GetChallengesResponse.ChallengeMetagame Metagame { get; }
        public ChallengeStatus UserProgressStatus { get; }
        public GetChallengesResponse.ChallengeMetagame UserProgressMetagame { get; }
        /// <summary>
        /// Worked out by the manager when the object is built, by comparing progress with the
        /// previous fetch. It does not change afterwards.
        /// </summary>
        public bool IsNewProgress { get; }

        public DynamicChallengeData(string gameId, string challengeId, string tournamentId, string name, DateTime startAt,
            DateTime endAt, ChallengeType type, int orderIndex, Sprite popupSprite, Sprite floatingSprite,
            Sprite headerTournament, Sprite chestIconSprite, List<GetChallengesResponse.Reward> rewards,
            GetChallengesResponse.ChallengeMetagame metagame, ChallengeStatus userProgressStatus, GetChallengesResponse.ChallengeMetagame userProgressMetagame, bool isNewProgress)
        {
            GameId = gameId;
            ChallengeId = challengeId;
            TournamentId = tournamentId;
            Name = name;
            StartAt = startAt;
            // The end time goes only into the inherited EndDate; this class has no EndAt property
            // of its own.
            EndDate = endAt;
            Type = type;
            PopupSprite = popupSprite;
            HeaderTournament = headerTournament;
            ChestIconSprite = chestIconSprite;
            Rewards = rewards;
            Metagame = metagame;
            FloatingSprite = floatingSprite;
            OrderIndex = orderIndex;
            UserProgressStatus = userProgressStatus;
            UserProgressMetagame = userProgressMetagame;
            IsNewProgress = isNewProgress;
        }
    }
}
