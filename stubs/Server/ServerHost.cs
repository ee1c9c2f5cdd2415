// Stand-in for the MitaNex API server: starts it (in its own process through Program, or inside a test) and stops it.
using MitaNex.Server.Json;
using MitaNex.Server.Routes;
using MitaNex.Server.Store;

namespace MitaNex.Server;

public sealed class ServerHost : IAsyncDisposable, IDisposable
{
    private readonly WebApplication _app;

    private ServerHost(WebApplication app, string baseAddress)
    {
        _app = app;
        BaseAddress = baseAddress;
    }

    /// <summary>scheme://host:port the server is bound to (the real port when started on port 0).</summary>
    public string BaseAddress { get; }

    /// <summary>The base URL to give the app (any "v..." path segment is served).</summary>
    public string ApiUrl => BaseAddress + "/v1.3";

    /// <summary>Starts the server on url (e.g. http://127.0.0.1:0), seeded from dataPath (default: Data/seed.json beside the assembly).</summary>
    public static async Task<ServerHost> StartAsync(string url, string dataPath = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            ApplicationName = typeof(ServerHost).Assembly.GetName().Name,
            ContentRootPath = AppContext.BaseDirectory
        });
        builder.WebHost.UseUrls(url);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);

        var app = builder.Build();
        var store = new ApiStore();
        app.Use(AnswerProblemsAsync);
        MapRoutes(app, store);

        await app.StartAsync();
        try
        {
            var baseAddress = app.Urls.First().TrimEnd('/');
            lock (store.Gate)
            {
                store.PublicBaseAddress = baseAddress;
                SeedLoader.Load(store, dataPath ?? DefaultSeedPath);
            }
            return new ServerHost(app, baseAddress);
        }
        catch
        {
            await app.DisposeAsync();
            throw;
        }
    }

    public Task WaitForShutdownAsync()
    {
        return _app.WaitForShutdownAsync();
    }

    public async ValueTask DisposeAsync()
    {
        await _app.StopAsync();
        await _app.DisposeAsync();
    }

    public void Dispose()
    {
        DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    private static string DefaultSeedPath => Path.Combine(Path.GetDirectoryName(typeof(ServerHost).Assembly.Location)!, "Data", "seed.json");

    private static void MapRoutes(WebApplication app, ApiStore store)
    {
        DocumentRoutes.MapMediaUploads(app, store);
        var version = app.MapGroup("/{version:regex(^v)}");
        DocumentRoutes.MapMediaUploads(version, store);

        var api = version.MapGroup("/api");
        AccountRoutes.Map(api, store);

        var secured = api.MapGroup(string.Empty).RequireSignedInUser(store);
        SubmissionRoutes.Map(secured, store);
        DocumentRoutes.Map(secured, store);
        UserDataRoutes.Map(secured, store);
        RecordRoutes.Map(secured, store);
    }

    private static async Task AnswerProblemsAsync(HttpContext context, RequestDelegate next)
    {
        try
        {
            await next(context);
        }
        catch (ApiProblem problem) when (!context.Response.HasStarted)
        {
            await WriteMessageAsync(context, problem.Status, problem.Message);
        }
        catch (Exception ex) when (!context.Response.HasStarted)
        {
            Console.Error.WriteLine(ex);
            await WriteMessageAsync(context, StatusCodes.Status500InternalServerError, "The server failed: " + ex.Message);
        }
    }

    private static async Task WriteMessageAsync(HttpContext context, int status, string message)
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        await context.Response.WriteAsync(ApiJson.Serialize(new { Message = message }));
    }
}
