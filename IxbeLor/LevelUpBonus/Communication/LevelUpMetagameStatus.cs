namespace IxbeLor.LevelUpBonus.Communication
{
    /// <summary>
    /// Numbering starts at 1, so a zero value, the default, matches no named status.
    /// </summary>
    public enum LevelUpMetagameStatus
    {
        /// <summary>
        /// The metagame is in progress
        /// </summary>
        InProgress = 1,
        /// <summary>
        /// The metagame is fulfilled
        /// </summary>
        Completed = 2,
        /// <summary>
        /// The metagame was completed and revealed
        /// </summary>
        Revealed = 3,
        /// <summary>
        /// The metagame has expired
        /// </summary>
        Expired = 4
    }
}
