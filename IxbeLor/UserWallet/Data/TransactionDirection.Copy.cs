/*
 * Sign of a wallet transaction; None marks an unrecognised direction.
 */
namespace IxbeLor.UserWallet.Data {
    public enum TransactionDirection {
        None,
        
        Plus,
        
        Minus
    }
}
