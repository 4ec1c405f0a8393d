namespace Clients.SailPlay.Clients
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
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
    /// Creates, deletes and pre-calculates purchases. Create and delete go through SafeExecute with
    /// retries; Calc results are cached for 10 seconds.
    /// </summary>
    public class PurchaseClient : BaseClient, IPurchaseClient
    {
        /// <summary>
        /// The URL path for creating a new purchase.
        /// </summary>
        private const string UriPathForCreatePurchase = "api/v2/purchases/new";

        /// <summary>
        /// The URL path for deleting a purchase.
        /// </summary>
        private const string UriPathForDeletePurchase = "api/v1/purchases/delete";

        /// <summary>
        /// The URL path for calculations.
        /// </summary>
        private const string UriPathForCalc = "api/v2/marketing-actions/calc/light";

        /// <summary>
        /// The name of the parameter with the value of the order number.
        /// </summary>
        private const string NameParamOrderNum = "order_num";

        /// <summary>
        /// The name of the discount bonus write-off parameter.
        /// </summary>
        private const string NameParamDiscountPointsWriteoff = "discount_points_writeoff";

        /// <summary>
        /// The parameter value for writing off discount bonuses in the verification procedure (preliminary).
        /// </summary>
        private const string EmptyDiscountPointsWriteoffValue = "0";

        /// <summary>
        /// Constructor.
        /// </summary>
        public PurchaseClient(ILoginClient loginClient, SailPlayConfig sailPlayConfig, ILogger logger, IAppCache appCache)
            : base(loginClient, sailPlayConfig, logger, appCache)
        {
        }

        #region Methods

        /// <summary>
        /// Create a new purchase.
        /// </summary>
        /// <returns>Information about the created purchase.</returns>
        public RestResponse<PurchaseResponceContent> CreatePurchase(
            Dictionary<CreatePurchaseParam, object> requestParams,
            KeyValuePair<UserIdParam, object> userIdParam = default)
        {
            try
            {
                // With the default userIdParam the pair's key is the UserIdParam value 0 and its
                // value is null.
                var request = new RestRequest
                {
                    Resource = UriPathForCreatePurchase,
                    Method = Method.Get,
                    Timeout = (int)TimeSpan.FromSeconds(20).TotalMilliseconds
                }
                    .AddParameterIfNotNull(userIdParam);

                // Null values are filtered out first. A null requestParams makes Where throw
                // ArgumentNullException, which the catch below turns into an error response; Calc
                // throws instead.
                requestParams.Where(param => param.Value != null).ToList().ForEach(param =>
                {
                    request.AddParameterIfNotNull(param);
                });

                // timeout is given in seconds (120), unlike the request Timeout, which is in
                // milliseconds (20000).
                return RestClient.SafeExecute<PurchaseResponceContent>(
                    request,
                    Logger,
                    retryInterval: 25,
                    timeout: (int)TimeSpan.FromMinutes(2).TotalSeconds);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "An error occurred while creating the order: {ErrorMessage}", exception.Message);
                return new RestResponse<PurchaseResponceContent> { ErrorException = exception, ErrorMessage = exception.Message };
            }
        }

        /// <summary>
        /// Delete a purchase.
        /// </summary>
        /// <returns>Information about the deleted purchase.</returns>
        public RestResponse<DeletedPurchaseResponceContent> DeletePurchase(string orderNum)
        {
            try
            {
                // The delete path is on API version 1 while the other calls use version 2.
                var request = new RestRequest
                {
                    Resource = UriPathForDeletePurchase,
                    Method = Method.Get,
                    Timeout = (int)TimeSpan.FromSeconds(20).TotalMilliseconds
                }
                    .AddParameterIfNotNull(NameParamOrderNum, orderNum);

                // Same retry interval as CreatePurchase, but half the overall limit: 60 seconds.
                return RestClient.SafeExecute<DeletedPurchaseResponceContent>(
                    request,
                    Logger,
                    retryInterval: 25,
                    timeout: (int)TimeSpan.FromMinutes(1).TotalSeconds);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "An error occurred while deleting the order: {ErrorMessage}", exception.Message);
                return new RestResponse<DeletedPurchaseResponceContent> { ErrorException = exception, ErrorMessage = exception.Message };
            }
        }

        /// <summary>
        /// Fast settlement procedure (proforma), without forming and registering the order.
        /// </summary>
        /// <param name="requestParams">Dictionary of request parameters.</param>
        /// <param name="userIdParam">Customer ID parameter, which will be used to calculate the action.</param>
        /// <returns>Calculation result.</returns>
        public RestResponse<CalcData> Calc(
            Dictionary<CalcParam, object> requestParams,
            KeyValuePair<UserIdParam, object> userIdParam = default,
            int? timeout = null)
        {
            // Checked before the try block, so a null dictionary reaches the caller as an
            // exception rather than as an error response.
            if (requestParams == null)
            {
                throw new ArgumentNullException(nameof(requestParams));
            }

            try
            {
                // A caller-supplied timeout is in milliseconds; without one the request waits
                // 10000 ms. discount_points_writeoff is always sent as "0" and is added before the
                // caller's parameters.
                var request = new RestRequest
                {
                    Resource = UriPathForCalc,
                    Method = Method.Get,
                    Timeout = timeout ?? (int)TimeSpan.FromSeconds(10).TotalMilliseconds
                }
                    .AddParameterIfNotNull(NameParamDiscountPointsWriteoff, EmptyDiscountPointsWriteoffValue)
                    .AddParameterIfNotNull(userIdParam);

                requestParams.Where(param => param.Value != null).ToList().ForEach(param =>
                {
                    request.AddParameterIfNotNull(param);
                });

                // Identical requests within 10 seconds may get the stored result, so a calculation
                // repeated in that window need not reach the server.
                return RestClient.CachedExecute<CalcData>(
                    request,
                    Logger,
                    AppCache,
                    TimeSpan.FromSeconds(10));
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "An error occurred while calculating preferences: {ErrorMessage}", exception.Message);
                return new RestResponse<CalcData> { ErrorException = exception, ErrorMessage = exception.Message };
            }
        }

        #endregion
    }
}
