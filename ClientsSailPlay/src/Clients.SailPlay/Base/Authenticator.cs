/*
 * Attaches SailPlay login credentials to outgoing RestSharp requests. Each Authenticate call runs
 * a synchronous LoginClient.Login and checks the result in three steps: data present, status Ok,
 * and a non-blank token. For GET requests it then adds or replaces the token and store department
 * id as request parameters. Any failure, including its own validation exceptions, is logged and
 * returned as a faulted ValueTask instead of being thrown, so the error appears when RestSharp
 * awaits the authenticator.
 */
namespace Clients.SailPlay.Base;

using System;
using System.Security.Authentication;
using System.Threading.Tasks;
using Interfaces;
using Models;
using RestSharp;
using RestSharp.Authenticators;
using Serilog;

internal class Authenticator : IAuthenticator
{
    public ILoginClient LoginClient { get; }
    public ILogger Logger { get; }
    /// <summary>
    /// Supplies StoreDepartmentId, which is sent with every authenticated GET request.
    /// </summary>
    private readonly SailPlayConfig SailPlayConfig;

    public Authenticator(ILoginClient loginClient, SailPlayConfig sailPlayConfig, ILogger logger)
    {
        LoginClient = loginClient;
        SailPlayConfig = sailPlayConfig;
        Logger = logger;
    }

    private const string NameParamStoreDepId = "store_department_id";
    private const string NameParamToken = "token";

    public ValueTask Authenticate(RestClient client, RestRequest request)
    {
        try
        {
            // A fresh login runs on every request; this class keeps no token between calls.
            var response = LoginClient.Login();
            var content = response?.Data;

            if (content == null)
            {
                throw new AuthenticationException("An empty response was received.");
            }
            if (content.Status != Enums.ResponceStatus.Ok)
            {
                throw new AuthenticationException($"The service reported with an error: {response.Content}.");
            }
            if (string.IsNullOrWhiteSpace(content.Token))
            {
                throw new AuthenticationException($"Empty token received: {response.Content}.");
            }
            // Only GET requests receive the parameters; other methods still trigger a login but
            // are left unchanged.
            if (request.Method == Method.Get && request is not null)
            {
                // AddOrUpdate replaces an existing parameter of the same name, so
                // re-authenticating a request does not duplicate it; true asks for URL encoding.
                request.AddOrUpdateParameter(NameParamToken, content?.Token, true);
                request.AddOrUpdateParameter(NameParamStoreDepId, SailPlayConfig.StoreDepartmentId, true);
            }

            // default is an already completed, successful ValueTask.
            return default;
        }
        catch (Exception exception)
        {
            Logger.Error(exception, "Authentication failed: {ErrorMessage}", exception.Message);
            // The exception is wrapped in a faulted task, not rethrown, so the caller observes it
            // when awaiting.
            return new ValueTask(Task.FromException(exception));
        }
    }
}
