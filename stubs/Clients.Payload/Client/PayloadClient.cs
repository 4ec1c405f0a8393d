// Stand-in for the Clients.Payload client: keeps each payload as JSON in the in-memory cache for its expiration
// and logs what it stored.
using System;
using System.Threading.Tasks;
using Clients.Payload.Interfaces;
using Clients.Payload.Models;
using LazyCache;
using Newtonsoft.Json;
using Serilog;

namespace Clients.Payload.Client
{
    public class PayloadClient : IPayloadClient
    {
        /// <summary>
        /// Prefix of the cache key a payload is stored under: CacheKeyPrefix + key
        /// </summary>
        public const string CacheKeyPrefix = "clients.payload.";

        private readonly IAppCache _appCache;
        private readonly ILogger _logger;

        public PayloadClient(IAppCache appCache, ILogger logger)
        {
            _appCache = appCache;
            _logger = logger;
        }

        /// <inheritdoc />
        public Task SetInfoAsync(string key, SetPayloadModel model)
        {
            var json = JsonConvert.SerializeObject(model.Payload);
            _appCache.Add(CacheKeyPrefix + key, json, DateTimeOffset.Now.AddMinutes(model.Expiration));
            _logger.Information("Payload {Key} stored for {Expiration} min: {Payload}", key, model.Expiration, json);

            return Task.CompletedTask;
        }
    }
}
