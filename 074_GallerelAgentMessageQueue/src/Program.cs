/*
 * Starts the message-queue agent: shared agent services and settings protection, the monitor and
 * log channels keyed by SourceType, one collector per broker kind (ActiveMQ, Anypoint MQ, Azure
 * Service Bus, MSMQ) with its processors through DataCollectorServiceExtensions, AI diagnostics,
 * the helpers the actions use, categories and controllers, and Serilog from the settings' Serilog
 * section (the one its settings tree keeps and the schema update fills). After Build it wires
 * decryption into configuration, creates the certificate (so the schema update's save protects the
 * secrets) and updates the settings schema, then maps the endpoints and runs.
 */
using Gallerel.Agent.MessageQueue.Abstractions.Msmq;
using Gallerel.Agent.MessageQueue.BackgroundServices;
using Gallerel.Agent.MessageQueue.DataPipelines;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.BackgroundServices;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Services;
using Gallerel.Agent.MessageQueue.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Agent.MessageQueue.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring;
using Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring.Abstractions;
using Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring.BackgroundServices;
using Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.BackgroundServices;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Services;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.BackgroundServices;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Extensions;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.Services;
using Gallerel.Agent.MessageQueue.Services.ActiveMq;
using Gallerel.Agent.MessageQueue.Services.Msmq;
using Gallerel.Agent.MessageQueue.Services.ServiceBus;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Extensions;
using Gallerel.Libraries.SettingsProtection;

using Serilog;

namespace Gallerel.Agent.MessageQueue;

public class Program
{
    /// <summary>
    /// Async so certificate creation and the schema update can finish before the app starts.
    /// </summary>
    private static async Task Main(string[] args)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(args);

        // A singleton is enough because SourceInformation reads the environment through
        // IOptionsMonitor.CurrentValue on every access, so changed settings are still seen.
        builder.Services.AddSingleton<ISourceInformation, SourceInformation>();
        builder.AddServiceDefaults();
        builder.AddCommonAgentServices<RemoteConfigJsonService>();
        builder.AddHybridCacheForAgent();
        builder.AddSettingsProtection("SecretManagement");
        // The configuration and save services are scoped, so anything using them has to resolve
        // them inside a scope rather than hold them in a singleton.
        builder.Services.AddScoped<RemoteConfigJsonService>();
        builder.Services.AddScoped<SaveProtectedSettingsToFileService>();
        // Gives consumers the system clock as a TimeProvider from dependency injection.
        builder.Services.AddSingleton(TimeProvider.System);
        builder.Services.AddHttpClient();

        // Each channel reads its pipeline configuration from the configuration path given here, so
        // these strings must match where the settings tree keeps those sections.
        builder.AddDataProcessingChannel<MonitorUnionType, MonitorPipelinesConfiguration, SourceType>("Settings:Monitoring:MonitorPipelinesConfiguration");
        builder.AddDataProcessingChannel<LogUnionType, LogPipelinesConfiguration, SourceType>("Settings:Logging:LogPipelinesConfiguration");
        // Registers the processing services over both union types, so they run on the two channels
        // registered above.
        builder.Services.AddProcessingServices<MonitorUnionType, LogUnionType, SourceType, AgentSettingsModel>();

        // Shared by the collectors, processors and actions.
        builder.Services.AddSingleton<MessageQueueHelper>();
        builder.Services.AddSingleton<IIgnoreDateTimeService, IgnoreDateTimeService>();
        // One lifecycle tracker is registered per broker's resource key type, so resources of
        // different brokers are tracked apart.
        builder.Services.AddResourceLifecycleTracker<ActiveMqResourceKey>();
        builder.Services.AddResourceLifecycleTracker<AnypointMqResourceKey>();
        builder.Services.AddResourceLifecycleTracker<ServiceBusResourceKey>();
        builder.Services.AddResourceLifecycleTracker<MsmqResourceKey>();

        // ActiveMQ
        builder.Services.AddSingleton<IActiveMqConnectionService, ActiveMqConnectionService>();
        builder.Services.AddSingleton<ActiveMqQueueEvaluationHelper>();
        builder.Services.AddSingleton<ActiveMQMessagesHelper>();
        builder.Services.AddSingleton<IActiveMqAdminService, ActiveMqAdminService>();
        builder.Services.AddSingleton<ActiveMqViewModelHelper>();
        // The processors are chained on the builder that AddDataCollectorService3 returns for this
        // collector and its background service.
        builder.Services.AddDataCollectorService3<ActiveMqMonitorDataCollector, ActiveMqMonitoringDataCollectorBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>("Monitoring")
            .AddProcessor<ActiveMqBrokerProcessor>()
            .AddProcessor<ActiveMqQueueProcessor>();

