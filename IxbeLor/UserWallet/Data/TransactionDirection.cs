/*
 * Transaction direction codes, with None at zero as the default.
 */
namespace IxbeLor.UserWallet.Data
{
    public enum TransactionDirection
    {
        None = 0,
        Plus = 1,
        Minus = 2
    }
}
