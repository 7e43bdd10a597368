/*
 * Six custom pack kinds, each named like an EventConstant.Value1 member.
 */
namespace IxbeLor.DepositingCash.Data
{
    public enum DepositCustomPackType
    {
        PersonalOffer,
        JustForYou,
        SpecialOffer,
        RunningLow,
        Starter,
        MissingSomething
    }
}
