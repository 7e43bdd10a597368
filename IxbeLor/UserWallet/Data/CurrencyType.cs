/*
 * Currency codes, with Undefined at -2 and All at -1 below Nothing.
 */
namespace IxbeLor.UserWallet.Data
{
    public enum CurrencyType
    {
        Undefined = -2,
        All = -1,
        Nothing = 0,
        Cash = 1,
        VirtualCurrency = 2,
        BonusCash = 3,
        Ad = 4
    }
}
