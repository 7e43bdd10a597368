namespace IxbeLor.Tournaments.Managers
{
    /// <summary>
    /// Holds the id of the tournament the user has joined (set when its gameplay starts or is restored).
    /// </summary>
    public static class TournamentManager
    {
        /// <summary>
        /// Overwritten on every start or restore. This class never clears it.
        /// </summary>
        public static string JoinedTournamentId { get; set; }
    }
}
