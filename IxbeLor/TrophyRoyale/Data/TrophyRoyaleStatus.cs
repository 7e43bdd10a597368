/*
 * Copies a status data block into read-only properties and attaches a task completion source for
 * the unlock animation; reward tiers, consolation and server time are not kept.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.TrophyRoyale.Communication;

namespace IxbeLor.TrophyRoyale.Data
{
    public class TrophyRoyaleStatus
    {
        public string TrophyRoyaleId { get; }
        public bool IsLocked { get; }
        public int Level { get; }
        public int Rank { get; }
        public DateTime StartDate { get; }
        public DateTime EndDate { get; }
        /// <summary>
        /// A public mutable field rather than a get-only property, so it can be shared, replaced or
        /// completed by code holding the status.
        /// </summary>
        public TaskCompletionSource<bool> UnlockAnimationTcs;
        public bool IsNeedToReveal { get; }
        public bool IsVip { get; }

        public TrophyRoyaleStatus(TrophyRoyaleStatusResponse.CommonData statusData, TaskCompletionSource<bool> unlockAnimationTcs)
        {
            TrophyRoyaleId = statusData.TrophyRoyaleId;
            IsLocked = statusData.IsLocked;
            Level = statusData.Level;
            Rank = statusData.Rank;
            StartDate = statusData.StartDate;
            EndDate = statusData.EndDate;
            IsNeedToReveal = statusData.IsNeedToReveal;
            IsVip = statusData.IsVip;
            UnlockAnimationTcs = unlockAnimationTcs;
        }
    }
}
