/*
 * Deposit variation kinds; Default is first and so is the zero value.
 */
namespace IxbeLor.DepositingCash.Communication
{
    public enum VariationType
    {
        Default,
        StandardVariation
    }
}
