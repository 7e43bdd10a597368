/*
 * Session status codes start at 1, leaving zero, the default, unnamed.
 */
namespace IxbeLor.Tournaments.Data
{
    public enum GameSessionStatus
    {
        InProgress = 1,
        Completed = 2,
        Revealed = 3,
        Refunded = 4
    }
}
