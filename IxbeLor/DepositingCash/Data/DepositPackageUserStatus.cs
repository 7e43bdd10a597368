/*
 * Package progress: Locked, the zero default, then InProgress and Completed.
 */
namespace IxbeLor.DepositingCash.Data
{
    public enum DepositPackageUserStatus
    {
        Locked,
        InProgress,
        Completed
    }
}
