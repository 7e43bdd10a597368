/*
 * How the user's sign-in state changed during a deposit; Undefined is the zero default.
 */
namespace IxbeLor.DepositingCash.Data
{
    public enum UserStatusAfterDeposit
    {
        Undefined,
        UserSignedInDuringDeposit,
        UserRegisteredDuringDeposit
    }
}
