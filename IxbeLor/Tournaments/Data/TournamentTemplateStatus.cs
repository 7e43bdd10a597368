/*
 * Template statuses; Active is zero, so default(TournamentTemplateStatus) is Active.
 */
namespace IxbeLor.Tournaments.Data
{
    public enum TournamentTemplateStatus
    {
        Active = 0,
        Deleted = 1,
        Expired = 2
    }
}
