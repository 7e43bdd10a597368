/*
 * Six takeover offers, each named like an EventConstant.Value1 member.
 */
namespace IxbeLor.DepositingCash.Data
{
    public enum ScreenTakeoverOfferType
    {
        FirstTimeOffer,
        BeginnerToWinner,
        BeginnerOffer,
        ChampionsOffer,
        WinninForReal,
        WelcomeOffer
    }
}