        // Anypoint MQ
        builder.Services.AddSingleton<IAnypointMqConnectionFactory, AnypointMqConnectionFactory>();
        builder.Services.AddSingleton<AnypointMqQueueEvaluationHelper>();
        builder.Services.AddSingleton<AnypointMqViewModelHelper>();
        builder.Services.AddDataCollectorService3<AnypointMqMonitorDataCollector, AnypointMqMonitoringDataCollectorBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>("Monitoring")
            .AddProcessor<AnypointMqBrokerProcessor>()
            .AddProcessor<AnypointMqMonitorDataProcessor>();

        // Azure Service Bus
        builder.Services.AddSingleton<ServiceBusHelper>();
        // Resolving the interface through the concrete registration returns the same singleton
        // instance; a separate AddSingleton<IServiceBusHelper, ServiceBusHelper> would create a
        // second, independent instance with its own state.
        builder.Services.AddSingleton<IServiceBusHelper>(sp => sp.GetRequiredService<ServiceBusHelper>());
        // Six processors are added, in order from the subscription level down to topic
        // subscriptions.
        builder.Services.AddDataCollectorService3<ServiceBusMonitorDataCollector, ServiceBusMonitoringDataCollectorBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>("Monitoring")
            .AddProcessor<ServiceBusAzureSubscriptionProcessor>()
            .AddProcessor<ServiceBusResourceGroupProcessor>()
            .AddProcessor<ServiceBusNamespaceProcessor>()
            .AddProcessor<ServiceBusQueueProcessor>()
            .AddProcessor<ServiceBusTopicProcessor>()
            .AddProcessor<ServiceBusTopicSubscriptionProcessor>();

        // MSMQ
        builder.Services.AddSingleton<IMsmqClientFactory, MsmqClientFactory>();
        builder.Services.AddSingleton<IMsmqDataService, MsmqDataService>();
        builder.Services.AddSingleton<IMsmqAdminService, MsmqAdminService>();
        builder.Services.AddSingleton<IMsmqConnectionFactory, MsmqConnectionFactory>();
        builder.Services.AddSingleton<IMsmqViewModelService, MsmqViewModelService>();
        builder.Services.AddSingleton<MsmqQueueEvaluationHelper>();
        // Five processors are added: the computer, then private, public, system and journal
        // queues.
        builder.Services.AddDataCollectorService3<MsmqMonitorDataCollector, MsmqMonitoringDataCollectorBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>("Monitoring")
            .AddProcessor<MsmqComputerProcessor>()
            .AddProcessor<MsmqQueueProcessor>()
            .AddProcessor<MsmqPublicQueueProcessor>()
            .AddProcessor<MsmqSystemQueueProcessor>()
            .AddProcessor<MsmqJournalQueueProcessor>();

        // AI diagnostics
        builder.Services.AddSingleton<AIDiagnosticsResult>();
        // Unlike the broker collectors, the AI diagnostics collector is a plain singleton and its
        // background service is added directly as a hosted service; the AIDiagnosticsResult
        // singleton above is one shared instance.
        builder.Services.AddSingleton<IChatClientFactory, ChatClientFactory>();
        builder.Services.AddSingleton<AiDiagnosticsHelper>();
        builder.Services.AddSingleton<AiDiagnosticsMonitoringDataCollector>();
        builder.Services.AddHostedService<AIDiagnosticsBackgroundService>();

        builder.Services.AddCategoryTypes<CategoryTypeService>();

        // A null naming policy makes System.Text.Json write and read property names exactly as
        // declared in C#, instead of the camelCase that ASP.NET Core uses by default.
        builder.Services.AddControllers()
            .AddJsonOptions(options => options.JsonSerializerOptions.PropertyNamingPolicy = null);

        builder.Services.AddWindowsService();
        // A non-null sub path returned here is applied below as the request path base.
        string? subPath = builder.ConfigureHttpSysWhenRunningAsWindowsService();

        // Serilog reads its settings from the Serilog:LogLevel section instead of its default
        // Serilog section.
        builder.Host.UseSerilog((context, configuration) => configuration
            .ReadFrom.Configuration(context.Configuration, new Serilog.Settings.Configuration.ConfigurationReaderOptions { SectionName = "Serilog:LogLevel" }));

        // After Build no more services can be registered; everything above must already be in
        // place.
        var app = builder.Build();

        app.MapDefaultEndpoints();

        if (subPath != null)
        {
            // UsePathBase moves the matching prefix from Request.Path to PathBase, so controller
            // routes match without the sub path.
            app.UsePathBase(subPath);
        }

        // Needs the built service provider, which only exists after Build, to decrypt protected
        // configuration values.
        builder.Configuration.AddDecryption(app.Services);

        await app.CreateCertificateIfNonExistAsync();

        // Runs to completion before Run starts the host, so no hosted collector and no request
        // handling sees settings from before the schema update.
        await UpdateSettingsSchema.UpdateToSettingsSchemaVersionAsync(app);

        app.MapControllers();

        // Starts the host, including the hosted collectors, and blocks until shutdown.
        app.Run();
    }
}
