/*
 * Exercises the SailPlay clients' shared request path against the SailPlay server that the
 * collection runs in this process. A refused login, or an Ok login with an empty token, must
 * surface as an AuthenticationException on the call that needed it. SafeExecute must keep trying
 * until a server that starts late answers. CachedExecute must answer a repeat only from the same
 * cache instance.
 */
using System.Security.Authentication;
using Clients.General.Extensions;
using Clients.SailPlay.Clients;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Models;
using Clients.SailPlay.Params;
using Clients.SailPlay.RequestBody;
using Clients.SailPlay.ResponceContent;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Serilog.Core;
using Xunit;
using static Clients.SailPlay.Tests.SailPlayServerFixture;

namespace Clients.SailPlay.Tests;

/// <summary>
/// What the clients rest on: authentication, retries and the cache.
/// </summary>
[Collection(nameof(SailPlayServerFixture))]
public sealed class RequestHandlingTests(SailPlayServerFixture server)
{
    [Fact]
    public void RefusedLoginOrEmptyTokenFailsTheRequestAndARefusedLoginIsNotKept()
    {
        // A cache of its own, so no login cached by another test in the collection can answer
        // here.
        var cache = NewCache();
        // PIN 0000 is not the seeded PIN, so the server refuses this login.
        var refusedConfig = server.Config("0000");
        // The refused login is not thrown out of GetUserInfo; the test reads it from the
        // response's ErrorException.
        var refused = new UserClient(new LoginClient(refusedConfig, Logger.None, cache), refusedConfig, Logger.None, cache)
            .GetUserInfo(new(UserIdParam.UserPhone, "79990000001"));
        // The fake login client reports Ok with an empty token, so an Ok status alone must not
        // count as logged in.
        var emptyToken = new UserClient(new EmptyTokenLoginClient(server.Config()), server.Config(), Logger.None, cache)
            .GetCategoriesList();

        Assert.IsType<AuthenticationException>(refused.ErrorException);
        // The key is built from store department id, key and PIN; null means the refused login was
        // not stored.
        Assert.Null(cache.Get<object>($"login-{StoreDepartmentId}-{StoreDepartmentKey}-0000"));
        Assert.IsType<AuthenticationException>(emptyToken.ErrorException);
    }

    [Fact]
    public async Task SafeExecuteRetriesUntilItGetsAnAnswer()
    {
        // The port is chosen now, but nothing listens on it until the delayed start below.
        var port = FreePort();
        var starting = Task.Run(async () =>
        {
            await Task.Delay(TimeSpan.FromSeconds(2));
            return await Start(port);
        });

        // Called while nothing listens on the port; the Ok status shows SafeExecute kept retrying
        // until the late server answered, inside its timeout.
        var response = Client($"https://localhost:{port}/")
            .SafeExecute<LoginResponceContent>(LoginRequest(), Logger.None, retryInterval: 1, timeout: 30);
        // Awaited after the call so the late server is disposed when the test ends.
        await using var lateServer = await starting;

        Assert.Equal(ResponceStatus.Ok, response.Data.Status);
    }

    [Fact]
    public void CachedExecuteAnswersARepeatFromTheCache()
    {
        var client = Client(server.Url);
        var cache = NewCache();

        // The same request and cache twice, then a new cache: the repeat must return the first
        // token, while the fresh login gets a different token from the server.
        var first = client.CachedExecute<LoginResponceContent>(LoginRequest(), Logger.None, cache).Data.Token;
        var repeat = client.CachedExecute<LoginResponceContent>(LoginRequest(), Logger.None, cache).Data.Token;
        var fresh = client.CachedExecute<LoginResponceContent>(LoginRequest(), Logger.None, NewCache()).Data.Token;

        Assert.Equal(first, repeat);
        Assert.NotEqual(first, fresh);
    }

    private static RestClient Client(string url)
    {
        var client = new RestClient(new RestClientOptions(url));
        client.UseNewtonsoftJson();
        return client;
    }

    /// <summary>
    /// Form-encoded login body with the seeded store department id, key and PIN, which the server
    /// accepts.
    /// </summary>
    private static RestRequest LoginRequest() => new RestRequest("api/v2/login/", Method.Post).AddParameter(
        "application/x-www-form-urlencoded",
        new LoginRequestBody(StoreDepartmentId, StoreDepartmentKey, PinCode).ToString(),
        ParameterType.RequestBody);

    /// <summary>
    /// Answers Login without a network call, giving UserClient an Ok login whose token is empty.
    /// </summary>
    private sealed class EmptyTokenLoginClient(SailPlayConfig config) : ILoginClient
    {
        public SailPlayConfig SailPlayConfig => config;

        public RestResponse<LoginResponceContent> Login() =>
            new() { Data = new LoginResponceContent { Status = ResponceStatus.Ok, Token = "" } };
    }
}
