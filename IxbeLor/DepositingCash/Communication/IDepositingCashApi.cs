/*
 * Declares DepositPackageType and the async deposit API: product and settings lookups, then a
 * purchase carried through InitPurchase, StartPurchase and FinishPurchase.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Communication;
using IxbeLor.DepositingCash.Data;

namespace IxbeLor.DepositingCash.Communication
{
    /// <summary>
    /// None is the first member, so default(DepositPackageType), and any field left unset, reads as
    /// None.
    /// </summary>
    public enum DepositPackageType
    {
        None,
        Standard,
        Starter,
        Custom,
        MissingSomething,
        RunningLow,
        Dynamic,
        FirstTimeOffer,
        WelcomeOffer,
        WinninForRealOffer,
        BeginnerOffer,
        BeginnerToWinnerOffer,
        ChampionsOffer,
        KeepPlaying,
        Endless,
        BuyToUnlockOffer,
        PickOneOffer,
        Wheel,
        KeepPlayingMultiProduct,
        VipBattlePassOffer
    }
    public interface IDepositingCashApi
    {
        /// <summary>
        /// tournamentTemplateId is optional and defaults to null, as in InitPurchase.
        /// </summary>
        Task<ServerResponseMessage<GetProductsResponse>> GetProducts(DepositPackageType depositPackageType, string tournamentTemplateId = null);

        Task<ServerResponseMessage<GetSettingsResponse>> GetSettings();

        Task<ServerResponseMessage<PaymentInstrumentsResponse>> GetPaymentInstruments();

        /// <summary>
        /// Takes a product id and float coordinates, plus needCaptureContext; tournamentTemplateId
        /// may be omitted.
        /// </summary>
        Task<ServerResponseMessage<PostPurchaseInitResponse>> InitPurchase(DepositPaymentSystemType paymentSystemType, float latitude, float longitude, string productId, bool needCaptureContext, string tournamentTemplateId = null);

        /// <summary>
        /// StartPurchase and FinishPurchase take no product id; they name the purchase only by
        /// sessionId.
        /// </summary>
        Task<ServerResponseMessage<PostPurchaseStartResponse>> StartPurchase(string sessionId, string oneTimePurchaseToken, bool needToSavePaymentInstrument);

        Task<ServerResponseMessage<PostPurchaseFinishResponse>> FinishPurchase(string sessionId);
    }
}
