/*
 * Runs the logging service's API in-process for tests, with a loopback TCP listener standing in
 * for the SQL Server config database. SqlPort accepts each connection, counts it and closes it at
 * once. It also writes a temporary appsettings.json whose connection string points at that port,
 * so every SqlClient attempt fails but can still be observed through Connections.
 * LoggingServiceHost builds on such a content root and registers the service's dependencies and
 * three search-field plugins itself. After Build it applies settings decryption, sets the API key
 * on the global state and starts the app on a free port. Tests then call the API through Http,
 * which already carries the X-ApiKey header, or resolve services from Services.
 */
using System.Net;
using System.Net.Sockets;
using LazyCache;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;
using Gallerel.Service.LoggingServiceCore.BackgroundServices;
using Gallerel.Service.LoggingServiceCore.Controllers;
using Gallerel.Service.LoggingServiceCore.DependencyInjection;
using Gallerel.Service.LoggingServiceCore.Extensions;
using Gallerel.Service.LoggingServiceCore.Models;
using Gallerel.Service.LoggingServiceCore.Services;

namespace Gallerel.Tests.LoggingService;

/// <summary>
/// A local port standing in for SQL Server: it only counts the connections SqlClient makes.
/// </summary>
public class SqlPort
{
    /// <summary>
    /// Incremented by the accept loop and read by tests on other threads, hence the Interlocked
    /// update.
    /// </summary>
    private int connections;
    /// <summary>
    /// Port 0 lets the OS pick a free port; the bound port is read back from LocalEndpoint in
    /// ConnectionString.
    /// </summary>
    private readonly TcpListener listener = new(IPAddress.Loopback, 0);

    public SqlPort()
    {
        // The listener is started here, so the port in ConnectionString and ContentRoot is the one
        // actually bound.
        listener.Start();
        // The accept loop is fire-and-forget and runs for the rest of the process. The using
        // disposes each client at the end of its iteration, so a connection is closed as soon as
        // it is counted and SqlClient never gets a login reply.
        _ = Task.Run(async () =>
        {
            while (true)
            {
                using var client = await listener.AcceptTcpClientAsync();
                Interlocked.Increment(ref connections);
            }
        });
    }

    public int Connections => connections;

    /// <summary>
    /// Connect Timeout=2 keeps each failed attempt short. Pooling=False makes every open make its
    /// own connection to the port, so each attempt adds one to Connections.
    /// </summary>
    public string ConnectionString => $"Server=127.0.0.1,{((IPEndPoint)listener.LocalEndpoint).Port};Database=Gallerel.Config;User Id=gallerel;Password=gallerel;TrustServerCertificate=True;Connect Timeout=2;Pooling=False";

    /// <summary>
    /// A content root with the service's settings pointing at this port.
    /// </summary>
    public string ContentRoot()
    {
        // Each call makes a new temporary directory, so every host or test gets its own settings
        // file.
        var root = Directory.CreateTempSubdirectory("loggingservice").FullName;
        // In the $$ raw string, single braces are JSON and double braces interpolate. DacpacPath
        // is the root itself, so a dacpac written into Root is the one the service reads.
        File.WriteAllText(Path.Combine(root, "appsettings.json"), $$"""
            { "SecretManagement": { "AutoGenerateCertificate": true, "DefaultCertificateStoreId": "FileCertificateStore" },
              "ConnectionStrings": { "GallerelConfig": "{{ConnectionString}}" },
              "LoggingServiceSettings": { "CreateDatabaseInterval": 3600, "DacpacPath": "{{root}}" } }
            """);
        return root;
    }
}

/// <summary>
/// The service's API with its own registrations. RegisterPlugins, the hosted services and
/// RunApplication wait for the config database, so the plugins are given here with their type ids.
/// </summary>
public class LoggingServiceHost : SqlPort
{
    /// <summary>
    /// The same key is set on the service's global state and sent by Http, so only clients without
    /// it are refused.
    /// </summary>
    public const string ApiKey = "test-key";

    public HttpClient Http { get; }

    public IServiceProvider Services { get; }

    public string Root { get; }

    public LoggingServiceHost()
    {
        Root = ContentRoot();
        // The content root is the temporary directory, so the service reads the appsettings.json
        // written by ContentRoot.
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = Root, ApplicationName = "Gallerel.Service.LoggingServiceCore" });
        // Port 0 again; the real address is read from app.Urls once the app has started.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        // Each service builds its own settings-protection classes (039 and 040 have theirs too): this service's one.
        var settingsProtection = typeof(LoggingServiceGlobalState).Assembly.GetType("Gallerel.Libraries.SettingsProtection.SettingsProtectionExtensions")!;
        settingsProtection.GetMethod("AddSettingsProtection")!.Invoke(null, [builder, "SecretManagement"]);
        builder.AddHybridCacheForAgent();
        builder.Services.AddHttpContextAccessor();
        builder.Services.AddSingleton<IAppCache>(new CachingService());
        builder.Services.RegisterManagers();
        builder.Services.AddLoggingServiceXApiKeyAuthentication();
        builder.Services.AddSingleton<LoggingServiceGlobalState>();
        builder.Services.AddSingleton<MaintenanceModeInformation>();
        builder.Services.AddScoped<UserService>();
        builder.Services.AddSingleton<MessageTypeReindexRun>();
        // Ids 2, 3 and 4 are the SearchFieldExpressionTypeId values the tests post; an id with no
        // registered plugin, such as 99, is refused.
        Plugin(builder.Services, new Gallerel.Plugin.SearchField.RegEx.SearchFieldExpressionTypes.RegEx(), 2);
        Plugin(builder.Services, new Gallerel.Plugin.SearchField.JSON.SearchFieldExpressionTypes.JSON(), 3);
        Plugin(builder.Services, new Gallerel.Plugin.SearchField.XPath.SearchFieldExpressionTypes.XPath(), 4);
        // AddApplicationPart lets controllers from the service assembly be discovered when it is
        // not the entry assembly. With the implicit Required suppressed, a request that omits a
        // non-nullable property such as Context still binds.
        builder.Services.AddControllers(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true).AddApplicationPart(typeof(LoggingServiceController).Assembly);

        var app = builder.Build();
        // As Program.cs: the saved settings hold the connection strings protected; this reads them decrypted.
        settingsProtection.GetMethod("AddDecryption")!.Invoke(null, [builder.Configuration, app.Services]);
        app.MapControllers();
        // The key is set before StartAsync, so no request can reach the controllers before it is
        // in place.
        app.Services.GetRequiredService<LoggingServiceGlobalState>().XApiKey = ApiKey;
        // Blocks because the fixture's constructor is synchronous.
        app.StartAsync().GetAwaiter().GetResult();

        Services = app.Services;
        // app.Urls holds the bound address with its real port only after start. The trailing slash
        // makes relative URIs like "Actions" append under /Service/Logging/.
        Http = new HttpClient { BaseAddress = new Uri(app.Urls.First() + "/Service/Logging/") };
        Http.DefaultRequestHeaders.Add("X-ApiKey", ApiKey);
    }

    /// <summary>
    /// Registers each plugin as its own ProcessingPlugin singleton, paired with the type id it is
    /// selected by.
    /// </summary>
    private static void Plugin(IServiceCollection services, ISearchFieldExpressionTypeBase plugin, int id) =>
        services.AddSingleton(new ProcessingPlugin { Plugin = plugin, SearchFieldExpressionType = new SearchFieldExpressionType { SearchFieldExpressionTypeId = id } });
}
