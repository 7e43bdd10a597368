/*
 * Holds what a trophy royale view is given: the player's own entry, settings, top list, ordered
 * participants, consolation reward, VIP flag, timer end and a cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IxbeLor.TrophyRoyale.Communication;

namespace IxbeLor.TrophyRoyale.Views
{
    public class TrophyRoyaleBaseViewIntent
    {
        public TrophyRoyaleResultsResponse.TrophyRoyaleParticipantData Self;
        public TrophyRoyaleResultsResponse.TrophyRoyaleSettings Settings;
        public List<TrophyRoyaleResultsResponse.TrophyRoyaleParticipantData> Top;
        /// <summary>
        /// If this comes from LINQ ordering, each enumeration may rerun the sort.
        /// </summary>
        public IOrderedEnumerable<TrophyRoyaleResultsResponse.TrophyRoyaleParticipantData> OrderedParticipants;
        public TrophyRoyaleResultsResponse.RewardData ConsolationReward;
        public bool IsVip;
        public DateTime TimerEndDate;
        public CancellationToken CancellationToken;
    }
}
