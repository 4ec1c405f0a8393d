using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Autofac;
using FrontHost.Front;
using LazyCache;
using LazyCache.Providers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Plugin.Sdk.Wpf;
using SailPlay.Server;
using Xunit;

// HostContext, PluginContext and LazyCache's default cache are static: one plug-in at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.App.Tests;

/// <summary>
/// The SailPlay stand-in in this process on a free port with its seed, a config folder pointing the plug-in at it
/// (store 1001 / demo-key-1001 / PIN 1234), and the in-memory front with
/// the plug-in started through <see cref="Plugin.EntryPoint"/> as FrontHost's console starts it.
/// The stand-in's certificate must be trusted: run stubs/SailPlay.Server/trust-cert.sh once before building.
/// </summary>
public sealed class PluginFront : IDisposable
{
    public const string Ivan = "79990000001";
    public const string CommentProduct = "13579024680135790123";

    /// <param name="http">The base config names the server with http:// (the plug-in saves it back as https://).</param>
    public PluginFront(bool http = false)
    {
        CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;   // as FrontHost's console

        // FrontPlugin registers `new CachingService()`, which shares LazyCache's default cache: a fresh one for each
        // plug-in, so no login, calc or product id of another test's front or server is found in it
        CachingService.DefaultCacheProvider = new Lazy<ICacheProvider>(() => new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions())));

        var port = FreePort();
        Server = global::SailPlay.Server.Program.Create(["--port", port.ToString()]);
        // Added before StartAsync, while the request pipeline can still be built. Returning
        // without next() answers 503 to any path containing "calc" while RefuseCalc is set.
        Server.Use(async (context, next) =>
        {
            if (RefuseCalc && context.Request.Path.Value.Contains("calc"))
            {
                context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
                return;
            }

            await next();
        });
        Server.StartAsync().GetAwaiter().GetResult();
        State = Server.Services.GetRequiredService<SailPlayState>();

        // A fresh folder for each instance, deleted in Dispose.
        ConfigDir = Directory.CreateTempSubdirectory("plugin-app-tests-").FullName;
        File.WriteAllText(Path.Combine(ConfigDir, "base.sailplay_plugin_config.json"),
            $$"""
            {
              "RangeCountCharCardNumber": "10",
              "FirstSailPlayAccount": { "Server": "{{(http ? "http" : "https")}}://localhost:{{port}}/", "StoreDepartmentKey": "demo-key-1001", "StoreDepartmentId": "1001", "PinCode": "1234" },
              "SecondSailPlayAccount": {}, "DarkMode": true, "IsBonusesUse": true, "AutoShowLoyalty": false, "PrintAdditionalInformation": true, "TagList": []
            }
            """);

        Front = new InMemoryFront(Path.Combine(AppContext.BaseDirectory, "menu.json"), Input, Output);
        // Made last, once the server and config folder exist, since it starts the plug-in against
        // them.
        Host = new PluginHost(Front, ConfigDir, typeof(Plugin.EntryPoint).Assembly);
    }

    public WebApplication Server { get; }
    public SailPlayState State { get; }
    public string ConfigDir { get; }
    public Answers Input { get; } = new();
    public StringWriter Output { get; } = new();
    public InMemoryFront Front { get; }
    public PluginHost Host { get; }

    /// <summary>The stand-in answers calc with 503 while set.</summary>
    public bool RefuseCalc { get; set; }

    /// <summary>What the front wrote: its messages, the plug-in's log, prints.</summary>
    public string Text
    {
        get
        {
            // Locked because the plug-in can write from other threads.
            lock (Output)
            {
                return Output.ToString();
            }
        }
    }

    public T Resolve<T>() => PluginContext.Container.Resolve<T>();

    public Order Order(int number) => Front.Orders.Single(order => order.Number == number);

    public static OrderProductItem Item(Order order, string number) => order.LiveItems.Single(item => item.Product.Number == number);

    /// <summary>A new order with the products (quick code, amount).</summary>
    public Order NewOrder(params (string Code, decimal Amount)[] products)
    {
        var order = Front.NewOrder();
        foreach (var (code, amount) in products)
        {
            Front.AddProduct(code, amount);
        }

        return order;
    }

    /// <summary>Ivan checked in with the promocode by the guest app's quick check-in QR.</summary>
    public void QuickCheckin(string promocode) => Front.Scan($$"""s_p:{"gst":{"p_n":"{{Ivan}}"},"p_code":"{{promocode}}"}""");

    /// <summary>A terminal task for the open order; the completion it got.</summary>
    public (string Status, string Result) Task(string method, string payload)
    {
        // "$order" becomes the open order's id. With no open order it becomes empty. Single
        // expects exactly one completion by the time Publish returns.
        var id = Host.TerminalService.Publish(method, payload.Replace("$order", Front.CurrentOrder?.Id.ToString()));
        var completion = Host.TerminalService.Completions.Single(c => c.TaskId == id);
        return (completion.Status.ToString(), completion.ResultJson);
    }

    public T Locked<T>(Func<SailPlayState, T> read)
    {
        lock (State)
        {
            return read(State);
        }
    }

    /// <summary>Waits until the front shows the message (work the plug-in runs on another thread).</summary>
    public bool WaitForMessage(string message)
    {
        // Up to 200 checks 50 ms apart, about ten seconds.
        for (var i = 0; i < 200 && !Messages.Contains(message); i++)
        {
            Thread.Sleep(50);
        }

        return Messages.Contains(message);
    }

    public string[] Messages
    {
        get
        {
            lock (Front.Sync)
            {
                return Front.Messages.ToArray();
            }
        }
    }

    public void Dispose()
    {
        // The plug-in is stopped before its server and config folder go away.
        Host.Dispose();
        Server.DisposeAsync().AsTask().GetAwaiter().GetResult();
        Directory.Delete(ConfigDir, true);
    }

    /// <summary>
    /// Port 0 makes the OS pick an unused loopback port. The listener is stopped so the server can
    /// bind it.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

/// <summary>
/// The cashier's answers to pop-ups and PIN prompts, one a line; each may run an action first; none left: cancelled.
/// </summary>
public sealed class Answers : TextReader
{
    private readonly Queue<(string Answer, Action Before)> _answers = new();

    public Answers Add(string answer, Action before = null)
    {
        lock (_answers)
        {
            _answers.Enqueue((answer, before));
        }

        return this;
    }

    /// <summary>
    /// Null once the queue is empty, which the front takes as a cancelled prompt.
    /// </summary>
    public override string ReadLine()
    {
        (string Answer, Action Before) next;
        lock (_answers)
        {
            if (!_answers.TryDequeue(out next))
            {
                return null;
            }
        }

        // Runs outside the lock, so other threads can keep adding answers while it runs.
        next.Before?.Invoke();
        return next.Answer;
    }
}
