// Stand-in for the SailPlay API server: the host, serving the SailPlay endpoints over HTTPS on localhost.
namespace SailPlay.Server;

using System.Security.Cryptography.X509Certificates;

public static class Program
{
    public static void Main(string[] args)
    {
        Create(args).Run();
    }

    /// <summary>
    /// Builds the server. Settings (arguments or environment): <c>--port</c> (5443), <c>--seed</c> (seed.json beside
    /// the program), <c>--cert</c> (certs/localhost.pfx beside the program, made by trust-cert.sh).
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        var port = builder.Configuration.GetValue("port", 5443);
        var seed = builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
        var cert = builder.Configuration["cert"] ?? Path.Combine(AppContext.BaseDirectory, "certs", "localhost.pfx");
        if (!File.Exists(cert))
        {
            throw new FileNotFoundException($"No certificate {cert}: run stubs/SailPlay.Server/trust-cert.sh, then build again.");
        }

        builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenLocalhost(
            port,
            listen => listen.UseHttps(X509CertificateLoader.LoadPkcs12FromFile(cert, null))));

        // the state is also a service, so a test that starts the server in its process can read it
        var state = SailPlayState.Load(seed);
        builder.Services.AddSingleton(state);
        var app = builder.Build();
        var api = new SailPlayApi(state);
        app.Use(async (context, next) =>
        {
            await next();
            var query = string.Join("&", context.Request.Query.Where(p => p.Key != "token").Select(p => $"{p.Key}={p.Value}"));
            Console.WriteLine(
                $"{DateTime.Now:HH:mm:ss} {context.Request.Method} {context.Request.Path} {(query.Length > 200 ? query[..200] + "..." : query)}"
                + $" -> {context.Items["answer"] ?? context.Response.StatusCode.ToString()}");
        });
        app.MapPost("api/v2/login", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            return api.Answer(context, false, () => api.Login(form));
        });
        foreach (var (path, handler) in api.Routes)
        {
            app.MapGet(path, (HttpContext context) => api.Answer(context, true, () => handler(context.Request.Query)));
        }

        return app;
    }
}
