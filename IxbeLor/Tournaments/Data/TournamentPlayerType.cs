/*
 * Tournament player categories; All is zero, so it is the default value.
 */
namespace IxbeLor.Tournaments.Data
{
    public enum TournamentPlayerType
    {
        All = 0,
        Deposits = 1,
        NoDeposits = 2,
        Vip = 3
    }
}
