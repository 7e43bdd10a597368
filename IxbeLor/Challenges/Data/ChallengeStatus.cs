/*
 * Lists the challenge states; Created is the default zero value.
 */
namespace IxbeLor.Challenges.Data
{
    public enum ChallengeStatus
    {
        Created,
        InProgress,
        Completed,
        Revealed,
        Expired
    }
}
