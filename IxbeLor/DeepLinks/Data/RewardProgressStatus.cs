namespace IxbeLor.DeepLinks.Data
{
    /// <summary>
    /// Statuses of EmailReward Progression 
    /// </summary>
    public enum RewardProgressStatus
    {
        /// <summary>
        /// Pending is zero, so an unset status reads as Pending.
        /// </summary>
        Pending,
        Collected,
        Rejected
    }
}
