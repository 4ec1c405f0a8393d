/*
 * Logs in to the SailPlay API with the store department credentials from SailPlayConfig and
 * returns the typed login response. The constructor builds one RestClient from the configured
 * server, and Login posts a form-encoded body through it under a cache key from GetLoginKey. A
 * failed or error-status result removes the entry under that same key from AppCache. Exceptions
 * never leave Login; they come back inside a response object.
 */
namespace Clients.SailPlay.Clients
{
    using System;
    using System.Net;
    using global::Clients.General.Extensions;
    using global::Clients.SailPlay.Interfaces;
    using global::Clients.SailPlay.Models;
    using global::Clients.SailPlay.RequestBody;
    using global::Clients.SailPlay.ResponceContent;
    using LazyCache;
    using RestSharp;
    using RestSharp.Serializers.NewtonsoftJson;
    using Serilog;

    public class LoginClient : ILoginClient
    {
        #region Constants

        /// <summary>
        /// The URL path to the login method.
        /// </summary>
        private const string UriPathForLogin = "api/v2/login/";

        #endregion

        /// <summary>
        /// REST client.
        /// </summary>
        public RestClient RestClient { get; private set; }

        public SailPlayConfig SailPlayConfig { get; private set; }

        /// <summary>
        /// The SailPlay logger.
        /// </summary>
        public ILogger Logger { get; }

        /// <summary>
        /// The cache service.
        /// </summary>
        public IAppCache AppCache { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public LoginClient(SailPlayConfig sailPlayConfig, ILogger logger, IAppCache appCache)
        {
            SailPlayConfig = sailPlayConfig;
            Logger = logger;
            AppCache = appCache;

            // This setting is process-wide in .NET, so it affects every ServicePoint connection in
            // the application, not only this client.
            ServicePointManager.UseNagleAlgorithm = false;

            // Uri throws if Server is null or not absolute, and the constructor lets that escape;
            // a request may take up to five seconds, with at most one redirect followed.
            var options = new RestClientOptions
            {
                BaseUrl = new Uri(SailPlayConfig.Server),
                MaxTimeout = (int)TimeSpan.FromSeconds(5).TotalMilliseconds,
                FollowRedirects = true,
                MaxRedirects = 1
            };

            RestClient = new RestClient(options);
            RestClient.UseNewtonsoftJson();
        }

        /// <summary>
        /// Login to the SailPlay API.
        /// </summary>
        /// <returns>The token string.</returns>
        public RestResponse<LoginResponceContent> Login()
        {
            try
            {
                var body = new LoginRequestBody(SailPlayConfig.StoreDepartmentId, SailPlayConfig.StoreDepartmentKey, SailPlayConfig.PinCode);

                var request =
                    new RestRequest(UriPathForLogin, Method.Post)
                        .AddHeader("accept", "application/json")
                        .AddHeader("content-type", "application/x-www-form-urlencoded")
                        .AddParameter("application/x-www-form-urlencoded", body.ToString(), ParameterType.RequestBody);

                // The request goes through CachedExecute with a 12-hour lifetime and the key from
                // GetLoginKey.
                var response = RestClient.CachedExecute<LoginResponceContent>(
                    request,
                    Logger,
                    AppCache,
                    TimeSpan.FromHours(12),
                    GetLoginKey());

                // When Data is null the status comparison is false, so the HTTP status code alone
                // decides whether the entry is dropped.
                if (response == null
                    || response.Data?.Status == Enums.ResponceStatus.Error
                    || !response.IsSuccessStatusCode)
                {
                    AppCache.Remove(GetLoginKey());
                }

                return response;
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Authorization request failed with error: {ErrorMessage}", exception.Message);
                // No status code is set here, so callers must check ErrorException rather than
                // rely on Data.
                return new RestResponse<LoginResponceContent> { ErrorException = exception, ErrorMessage = exception.Message };
            }
        }

        /// <summary>
        /// Get the login key for a request.
        /// </summary>
        /// <returns>Login key string.</returns>
        private string GetLoginKey()
        {
            // Different department, key or PIN values give different keys, e.g. id 5, key "a", PIN
            // "1" gives "login-5-a-1".
            return $"login-{SailPlayConfig.StoreDepartmentId}-{SailPlayConfig.StoreDepartmentKey}-{SailPlayConfig.PinCode}";
        }
    }
}
