/*
 * Streak statuses with explicit codes 0 to 4, ending in Expired.
 */
namespace IxbeLor.Tournaments.Communication
{
    public enum StreakMetagameStatus
    {
        Created = 0,
        InProgress = 1,
        Completed = 2,
        Revealed = 3,
        Expired = 4
    }
}
