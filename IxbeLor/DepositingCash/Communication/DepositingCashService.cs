/*
 * Client for the deposit endpoints: each method builds a relative path and, when needed, a request
 * body, then hands both with an HTTP verb to the inherited SendRequestAsync and returns its typed
 * ServerResponseMessage unchanged. Read calls use GET with a null body. The purchase checkout runs
 * as three POST steps, init, start and finish, where start and finish each take a session id.
 * Unclaimed deposits are fetched with GET and claimed with a POST that carries the action token.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Extensions;
using IxbeLor.DepositingCash.Data;

namespace IxbeLor.DepositingCash.Communication
{
    public class DepositingCashService : BaseService, IDepositingCashApi
    {
        /// <summary>
        /// Passes the DepositingCashService communicator type and the given cancellation token to
        /// the base class.
        /// </summary>
        public DepositingCashService(CancellationToken cancellationToken) : base(ServerCommunicatorType.DepositingCashService, cancellationToken) { }
        
        public async Task<ServerResponseMessage<GetProductsResponse>> GetProducts(DepositPackageType depositPackageType, string tournamentTemplateId = null)
        {
            // A null or empty template id adds no query string; an id such as "t1" appends
            // "?tournamentTemplateId=t1" after products.
            var tournamentTemplateQueryParameter = string.IsNullOrEmpty(tournamentTemplateId) ? "" : $"?tournamentTemplateId={tournamentTemplateId}";
            // The enum is interpolated, so the path holds the member's name rather than its
            // number, unlike the claim calls below that cast to int.
            var serverResponseMessage = await SendRequestAsync<BaseServerRequest, GetProductsResponse>(
                request: null, $"deposit/{depositPackageType}/products{tournamentTemplateQueryParameter}", HttpMethod.Get);
            return serverResponseMessage;
        }

        public async Task<ServerResponseMessage<GetSettingsResponse>> GetSettings()
        {
            var serverResponseMessage = await SendRequestAsync<BaseServerRequest, GetSettingsResponse>(
                request: null, "deposit/settings", HttpMethod.Get);
            return serverResponseMessage;
        }

        public async Task<ServerResponseMessage<PaymentInstrumentsResponse>> GetPaymentInstruments()
        {
            var serverResponseMessage = await SendRequestAsync<BaseServerRequest, PaymentInstrumentsResponse>(
                request: null, "deposit/purchase/payment-instruments", HttpMethod.Get);
            return serverResponseMessage;
        }

        public async Task<ServerResponseMessage<PostPurchaseInitResponse>> InitPurchase(DepositPaymentSystemType paymentSystemType, float latitude, float longitude, string productId, bool needCaptureContext, string tournamentTemplateId = null)
        {
            // Latitude and longitude are wrapped in a UserLocationRequest inside the init body,
            // along with the payment system, product id, capture flag and optional template id.
            var serverResponseMessage = await SendRequestAsync<PurchaseInitRequest, PostPurchaseInitResponse>(
                new PurchaseInitRequest(paymentSystemType, new UserLocationRequest(latitude, longitude), productId, needCaptureContext, tournamentTemplateId), "deposit/purchase/checkout/init", HttpMethod.Post);
            return serverResponseMessage;
        }

        public async Task<ServerResponseMessage<PostPurchaseStartResponse>> StartPurchase(string sessionId, string oneTimePurchaseToken, bool needToSavePaymentInstrument)
        {
            var serverResponseMessage = await SendRequestAsync<PurchaseStartRequest, PostPurchaseStartResponse>(
                new PurchaseStartRequest(sessionId, oneTimePurchaseToken, needToSavePaymentInstrument), "deposit/purchase/checkout/start", HttpMethod.Post);
            return serverResponseMessage;
        }

        public async Task<ServerResponseMessage<PostPurchaseFinishResponse>> FinishPurchase(string sessionId)
        {
            var serverResponseMessage = await SendRequestAsync<PurchaseFinishRequest, PostPurchaseFinishResponse>(
                new PurchaseFinishRequest(sessionId), "deposit/purchase/checkout/finish", HttpMethod.Post);
            return serverResponseMessage;
        }

        public async Task<ServerResponseMessage<MultiProductsResponse>> GetMultiProducts(DepositPackageType packageType)
        {
            // The enum is passed uncast as the argument for the {0} placeholder, while the claim
            // endpoints pass (int)packageType.
            var serverResponseMessage = await SendRequestAsync<BaseServerRequest, MultiProductsResponse>(
                request: null, "deposit/products/multi/{0}", HttpMethod.Get, packageType);
            return serverResponseMessage;
        }

        /// <summary>
        /// This overload adds productId and ActionToken as query parameters; the overload below
        /// requests the same path without them.
        /// </summary>
        public async Task<ServerResponseMessage<UnclaimedDepositsResponse>> GetUnclaimbedDeposits(DepositPackageType packageType, string productId, string actionToken)
        {
            var serverResponseMessage = await SendRequestAsync<BaseServerRequest, UnclaimedDepositsResponse>(
                request: null, "deposit/{0}/products/claim?productId={1}&ActionToken={2}", HttpMethod.Get, (int)packageType, productId, actionToken);
            return serverResponseMessage;
        }

        public async Task<ServerResponseMessage<UnclaimedDepositsResponse>> GetUnclaimbedDeposits(DepositPackageType packageType)
        {
            var serverResponseMessage = await SendRequestAsync<BaseServerRequest, UnclaimedDepositsResponse>(
                request: null, "deposit/{0}/products/claim", HttpMethod.Get, (int)packageType);
            return serverResponseMessage;
        }

        public async Task<ServerResponseMessage<ClaimDepositRewardsResponse>> ClaimPrizes(DepositPackageType packageType, string productId, string actionToken)
        {
            // The product id goes into the path and the action token into the POST body, while
            // GetUnclaimbedDeposits sends the token as a query parameter.
            var serverResponseMessage = await SendRequestAsync<ClaimDepositRewardsRequest, ClaimDepositRewardsResponse>(
                new ClaimDepositRewardsRequest(actionToken), "deposit/{0}/products/{1}/claim", HttpMethod.Post, (int)packageType, productId);
            return serverResponseMessage;
        }
    }
}
