/*
 * Sends rate-us feedback calls to one relative path through the inherited SendRequestAsync,
 * choosing the HTTP verb and an optional request body per call and receiving a
 * ServerResponseMessage wrapping RateUsResponse. The read call sends no body, while the two write
 * calls copy rating and text into a request object first.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;

using IxbeLor.Core.Communication;

namespace IxbeLor.RateUs.Communication
{
    public class RateUsService : BaseService, IRateUsApi
    {
        /// <summary>
        /// Only the base receives the token and communicator type; this class holds no state of its
        /// own.
        /// </summary>
        public RateUsService(CancellationToken cancellationToken)
            : base(ServerCommunicatorType.RateUsService, cancellationToken)
        { }

        /// <summary>
        /// Get Rate Us Data.
        /// </summary>
        public async Task<ServerResponseMessage<RateUsResponse>> GetRateUsData()
        {
            // The body is null, so BaseServerRequest only fills the generic type slot.
            return await this.SendRequestAsync<BaseServerRequest, RateUsResponse>(
                null,
                "feedbacks/rate-us",
                HttpMethod.Get);
        }

        /// <summary>
        /// Post Rate Us Data.
        /// </summary>
        public async Task<ServerResponseMessage<RateUsResponse>> PostRateUsData(
            int rating,
            string reviewText)
        {
            // The review text goes out as Message, but the response returns it as Suggestion.
            var requestBody = new RateUsRequest
            {
                Rate = rating,
                Message = reviewText
            };

            return await this.SendRequestAsync<RateUsRequest, RateUsResponse>(
                requestBody,
                "feedbacks/rate-us",
                HttpMethod.Post);
        }

        /// <summary>
        /// Put Rate Us Data.
        /// </summary>
        public async Task<ServerResponseMessage<RateUsResponse>> PutRateUsData(
            int rating,
            string reviewText,
            string rateUsId)
        {
            var requestBody = new RateUsRequestPut
            {
                Rate = rating,
                Message = reviewText
            };

            // The {0} in the path pairs with the one-element array holding rateUsId, so the id is
            // not in the body.
            return await this.SendRequestAsync<RateUsRequestPut, RateUsResponse>(
                requestBody,
                "feedbacks/rate-us/{0}",
                HttpMethod.Put,
                new object[] { rateUsId });
        }
    }
}
