namespace Clients.General.Extensions
{
    using System;
    using System.Linq;
    using System.Threading;
    using global::Clients.General.Enums;
    using global::Clients.General.Settings;
    using LazyCache;
    using RestSharp;
    using Serilog;

    /// <summary>
    /// Execution of REST requests with logging, caching and retries.
    /// </summary>
    public static class RestClientExtensions
    {
        /// <summary>
        /// Execute a request and log it.
        /// </summary>
        public static RestResponse Execute(this RestClient client, RestRequest request, ILogger logger, LoggingSettings loggingSettings = null)
        {
            var response = client.Execute(request, CancellationToken.None);
            Log(client, request, response, logger, loggingSettings);
            return response;
        }

        /// <summary>
        /// Execute a request, deserialize its answer and log it.
        /// </summary>
        public static RestResponse<T> Execute<T>(this RestClient client, RestRequest request, ILogger logger, LoggingSettings loggingSettings = null)
        {
            var response = RestClientSyncExtensions.Execute<T>(client, request);
            Log(client, request, response, logger, loggingSettings);
            return response;
        }

        /// <summary>
        /// Execute a request, or take its answer from the cache. A failed answer is not kept.
        /// </summary>
        /// <param name="expiration">How long the answer is kept; the cache's default when null.</param>
        /// <param name="key">The cache key; made from the request when null.</param>
        public static RestResponse<T> CachedExecute<T>(
            this RestClient client,
            RestRequest request,
            ILogger logger,
            IAppCache appCache,
            TimeSpan? expiration = null,
            string key = null,
            LoggingSettings loggingSettings = null)
        {
            // Requests with the same method, resource and parameters share one cache entry.
            key ??= GetCacheKey(request);

            var cached = appCache.Get<RestResponse<T>>(key);
            // Only successful answers are ever added, so a failed request is sent again on the
            // next call.
            if (cached != null)
            {
                logger.Debug("Answer to {Resource} taken from the cache", request.Resource);
                return cached;
            }

            var response = client.Execute<T>(request, logger, loggingSettings);
            if (response.IsSuccessful)
            {
                if (expiration.HasValue)
                {
                    // The expiration counts from now, as an absolute time.
                    appCache.Add(key, response, DateTimeOffset.Now.Add(expiration.Value));
                }
                else
                {
                    appCache.Add(key, response);
                }
            }

            return response;
        }

        /// <summary>
        /// Execute a request; on a failed answer retry every <paramref name="retryInterval"/> seconds
        /// until <paramref name="timeout"/> seconds have passed.
        /// </summary>
        public static RestResponse SafeExecute(this RestClient client, RestRequest request, ILogger logger, int retryInterval = 5, int timeout = 60, LoggingSettings loggingSettings = null)
        {
            return Retry(() => client.Execute(request, logger, loggingSettings), request, logger, retryInterval, timeout);
        }

        /// <summary>
        /// Execute a request and deserialize its answer; on a failed answer retry every <paramref name="retryInterval"/> seconds
        /// until <paramref name="timeout"/> seconds have passed.
        /// </summary>
        public static RestResponse<T> SafeExecute<T>(this RestClient client, RestRequest request, ILogger logger, int retryInterval = 5, int timeout = 60, LoggingSettings loggingSettings = null)
        {
            return Retry(() => client.Execute<T>(request, logger, loggingSettings), request, logger, retryInterval, timeout);
        }

        private static TResponse Retry<TResponse>(Func<TResponse> execute, RestRequest request, ILogger logger, int retryInterval, int timeout)
            where TResponse : RestResponse
        {
            // The deadline is fixed once, before the first attempt, so time spent executing counts
            // against the timeout.
            var deadline = DateTime.UtcNow.AddSeconds(timeout);
            while (true)
            {
                var response = execute();
                // There is always at least one attempt. The loop stops when the next attempt would
                // start after the deadline. With instant failures, interval 5 and timeout 60,
                // attempts run at 0, 5, ..., 60 s, 13 in all. A timeout shorter than the interval
                // allows a single attempt.
                if (response.IsSuccessful || DateTime.UtcNow.AddSeconds(retryInterval) > deadline)
                {
                    return response;
                }

                logger.Warning("Request {Resource} failed, retry in {RetryInterval} s", request.Resource, retryInterval);
                // This blocks the calling thread for the whole interval.
                Thread.Sleep(TimeSpan.FromSeconds(retryInterval));
            }
        }

        private static string GetCacheKey(RestRequest request)
        {
            // Parameters are sorted by name, so the same set added in another order gives the same
            // key. Example: "GET:users/info?phone=79001234567&token=abc".
            var parameters = request.Parameters
                .OrderBy(parameter => parameter.Name)
                .Select(parameter => $"{parameter.Name}={parameter.Value}");
            return $"{request.Method}:{request.Resource}?{string.Join("&", parameters)}";
        }

        private static void Log(RestClient client, RestRequest request, RestResponse response, ILogger logger, LoggingSettings loggingSettings)
        {
            loggingSettings ??= new LoggingSettings();
            // With Wrote only the length is logged, for example "(1532 characters)". Null content
            // counts as 0.
            var content = loggingSettings.ContentHandling == HandlingType.Wrote
                ? $"({response.Content?.Length ?? 0} characters)"
                : response.Content;

            // A failure is always logged as an error with the full URI, whatever LoggingFormat
            // says.
            if (!response.IsSuccessful)
            {
                logger.Error(response.ErrorException, "Request {Method} {Uri} failed: {StatusCode} {ErrorMessage} {Content}",
                    request.Method, client.BuildUri(request), response.StatusCode, response.ErrorMessage, content);
            }
            else if (loggingSettings.LoggingFormat == LoggingType.Content)
            {
                logger.Information("Response {Resource}: {Content}", request.Resource, content);
            }
            else
            {
                logger.Information("Request {Method} {Uri} answered {StatusCode}: {Content}",
                    request.Method, client.BuildUri(request), response.StatusCode, content);
            }
        }
    }
}
