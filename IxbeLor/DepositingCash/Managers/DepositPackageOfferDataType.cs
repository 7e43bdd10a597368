/*
 * Six offer data kinds; Personal is zero and so is the default.
 */
namespace IxbeLor.DepositingCash.Managers
{
    public enum DepositPackageOfferDataType
    { 
        Personal,
        DynamicDeposit,
        Endless,
        BuyToUnlock,
        PickOne,
        DepositWheel
    }
}
