/*
 * Filters product lists for deposit offers. UpdateResponseWithPredictedTypes returns the response
 * unchanged when it carries an internal error or no products; otherwise it keeps only products
 * whose VariationType is Default. GetStringForPredictionType maps the four named PredictionType
 * values to lower-case snake_case strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxbeLor.Configuration;
using IxbeLor.Core.AppsFlyer;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Extensions;
using IxbeLor.DepositingCash.Communication;

namespace IxbeLor.Core.Assetario
{
    public class AssetarioManager
    {
        private const string DevEnvironment = "dev";
        private const string ProdEnvironment = "prod";

        /// <summary>
        /// None has no string form, so GetStringForPredictionType throws for it.
        /// </summary>
        public enum PredictionType
        {
            None,
            StarterPack,
            RunningLow,
            MissingSomething,
            Store
        }

        public void Init()
        {
        }

        /// <summary>
        /// Changes and returns the same response object; for example, three products with one
        /// Default entry leave Data holding just that one.
        /// </summary>
        public async Task<ServerResponseMessage<GetProductsResponse>> UpdateResponseWithPredictedTypes(
            DepositPackageType depositPackageType,
            ServerResponseMessage<GetProductsResponse> response)
        {
            if (response.InternalError.HasValue)
            {
                return response;
            }

            // Checked before filtering because Where would throw on a null Data.
            if (response.Response.Data.IsNullOrEmpty())
            {
                return response;
            }

            // Replaces Data with a new list, so a list with no Default entries becomes empty
            // rather than null.
            response.Response.Data = response.Response.Data.Where(x => x.VariationType == GetProductsResponse.VariationType.Default).ToList();

            return response;
        }

        private async Task<string> GetDepositPackageID(
            PredictionType predictionType,
            string defaultOfferId,
            List<string> availableOfferIds)
        {
            return defaultOfferId;
        }

        private async Task<List<string>> GetDepositPackagesID(
            PredictionType predictionType,
            List<string> defaultOfferIds,
            List<string> availableOfferIds)
        {
            return defaultOfferIds;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for None or any value outside the enum, for example
        /// (PredictionType)9.
        /// </summary>
        private string GetStringForPredictionType(PredictionType predictionType)
        {
            switch (predictionType)
            {
                case PredictionType.StarterPack:
                    return "starter_pack";
                case PredictionType.RunningLow:
                    return "running_low";
                case PredictionType.MissingSomething:
                    return "missing_something";
                case PredictionType.Store:
                    return "store";
                default:
                    throw new ArgumentOutOfRangeException(nameof(predictionType), predictionType, null);
            }
        }
    }
}
