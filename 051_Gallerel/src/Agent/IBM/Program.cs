/*
 * Starts the IBM MQ agent: shared agent services and settings protection, the monitor and log
 * channels keyed by SourceType, the pooled IBM MQ connections with the discovery and message
 * services, the monitor collector with its queue manager, queue, channel, topic and listener
 * processors, the log collector with its batch processor, handlers and Log API client, AI
 * diagnostics, categories and controllers. After Build it wires decryption into configuration and
 * updates the settings schema, then maps the endpoints and runs.
 */
using Gallerel.Agent.IBM.DataPipelines;
using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging;
using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Abstractions;
using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Factory;
using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Handlers;
using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Helpers;
using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Processors;
using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Monitoring;
using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Monitoring.Processors;
using Gallerel.Agent.IBM.Extensions;
using Gallerel.Agent.IBM.Factory;
using Gallerel.Agent.IBM.Models;
using Gallerel.Agent.IBM.Services;
using Gallerel.Agent.IBM.Services.BadMessage;
using Gallerel.Agent.IBM.Services.Discovery;
using Gallerel.Agent.IBM.Services.LogApi;
using Gallerel.Agent.IBM.Services.LogDatabase;
using Gallerel.Agent.IBM.Services.Operations;
using Gallerel.Agent.IBM.Settings;
using Gallerel.Agent.IBM.Telemetry;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Extensions;
using Gallerel.Libraries.SettingsProtection;

using Serilog;

namespace Gallerel.Agent.IBM;

public class Program
{
    private static async Task Main(string[] args)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(args);

        // SourceInformation is registered directly on builder.Services before the shared agent
        // services are added.
        builder.Services.AddSingleton<ISourceInformation, SourceInformation>();
        builder.AddServiceDefaults();
        builder.AddCommonAgentServices<RemoteConfigJsonService>();
        builder.AddHybridCacheForAgent();
        builder.AddSettingsProtection("SecretManagement");

        // Monitor and log data each get their own channel, bound to their own configuration
        // section, so the two pipelines do not share a channel.
        builder.AddDataProcessingChannel<MonitorUnionType, MonitorPipelinesConfiguration, SourceType>("Settings:Monitoring:MonitorPipelinesConfiguration");
        builder.AddDataProcessingChannel<LogUnionType, LogPipelinesConfiguration, SourceType>("Settings:Logging:LogPipelinesConfiguration");
        builder.Services.AddProcessingServices<MonitorUnionType, LogUnionType, SourceType, AgentSettingsModel>();

        // IBM MQ: one connection pool, the PCF discovery services and the message operations.
        builder.Services.AddSingleton<Services.Connection.IBMMQConnectionService>();
        builder.Services.AddSingleton<IBMMQQueueDiscoveryService>();
        builder.Services.AddSingleton<IBMMQChannelDiscoveryService>();
        builder.Services.AddSingleton<IBMMQTopicDiscoveryService>();
        builder.Services.AddSingleton<IBMMQListenerDiscoveryService>();
        builder.Services.AddSingleton<IBMMQMessageService>();

        // Monitoring
        builder.Services.AddCollector<IBMMQMonitorDataCollector, IBMMQMonitoringBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
        builder.Services.AddProcessor<IBMMQQueueManagerProcessor, MonitorUnionType, SourceType>("Monitoring");
        builder.Services.AddProcessor<IBMMQQueueProcessor, MonitorUnionType, SourceType>("Monitoring");
        builder.Services.AddProcessor<IBMMQChannelProcessor, MonitorUnionType, SourceType>("Monitoring");
        builder.Services.AddProcessor<IBMMQTopicProcessor, MonitorUnionType, SourceType>("Monitoring");
        builder.Services.AddProcessor<IBMMQListenerProcessor, MonitorUnionType, SourceType>("Monitoring");

        // Logging: MQ queue -> batch processor -> Log API (or the configuration database).
        builder.Services.AddCollector<IBMMQLogDataCollector, IBMMQLoggingBackgroundService, LogUnionType, SourceType, AgentSettingsModel>();
        builder.Services.AddBatchProcessor<IBMMQLogBatchProcessor, LogUnionType, SourceType>("Logging");
        // Each AddSingleton with its own implementation type creates a separate IBMMQLogHandler
        // instance, so the error handler and the acknowledgement handler do not share state held
        // in that class.
        builder.Services.AddSingleton<IErrorHandler, IBMMQLogHandler>();
        builder.Services.AddSingleton<ILogAcknowledgementHandler, IBMMQLogHandler>();
        builder.Services.AddSingleton<HandlerFactory>();
        builder.Services.AddSingleton<IBadMessageHandler, BadMessageHandler>();
        builder.Services.AddSingleton<IIIBMessageParser, IIBMessageParser>();
        builder.Services.AddSingleton<LoggingPipelineMetrics>();
        builder.Services.AddSingleton<Abstractions.ICacheService, HybridCacheService>();
        builder.Services.AddSingleton<Abstractions.ISequenceNumberGeneratorService, SequenceNumberGeneratorService>();
        builder.Services.AddSingleton<Abstractions.ILogApiService, LogApiService>();
        builder.Services.AddSingleton<GenericTokenService>();
        builder.Services.AddSingleton<Abstractions.ILogDatabaseService, LogDatabaseService>();
        builder.Services.AddSingleton<Abstractions.IExternalLogManagerFactory, ExternalLogManagerFactory>();
        builder.Services.AddLogApiHttpClient();

        builder.Services.AddAIDiagnostics();

        builder.Services.AddCategoryTypes<CategoryTypeService>();

        // A null naming policy makes controller JSON use the property names as declared instead of
        // the default camelCase.
        builder.Services.AddControllers()
            .AddJsonOptions(options => options.JsonSerializerOptions.PropertyNamingPolicy = null);

        builder.Services.AddWindowsService();
        // A non-null subPath is used below as the request path base and for the README file.
        string? subPath = builder.ConfigureHttpSysWhenRunningAsWindowsService();

        // The settings file keeps Serilog's settings under "Serilog:LogLevel".
        builder.Host.UseSerilog((context, configuration) => configuration
            .ReadFrom.Configuration(context.Configuration, new Serilog.Settings.Configuration.ConfigurationReaderOptions { SectionName = "Serilog:LogLevel" }));

        // The service collection is closed after Build, so every registration above must come
        // before this line.
        var app = builder.Build();

        app.MapDefaultEndpoints();

        if (subPath != null)
        {
            // UsePathBase moves a leading subPath from the request path into PathBase, so the same
            // routes are served under the sub path.
            app.UsePathBase(subPath);

            await app.CreateReadMeFileWhenHostingInAWindowsServiceAsync(subPath);
        }

        // Decryption takes the built service provider, which only exists after Build, so it cannot
        // be added with the other configuration steps above.
        builder.Configuration.AddDecryption(app.Services);

        // The certificate step and the schema update are both awaited before Run, so the server
        // starts listening and the hosted collectors start only after both have finished.
        await app.CreateCertificateIfNonExistAsync();

        // The schema update takes the built app and runs once at each start.
        await UpdateSettingsSchema.UpdateToSettingsSchemaVersionAsync(app);

        app.MapControllers();

        app.MapIsAlive();

        // Run blocks until the host shuts down and starts the hosted services and the HTTP server.
        app.Run();
    }
}
