namespace IxbeLor.Core.Utils
{
    /// <summary>
    /// Error codes the game server sends in a response's error body.
    /// </summary>
    public enum ServerResponseErrorCode
    {
        /// <summary>
        /// These values must match what the server sends, so don't renumber them.
        /// </summary>
        TournamentAlreadyNegativeScore = 310,
        TournamentSaveScoreDuplicate = 311,
    }
}
