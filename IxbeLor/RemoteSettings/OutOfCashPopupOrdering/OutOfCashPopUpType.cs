/*
 * Identifies the offers in out-of-cash popup ordering, with explicit codes from None at 0 to
 * VipBattlePassNode at 7.
 */
namespace IxbeLor.RemoteSettings.OutOfCashPopupOrdering
{
    public enum OutOfCashPopUpType
    {
        None = 0,
        DynamicDepositPackage = 1,
        EndlessDepositPackage = 2,
        BuyToUnlockPackage = 3,
        PickOneOffer = 4,
        DepositWheelOffer = 5,
        KeepPlayingOfferNode = 6,
        VipBattlePassNode = 7
    }
}
