/*
 * Immutable snapshot of one streak. The server's Guid id is stored as its string form, and
 * OrderIndex is whatever the caller passes, which StreaksManager sets to 0.
 */
using System;

namespace IxbeLor.Streaks.Managers
{
    public class StreaksData
    {
        public string StreakId { get; }
        public DateTime StartAt { get; }
        public DateTime EndAt { get; }
        public int OrderIndex { get; }
        
        public StreaksData(Guid streakId, DateTime startAt, DateTime endAt, int orderIndex)
        {
            StreakId = streakId.ToString();
            StartAt = startAt;
            EndAt = endAt;
            OrderIndex = orderIndex;
        }
    }
}
