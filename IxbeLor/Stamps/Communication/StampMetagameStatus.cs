/*
 * Expired has no explicit value, so it follows Revealed and equals 4.
 */
namespace IxbeLor.Stamps.Communication
{
    public enum StampMetagameStatus
    {
        Created = 0,
        InProgress = 1,
        Completed = 2,
        Revealed = 3,
        Expired
    }
}
