namespace IxbeLor.DayliReward.Data
{
    /// <summary>
    /// Statuses of DailyReward Progression 
    /// </summary>
    public enum DailyRewardProgressStatus
    {
        /// <summary>
        /// Pending is zero, so an unset status reads as Pending.
        /// </summary>
        Pending,
        Collected,
        Rejected
    }
}
