/*
 * Shared setup for SailPlay API clients. It keeps the config, logger and cache for subclasses and
 * builds one RestClient per instance, using SailPlayConfig.Server as the base URL and Newtonsoft
 * JSON. The attached Authenticator makes every request log in first and, for GET requests, carry
 * the token and store department id.
 */
namespace Clients.SailPlay.Base;

using Interfaces;
using LazyCache;
using Models;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Serilog;

public abstract class BaseClient
{
    public RestClient RestClient { get; private set; }
    public SailPlayConfig SailPlayConfig { get; private set; }
    public ILogger Logger { get; private set; }
    public IAppCache AppCache { get; private set; }

    protected BaseClient(ILoginClient loginClient, SailPlayConfig sailPlayConfig, ILogger logger, IAppCache appCache)
    {
        SailPlayConfig = sailPlayConfig;
        Logger = logger;
        AppCache = appCache;

        // This is a process-wide static setting, so it affects all connections in the application,
        // not only this client.
        System.Net.ServicePointManager.UseNagleAlgorithm = false;
        
        // 30 seconds gives 30000 ms; with ThrowOnDeserializationError off, malformed JSON leaves
        // Data null instead of throwing.
        var options = new RestClientOptions
        {
            BaseUrl = new Uri(SailPlayConfig.Server),
            MaxTimeout = (int)TimeSpan.FromSeconds(30).TotalMilliseconds,
            FollowRedirects = true,
            MaxRedirects = 2,
            ThrowOnDeserializationError = false,
            Expect100Continue = true
        };
        RestClient = new RestClient(options)
        {
            Authenticator = new Authenticator(loginClient, sailPlayConfig, Logger)
        };
        RestClient.UseNewtonsoftJson();
    }
}
