namespace Clients.SailPlay.Clients
{
    using System;
    using System.Collections.Generic;
    using global::Clients.General.Extensions;
    using global::Clients.SailPlay.Base;
    using global::Clients.SailPlay.Extensions;
    using global::Clients.SailPlay.Interfaces;
    using global::Clients.SailPlay.Models;
    using global::Clients.SailPlay.Params;
    using global::Clients.SailPlay.ResponceContent;
    using LazyCache;
    using RestSharp;
    using Serilog;

    /// <summary>
    /// Promo code lookups. Only GetPromocodeInfo is cached; the search and per-guest calls reach
    /// the server every time. All methods return exceptions inside the response instead of
    /// throwing.
    /// </summary>
    public class PromocodeClient : BaseClient, IPromocodeClient
    {
        /// <summary>
        /// The URL path to retrieve information about the promo code.
        /// </summary>
        private const string UriPathForGetPromocodeInfo = "api/v2/promocodes/info";

        /// <summary>
        /// The URL path for searching the promo code.
        /// </summary>
        private const string UriPathForSearchPromocode = "api/v2/promocodes/search";

        /// <summary>
        /// The URL path to retrieve promo code information for the customer.
        /// </summary>
        private const string UriPathForGetPromocodesForUser = "api/v2/promocodes/list-for-user";

        /// <summary>
        /// Constructor.
        /// </summary>
        public PromocodeClient(ILoginClient loginClient, SailPlayConfig sailPlayConfig, ILogger logger, IAppCache appCache)
            : base(loginClient, sailPlayConfig, logger, appCache)
        {
        }

        #region Methods

        /// <summary>
        /// Get information about the promo code by its number.
        /// </summary>
        /// <param name="number">Promo code number.</param>
        /// <returns>Promo Code Information.</returns>
        public RestResponse<PromocodesResponceContent> GetPromocodeInfo(string number)
        {
            try
            {
                // Unlike the other calls, number goes in through AddParameter, not
                // AddParameterIfNotNull, and no per-request timeout is set.
                var request = new RestRequest
                {
                    Resource = UriPathForGetPromocodeInfo,
                    Method = Method.Get
                }
                    .AddParameter("number", number);

                // A result may be served from cache for up to 10 seconds, so changes on the server
                // can take that long to appear here.
                return RestClient.CachedExecute<PromocodesResponceContent>(
                    request,
                    Logger,
                    AppCache,
                    TimeSpan.FromSeconds(10));
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "The request for information on the promo code ended with an error: {ErrorMessage}", exception.Message);
                return new RestResponse<PromocodesResponceContent> { ErrorException = exception, ErrorMessage = exception.Message };
            }
        }

        /// <summary>
        /// Search for a promotional code assigned to the guest.
        /// </summary>
        /// <param name="number">Promo code number.</param>
        /// <param name="userIdParam">Setting the guest ID.</param>
        /// <returns>Promo Code Information.</returns>
        public RestResponse<PromocodesResponceContent> SearchPromocode(
            string number,
            KeyValuePair<UserIdParam, object>? userIdParam = null)
        {
            try
            {
                var request = new RestRequest
                {
                    Resource = UriPathForSearchPromocode,
                    Method = Method.Get
                }
                    .AddParameterIfNotNull("number", number);

                // The guest ID is optional here; without it the search runs on the number alone.
                if (userIdParam != null)
                {
                    // Value unwraps the nullable pair; its key selects which kind of guest ID is
                    // sent and its value is the ID itself.
                    request.AddParameterIfNotNull(userIdParam.Value);
                }

                return RestClient.Execute<PromocodesResponceContent>(request, Logger);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Promo code search failed: {ErrorMessage}", exception.Message);
                return new RestResponse<PromocodesResponceContent> { ErrorException = exception, ErrorMessage = exception.Message };
            }
        }

        /// <summary>
        /// Get information about the promotional code of the guest.
        /// </summary>
        /// <param name="userIdParam">Setting the guest ID (the first value of the tuple) and its value (the second value of the tuple).</param>
        /// <param name="number">Promo code number.</param>
        /// <returns>Promo Code Information.</returns>
        public RestResponse<PromocodesResponceContent> GetPromocodesForUser(KeyValuePair<UserIdParam, object> userIdParam, string number)
        {
            try
            {
                // The guest ID is required by the signature, but a default pair can still be
                // passed; it carries a null value and goes through the same null-skipping helper.
                var request = new RestRequest
                {
                    Resource = UriPathForGetPromocodesForUser,
                    Method = Method.Get
                }
                    .AddParameterIfNotNull("number", number)
                    .AddParameterIfNotNull(userIdParam);

                return RestClient.Execute<PromocodesResponceContent>(request, Logger);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Request for guest promo code information: {ErrorMessage}", exception.Message);
                return new RestResponse<PromocodesResponceContent> { ErrorException = exception, ErrorMessage = exception.Message };
            }
        }

        #endregion
    }
}
