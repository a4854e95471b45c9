/*
 * Builds and runs the pickup agent's web host. It registers one collector and processor set for
 * each log source (ActiveMQ, AMQP, Service Bus, Event Hubs, files, SQL Server, PostgreSQL, blob
 * containers, Anypoint MQ) plus a virtual monitoring source, all sharing the log and monitor
 * channel types registered just before them. The SQL Server, PostgreSQL and blob pipelines also
 * get a bounded in-process channel of delete requests, drained by a hosted service. After the
 * build, startup tasks run in a fixed order, and only then does app.Run start the hosted services
 * and the HTTP endpoints.
 */
using Microsoft.Extensions.Configuration;

using Gallerel.Agent.PickupService.Extensions;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Services;
using Gallerel.Libraries.SecretManagement.Extensions;
using Gallerel.Libraries.SettingsProtection;

using Serilog;

namespace Gallerel.Agent.PickupService;

/// <summary>
/// Entry class; its type is also the anchor for the user-secrets lookup below.
/// </summary>
public class Program
{
    /// <summary>
    /// Every registration happens on the builder before Build; once Build has run, the service
    /// collection can no longer be changed, so new pipelines must be added above that call.
    /// </summary>
    private static async Task Main(string[] args)
    {
        // Creates the builder with the default configuration sources (appsettings files,
        // environment variables, command line), which the registrations below read from.
        var builder = WebApplication.CreateBuilder(args);

        // This source is added after the defaults, so a key present in user secrets overrides the
        // same key from appsettings or environment variables.
        builder.Configuration.AddUserSecrets<Program>();// Add development secrets stored in Secrets.json

        // A single shared instance, so every consumer in the process sees the same source
        // information.
        builder.Services.AddSingleton<ISourceInformation, Models.SourceInformation>();

        // Application services
        // Add service defaults & Aspire client integrations.
        builder.AddServiceDefaults();


        // The type argument is the remote-configuration service that the shared agent services are
        // built around.
        builder.AddCommonAgentServices<Services.RemoteConfigJsonService>();

        // "SecretManagement" is the configuration section name handed to settings protection.
        builder.AddSettingsProtection("SecretManagement");

        // Register Channels to handle MonitorEvent 
        builder.AddDataProcessingChannel<DataPipelines.MonitorUnionType, Gallerel.Libraries.Agent.Settings.MonitorPipelinesConfiguration, DataPipelines.SourceType>("Settings:MonitorPipelinesConfiguration");

        // Register Channels to handle LogEvent 
        builder.AddDataProcessingChannel<DataPipelines.LogUnionType, Gallerel.Libraries.Agent.Settings.LogPipelinesConfiguration, DataPipelines.SourceType>("Settings:Logging:LogPipelinesConfiguration");

        // Register the generic processing services
        builder.Services.AddProcessingServices<DataPipelines.MonitorUnionType, DataPipelines.LogUnionType, DataPipelines.SourceType, Settings.AgentSettingsModel>();
        //Add Logging
        builder.Services.AddCollector<DataPipelines.ActiveMq.Logging.ActiveMqLogDataCollector, DataPipelines.ActiveMq.Logging.BackgroundServices.ActiveMqLoggingDataCollectorBackgroundService, DataPipelines.LogUnionType, DataPipelines.SourceType, Settings.AgentSettingsModel>();

        // Every log pipeline registers its batch processor under the same "Logging" key, so the
        // pipelines differ only in their collector, processor and handler types.
        builder.Services.AddBatchProcessor<DataPipelines.ActiveMq.Logging.ActiveMqLogDataProcessor, DataPipelines.LogUnionType, DataPipelines.SourceType>("Logging");
        // The same handler class is registered for both IErrorHandler and
        // ILogAcknowledgementHandler. Each registration names the implementation type separately,
        // so the container creates one instance per interface rather than sharing a single object.
        builder.Services.AddSingleton<Abstractions.IErrorHandler, DataPipelines.ActiveMq.Logging.ActiveMqLogHandler>();

        // Because every pipeline adds another ILogAcknowledgementHandler, resolving a single
        // instance yields the last one registered (AnypointMq), while
        // IEnumerable<ILogAcknowledgementHandler> yields all of them in registration order.
        builder.Services.AddSingleton<Abstractions.ILogAcknowledgementHandler, DataPipelines.ActiveMq.Logging.ActiveMqLogHandler>();

        builder.Services.AddCollector<DataPipelines.Amqp.Logging.AmqpLogDataCollector, DataPipelines.Amqp.Logging.BackgroundServices.AmqpLoggingDataCollectorBackgroundService, DataPipelines.LogUnionType, DataPipelines.SourceType, Settings.AgentSettingsModel>();

        builder.Services.AddBatchProcessor<DataPipelines.Amqp.Logging.AmqpLogDataProcessor, DataPipelines.LogUnionType, DataPipelines.SourceType>("Logging");
        builder.Services.AddSingleton<Abstractions.IErrorHandler, DataPipelines.Amqp.Logging.AmqpMqLogHandler>();

        builder.Services.AddSingleton<Abstractions.ILogAcknowledgementHandler, DataPipelines.Amqp.Logging.AmqpMqLogHandler>();

        builder.Services.AddCollector<DataPipelines.ServiceBus.Logging.ServiceBusQueueDataCollector, DataPipelines.ServiceBus.Logging.BackgroundServices.ServiceBusQueueLoggingDataCollectorBackgroundService, DataPipelines.LogUnionType, DataPipelines.SourceType, Settings.AgentSettingsModel>();

        builder.Services.AddBatchProcessor<DataPipelines.ServiceBus.Logging.ServiceBusQueueDataProcessor, DataPipelines.LogUnionType, DataPipelines.SourceType>("Logging");

        builder.Services.AddSingleton<Abstractions.IErrorHandler, DataPipelines.ServiceBus.Logging.ServiceBusQueueHandler>();

        builder.Services.AddSingleton<Abstractions.ILogAcknowledgementHandler, DataPipelines.ServiceBus.Logging.ServiceBusQueueHandler>();

        builder.Services.AddCollector<DataPipelines.EventHubs.Logging.EventHubsDataCollector, DataPipelines.EventHubs.Logging.BackgroundServices.EventHubsLoggingDataCollectorBackgroundService, DataPipelines.LogUnionType, DataPipelines.SourceType, Settings.AgentSettingsModel>();

        builder.Services.AddBatchProcessor<DataPipelines.EventHubs.Logging.EventHubsDataProcessor, DataPipelines.LogUnionType, DataPipelines.SourceType>("Logging");
        // Event Hubs also needs its helper as a shared singleton alongside the collector and
        // processor.
        builder.Services.AddSingleton<DataPipelines.EventHubs.Logging.Helpers.EventhubHelper>();

        builder.Services.AddSingleton<Abstractions.IErrorHandler, DataPipelines.EventHubs.Logging.EventHubsDataHandler>();
        builder.Services.AddSingleton<Abstractions.ILogAcknowledgementHandler, DataPipelines.EventHubs.Logging.EventHubsDataHandler>();

        builder.Services.AddCollector<DataPipelines.FileSource.Logging.FileSourceDataCollector, DataPipelines.FileSource.Logging.BackgroundServices.FileLoggingDataCollectorBackgroundService, DataPipelines.LogUnionType, DataPipelines.SourceType, Settings.AgentSettingsModel>();

        builder.Services.AddBatchProcessor<DataPipelines.FileSource.Logging.FileSourceDataProcessor, DataPipelines.LogUnionType, DataPipelines.SourceType>("Logging");
        builder.Services.AddSingleton<DataPipelines.FileSource.Logging.Helpers.FileHelper>();

        // Register the queue handler for dependency injection
        builder.Services.AddSingleton<Abstractions.IErrorHandler, DataPipelines.FileSource.Logging.FileSourceDataHandler>();
        builder.Services.AddSingleton<Abstractions.ILogAcknowledgementHandler, DataPipelines.FileSource.Logging.FileSourceDataHandler>();

        builder.Services.AddCollector<DataPipelines.SqlServer.Logging.SqlServerDataCollector, DataPipelines.SqlServer.Logging.BackgroundServices.SqlServerLoggingDataCollectorBackgroundService, DataPipelines.LogUnionType, DataPipelines.SourceType, Settings.AgentSettingsModel>();

        builder.Services.AddBatchProcessor<DataPipelines.SqlServer.Logging.SqlServerDataProcessor, DataPipelines.LogUnionType, DataPipelines.SourceType>("Logging");
        builder.Services.AddSingleton<DataPipelines.SqlServer.Logging.Helpers.SqlHelper>();

        builder.Services.AddSingleton<Abstractions.IErrorHandler, DataPipelines.SqlServer.Logging.SqlServerQueueHandler>();

        builder.Services.AddSingleton<Abstractions.ILogAcknowledgementHandler, DataPipelines.SqlServer.Logging.SqlServerQueueHandler>();

        // This hosted service, like every other, only starts when app.Run is called at the end,
        // after the startup tasks have finished.
        builder.Services.AddHostedService<DataPipelines.SqlServer.Logging.BackgroundServices.SqlServerDeleteBackgroundService>();

        // Bounded to 5000 delete requests. With FullMode.Wait, WriteAsync waits once 5000 items
        // are queued (the 5001st write pauses until the reader removes one), whereas TryWrite
        // returns false instead. SingleReader = true promises the channel that exactly one
        // consumer reads at a time.
        var channelQueueDeleteSqlServer = System.Threading.Channels.Channel.CreateBounded<DataPipelines.SqlServer.Logging.Models.DeleteSqlServerRow>(new System.Threading.Channels.BoundedChannelOptions(5000)
        {
            SingleWriter = false, // Multiple writers for the queue
            SingleReader = true, // Single reader
            FullMode = System.Threading.Channels.BoundedChannelFullMode.Wait, // Block the writer if the queue is full
        });

        // Registering the writer and reader ends of the same channel as singletons lets writers
        // and the single reader meet on one queue. The generic row type makes each
        // ChannelWriter<T> and ChannelReader<T> distinct from the PostgreSQL and blob channels.
        builder.Services.AddSingleton(channelQueueDeleteSqlServer.Writer);
        builder.Services.AddSingleton(channelQueueDeleteSqlServer.Reader);

        builder.Services.AddCollector<DataPipelines.PostgreSql.Logging.PostgreSqlServerDataCollector, DataPipelines.PostgreSql.Logging.BackgroundServices.PostgreSqlServerLoggingDataCollectorBackgroundService, DataPipelines.LogUnionType, DataPipelines.SourceType, Settings.AgentSettingsModel>();

        builder.Services.AddBatchProcessor<DataPipelines.PostgreSql.Logging.PostgreSqlServerDataProcessor, DataPipelines.LogUnionType, DataPipelines.SourceType>("Logging");
        builder.Services.AddSingleton<Abstractions.IErrorHandler, DataPipelines.PostgreSql.Logging.PostgreSqlServerQueueHandler>();

        builder.Services.AddSingleton<Abstractions.ILogAcknowledgementHandler, DataPipelines.PostgreSql.Logging.PostgreSqlServerQueueHandler>();

        builder.Services.AddHostedService<DataPipelines.PostgreSql.Logging.Services.PostgreSqlDeleteBackgroundService>();

        // Same shape as the SQL Server delete channel (5000 capacity, waiting writers, one
        // reader), but typed to PostgreSQL rows so the two queues never mix.
        var channelQueueDeletePostgreSql = System.Threading.Channels.Channel.CreateBounded<DataPipelines.PostgreSql.Logging.Models.DeletePostgreSqlRow>(new System.Threading.Channels.BoundedChannelOptions(5000)
        {
            SingleWriter = false, // Multiple writers for the queue
            SingleReader = true, // Single reader
            FullMode = System.Threading.Channels.BoundedChannelFullMode.Wait, // Block the writer if the queue is full
        });

        // Registered by ChannelWriter<DeletePostgreSqlRow> and ChannelReader<DeletePostgreSqlRow>,
        // so only components that ask for those exact types share this queue.
        builder.Services.AddSingleton(channelQueueDeletePostgreSql.Writer);
        builder.Services.AddSingleton(channelQueueDeletePostgreSql.Reader);

        builder.Services.AddCollector<DataPipelines.BlobContainers.Logging.BlobContainersDataCollector, DataPipelines.BlobContainers.Logging.BackgroundServices.BlobContainersLoggingDataCollectorBackgroundService, DataPipelines.LogUnionType, DataPipelines.SourceType, Settings.AgentSettingsModel>();

        builder.Services.AddBatchProcessor<DataPipelines.BlobContainers.Logging.BlobContainersDataProcessor, DataPipelines.LogUnionType, DataPipelines.SourceType>("Logging");

        // The blob pipeline's admin service goes behind its own interface as a singleton.
        builder.Services.AddSingleton<DataPipelines.BlobContainers.Logging.Abstractions.IBlobAdminService, DataPipelines.BlobContainers.Logging.Services.BlobAdminService>();

        // Register the queue handler for dependency injection
        builder.Services.AddSingleton<Abstractions.IErrorHandler, DataPipelines.BlobContainers.Logging.BlobContainersDataHandler>();

        builder.Services.AddSingleton<Abstractions.ILogAcknowledgementHandler, DataPipelines.BlobContainers.Logging.BlobContainersDataHandler>();

        // The third bounded delete queue, carrying blob DeleteMessage items with the same 5000
        // limit and single-reader rule.
        var channelQueueDeleteMessageQueue = System.Threading.Channels.Channel.CreateBounded<DataPipelines.BlobContainers.Logging.Models.DeleteMessage>(new System.Threading.Channels.BoundedChannelOptions(5000)
        {
            SingleWriter = false, // Multiple writers for the queue
            SingleReader = true, // Single reader
            FullMode = System.Threading.Channels.BoundedChannelFullMode.Wait, // Block the writer if the queue is full
        });

        // Both ends are exposed as singletons; the delete background service registered just below
        // is built from the same container.
        builder.Services.AddSingleton(channelQueueDeleteMessageQueue.Writer);
        builder.Services.AddSingleton(channelQueueDeleteMessageQueue.Reader);

        // Unlike the SQL Server and PostgreSQL pipelines, this hosted service is registered after
        // its channel instead of before it; the container resolves either order the same way.
        builder.Services.AddHostedService<DataPipelines.BlobContainers.Logging.BackgroundServices.DeleteBackgroundService>();

        // Add HTTP client for AnypointMq OAuth authentication
        builder.Services.AddHttpClient<DataPipelines.AnypointMq.Logging.Interfaces.IAnypointMqHttpClient, DataPipelines.AnypointMq.Logging.AnypointMqHttpClient>(client =>
        {
            // A typed HttpClient with a base address, so relative request URIs used by the
            // Anypoint MQ client resolve against that host.
            client.BaseAddress = new Uri("https://anypoint.mulesoft.com");
        });

          // Anypoint MQ follows the same collector, batch processor and dual-handler pattern as
          // the other log sources.
          builder.Services.AddCollector<DataPipelines.AnypointMq.Logging.AnypointMqDataCollector, DataPipelines.AnypointMq.Logging.BackgroundServices.AnypointMqLoggingDataCollectorBackgroundService, DataPipelines.LogUnionType, DataPipelines.SourceType, Settings.AgentSettingsModel>();

        builder.Services.AddBatchProcessor<DataPipelines.AnypointMq.Logging.AnypointMqDataProcessor, DataPipelines.LogUnionType, DataPipelines.SourceType>("Logging");

        builder.Services.AddSingleton<Abstractions.IErrorHandler, DataPipelines.AnypointMq.Logging.AnypointMqDataHandler>();

        builder.Services.AddSingleton<Abstractions.ILogAcknowledgementHandler, DataPipelines.AnypointMq.Logging.AnypointMqDataHandler>();

        // 🔹 Monitoring

        builder.Services.AddCollector<DataPipelines.Source.Monitoring.VirtualSourceDataCollector, DataPipelines.Source.BackgroundServices.VirtualSourceBackgroundService, DataPipelines.MonitorUnionType, DataPipelines.SourceType, Settings.AgentSettingsModel>();

        // Monitoring uses AddProcessor under the "Monitoring" key, while every log source above
        // uses AddBatchProcessor under "Logging".
        builder.Services.AddProcessor<DataPipelines.Source.Monitoring.VirtualSourceDataProcessor, DataPipelines.MonitorUnionType, DataPipelines.SourceType>("Monitoring");

        // Registers the AI diagnostics services from the shared agent library.
        builder.Services.AddAIDiagnostics();

        // The category types come from the service class given as the type argument.
        builder.Services.AddCategoryTypes<Services.CategoryTypeService>();

        // Register settings hash service (singleton to ensure consistent hash caching)
        builder.Services.AddSingleton<Abstractions.ISettingsHashService, Services.SettingsHashService>();

        // Register caching services
        builder.Services.AddDistributedMemoryCache();
        // AddDistributedMemoryCache supplies an in-process IDistributedCache that HybridCache can
        // use as its second tier; HybridCacheService is what consumers get through ICacheService.
        builder.Services.AddSingleton<ICacheService, HybridCacheService>();

        // Register HybridCache for high-performance caching (register ONCE per application lifetime)
        builder.Services.AddHybridCache(cacheOptions =>
        {
            // Entries stored without their own options expire one hour after they are written.
            cacheOptions.DefaultEntryOptions = new Microsoft.Extensions.Caching.Hybrid.HybridCacheEntryOptions
            {
                Expiration = TimeSpan.FromHours(1) // Default cache expiration: 1 hour
            };
        });

        // Register services
        builder.Services.AddSingleton<Abstractions.ISequenceNumberGeneratorService, Services.SequenceNumberGeneratorService>();
        // The log API, token, validation, database and external-manager factory services are all
        // singletons, so any state they hold lives for the whole process.
        builder.Services.AddSingleton<Abstractions.ILogApiService, Services.LogApiService>();
        builder.Services.AddSingleton<Services.GenericTokenService>();
        builder.Services.AddSingleton<Services.LogEventValidationService>();
        builder.Services.AddSingleton<Abstractions.ILogDatabaseService, LogDatabaseService>();
        builder.Services.AddSingleton<Abstractions.IExternalLogManagerFactory, Factory.ExternalLogManagerFactory>();

        // Registered by its concrete type only, so consumers must inject Factory.HandlerFactory
        // directly.
        builder.Services.AddSingleton<Factory.HandlerFactory>();

        // Register Controllers
        builder.Services.AddControllers()
        .AddJsonOptions(options =>
        {
                // With no naming policy, JSON property names match the C# names exactly, for
                // example "SourceName" stays "SourceName" and does not become "sourceName".
                options.JsonSerializerOptions.PropertyNamingPolicy = null; // <--- no camelCase
            });

        // Add services to the container.
        builder.Services.AddOpenApi();

        // Add HttpClient to the container.
        builder.Services.AddHttpClient();

        // Running als a Windows Service?
        builder.Services.AddWindowsService();

        // Configure Kestrel/IIS virtual directory if applicable
        var virtualDirectory = builder.ConfigureHttpSysWhenRunningAsWindowsService();

        // Serilog logging
        builder.Host.UseSerilog((context, configuration) =>
        {
            // Serilog reads its settings from the "Serilog:LogLevel" section instead of the
            // default "Serilog". Because writeToProviders is false, events are not forwarded to
            // the Microsoft logging providers.
            configuration.ReadFrom.Configuration(context.Configuration, new Serilog.Settings.Configuration.ConfigurationReaderOptions
            {
                SectionName = "Serilog:LogLevel"
            });
        }, writeToProviders: false);

        // Building the app freezes the service collection; the steps below configure middleware
        // and run startup work against the built container.
        var app = builder.Build();

        // Map default endpoints
        app.MapDefaultEndpoints();

        // Configure the request pipeline.
        if (virtualDirectory != null)
        {
            // UsePathBase removes the virtual directory prefix from incoming paths (with "/agent",
            // a request to "/agent/isalive" is routed as "/isalive"). It must come before the
            // endpoints are mapped so routing sees the shortened path.
            app.UsePathBase(virtualDirectory); // Run [HTTPSys] under a virtual directory, when hosted in ex IIS from GUI

            // Only runs when a virtual directory was returned, meaning the service is hosted under
            // HTTP.sys as a Windows Service.
            await app.CreateReadMeFileWhenHostingInAWindowsServiceAsync(virtualDirectory);    // Create a ReadMe.txt file in the folder, ONLY CODE THAT REALLY NEEDS TO BE REFERENCED TO "Gallerel.Agent.PickupService"
        }

        // The application name passed to the Swagger UI setup.
        var appName = "Gallerel.Agent.PickupService";

        // Swagger UI is enabled in every environment, not only in development.
        app.UseSwaggerUI(appName);

        // Add decryption service for dynamic decryption of encrypted config values
        builder.Configuration.AddDecryption(app.Services);

        // Awaited before the app starts listening, so the certificate exists before any hosted
        // service or request runs.
        await app.CreateCertificateIfNonExistAsync();  // Create certificate if not already exist

        // The settings schema is brought up to date before any collector reads settings, because
        // the hosted services only start inside app.Run.
        await UpdateSettingsSchema.UpdateToSettingsSchemaVersionAsync(app);

        // The {documentName} route value selects which OpenAPI document is served as JSON.
        app.MapOpenApi("/openapi/{documentName}.json");

        // Authorization middleware is placed after the path base and before the controller
        // endpoints it protects.
        app.UseAuthorization();

        // Add controllers
        app.MapControllers();

        // Map branches the pipeline for any path that starts with the "/isalive" segment, so
        // "/isalive/extra" is answered here as well and never reaches the controllers.
        app.Map("/isalive", appBuilder =>
        {
            appBuilder.Run(async context =>
            {
                // The content type is set before the body is written, because headers can no
                // longer change once the response has started.
                context.Response.ContentType = "application/json";

                // With no status code set, the probe returns 200 with the literal JSON value true.
                await context.Response.WriteAsync("true");
            });
        });

        // Starts the hosted services and the server, and blocks until the host shuts down.
        app.Run();
    }
}
