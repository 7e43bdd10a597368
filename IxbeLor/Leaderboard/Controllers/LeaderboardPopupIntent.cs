/*
 * Holds, as public mutable fields with no logic, what opening the leaderboard popup needs:
 * tournament and template ids, reward and post-tournament flags, callbacks, a completion source,
 * and play-again and replay data.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.Data;

namespace IxbeLor.Leaderboard.Controllers
{
    public class LeaderboardPopupIntent
    {
        public string TournamentId;
        public string TemplateId;
        public bool ClaimReward;
        public int CurrentPlayerAmount;
        public Action OnCollect;
        public bool IsPostTournament;
        public int? TrophyRoyalePoints;
        public TaskCompletionSource<bool> ParentTcs;
        public Func<Task> RefreshResultsScrollElements; 
        public PlayAgainData PlayAgainData;
        public ReplayDto ReplayData;
    }
}
