using System.Net;
using System.Net.Sockets;
using Clients.SailPlay.Models;
using LazyCache;
using LazyCache.Providers;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Caching.Memory;
using Xunit;

namespace Clients.SailPlay.Tests;

/// <summary>
/// The SailPlay stand-in, started in this process on a free port with its seed (its certificate must be trusted:
/// run stubs/SailPlay.Server/trust-cert.sh once before building).
/// </summary>
public sealed class SailPlayServerFixture : IAsyncLifetime
{
    public const string StoreDepartmentId = "1001";
    public const string StoreDepartmentKey = "demo-key-1001";
    public const string PinCode = "1234";

    public WebApplication Server { get; private set; }
    public string Url { get; private set; }

    public async Task InitializeAsync()
    {
        var port = FreePort();
        Server = await Start(port);
        Url = $"https://localhost:{port}/";
    }

    /// <summary>
    /// Runs once, after the last test of the collection.
    /// </summary>
    public Task DisposeAsync() => Server.DisposeAsync().AsTask();

    /// <summary>
    /// Points the clients at this fixture's server. Passing another PIN lets a test make the login
    /// fail.
    /// </summary>
    public SailPlayConfig Config(string pinCode = PinCode) => new()
    {
        Server = Url,
        StoreDepartmentId = StoreDepartmentId,
        StoreDepartmentKey = StoreDepartmentKey,
        PinCode = pinCode
    };

    public static async Task<WebApplication> Start(int port)
    {
        var server = global::SailPlay.Server.Program.Create(["--port", port.ToString()]);
        await server.StartAsync();
        return server;
    }

    /// <summary>
    /// Port 0 makes the OS pick an unused loopback port. The listener is stopped at once so the
    /// server can bind that port.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// A cache of its own (a plain <see cref="CachingService"/> shares one memory cache with every other).
    /// </summary>
    public static IAppCache NewCache() => new CachingService(new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions())));
}

/// <summary>
/// Every test class in this collection shares one server, started once. xUnit does not run those
/// classes in parallel.
/// </summary>
[CollectionDefinition(nameof(SailPlayServerFixture))]
public sealed class SailPlayServerCollection : ICollectionFixture<SailPlayServerFixture>
{
}
