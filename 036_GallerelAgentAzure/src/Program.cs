/*
 * Starts the Azure agent: shared agent services and settings protection, the monitor and log
 * channels keyed by SourceType, the services the collectors and actions share, one collector per
 * Azure resource kind with its processors, the action services, AI diagnostics and the
 * categories. After Build it wires decryption into configuration, the outbound proxy and the Azure
 * management and sign-in addresses, then maps the endpoints and runs.
 */
using Gallerel.Agent.Azure.BackgroundServices;
using Gallerel.Agent.Azure.DataPipelines;
using Gallerel.Agent.Azure.DataPipelines.ApiManagement.Monitoring;
using Gallerel.Agent.Azure.DataPipelines.ApiManagement.Monitoring.BackgroundServices;
using Gallerel.Agent.Azure.DataPipelines.ApiManagement.Monitoring.Processors;
using Gallerel.Agent.Azure.DataPipelines.ApplicationInsights.Monitoring;
using Gallerel.Agent.Azure.DataPipelines.ApplicationInsights.Monitoring.BackgroundServices;
using Gallerel.Agent.Azure.DataPipelines.ApplicationInsights.Monitoring.Processors;
using Gallerel.Agent.Azure.DataPipelines.AppRegistration.Monitoring;
using Gallerel.Agent.Azure.DataPipelines.AppRegistration.Monitoring.BackgroundServices;
using Gallerel.Agent.Azure.DataPipelines.AppRegistration.Monitoring.Processors;
using Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring;
using Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring.BackgroundServices;
using Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring.Processors;
using Gallerel.Agent.Azure.DataPipelines.Certificate.Monitoring;
using Gallerel.Agent.Azure.DataPipelines.Certificate.Monitoring.BackgroundServices;
using Gallerel.Agent.Azure.DataPipelines.Certificate.Monitoring.Processors;
using Gallerel.Agent.Azure.DataPipelines.ContainerApp.Monitoring;
using Gallerel.Agent.Azure.DataPipelines.ContainerApp.Monitoring.BackgroundServices;
using Gallerel.Agent.Azure.DataPipelines.ContainerApp.Monitoring.Processors;
using Gallerel.Agent.Azure.DataPipelines.CosmosDB.Monitoring;
using Gallerel.Agent.Azure.DataPipelines.CosmosDB.Monitoring.BackgroundServices;
using Gallerel.Agent.Azure.DataPipelines.CosmosDB.Monitoring.Processors;
using Gallerel.Agent.Azure.DataPipelines.DataFactory.Monitoring;
using Gallerel.Agent.Azure.DataPipelines.DataFactory.Monitoring.BackgroundServices;
using Gallerel.Agent.Azure.DataPipelines.DataFactory.Monitoring.Processors;
using Gallerel.Agent.Azure.DataPipelines.EventGrid.Monitoring;
using Gallerel.Agent.Azure.DataPipelines.EventGrid.Monitoring.BackgroundServices;
using Gallerel.Agent.Azure.DataPipelines.EventGrid.Monitoring.Processors;
using Gallerel.Agent.Azure.DataPipelines.EventHub.Monitoring;
using Gallerel.Agent.Azure.DataPipelines.EventHub.Monitoring.BackgroundServices;
using Gallerel.Agent.Azure.DataPipelines.EventHub.Monitoring.Processors;
using Gallerel.Agent.Azure.DataPipelines.Functions.Monitoring;
using Gallerel.Agent.Azure.DataPipelines.Functions.Monitoring.BackgroundServices;
using Gallerel.Agent.Azure.DataPipelines.Functions.Monitoring.Processors;
using Gallerel.Agent.Azure.DataPipelines.KeyVault.Monitoring;
using Gallerel.Agent.Azure.DataPipelines.KeyVault.Monitoring.BackgroundServices;
using Gallerel.Agent.Azure.DataPipelines.KeyVault.Monitoring.Processors;
using Gallerel.Agent.Azure.DataPipelines.SqlManagedInstance.Monitoring;
using Gallerel.Agent.Azure.DataPipelines.SqlManagedInstance.Monitoring.BackgroundServices;
using Gallerel.Agent.Azure.DataPipelines.SqlManagedInstance.Monitoring.Processors;
using Gallerel.Agent.Azure.DataPipelines.Storage.Monitoring;
using Gallerel.Agent.Azure.DataPipelines.Storage.Monitoring.BackgroundServices;
using Gallerel.Agent.Azure.DataPipelines.Storage.Monitoring.Processors;
using Gallerel.Agent.Azure.DataPipelines.Subscription.Monitoring;
using Gallerel.Agent.Azure.DataPipelines.Subscription.Monitoring.BackgroundServices;
using Gallerel.Agent.Azure.DataPipelines.Subscription.Monitoring.Processors;
using Gallerel.Agent.Azure.Extensions;
using Gallerel.Agent.Azure.Models;
using Gallerel.Agent.Azure.Services;
using Gallerel.Agent.Azure.Services.Actions;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Azure;

public class Program
{
    /// <summary>
    /// Main is async so the README step can be awaited before the host starts. app.Run then blocks
    /// the thread until the host shuts down.
    /// </summary>
    private static async Task Main(string[] args)
    {
        // CreateBuilder loads the default configuration sources, among them appsettings.json,
        // environment variables and the command-line args. The section paths given below are read
        // from these sources.
        WebApplicationBuilder builder = WebApplication.CreateBuilder(args);

        builder.Services.AddSingleton<ISourceInformation, SourceInformation>();
        builder.AddServiceDefaults();
        builder.AddCommonAgentServices<RemoteConfigJsonService>();
        builder.AddHybridCacheForAgent();
        builder.AddSettingsProtection("SecretManagement");
        // Lets services take a TimeProvider from DI instead of reading the clock directly.
        // Registering another TimeProvider in its place changes the time that every such service
        // sees.
        builder.Services.AddSingleton(TimeProvider.System);
        // Registers IHttpClientFactory, so services can ask it for HttpClient instances instead of
        // creating their own.
        builder.Services.AddHttpClient();

        // Monitor data and log data travel on separate channels, both keyed by SourceType. The
        // colon-separated string is a .NET configuration key path that names where each channel's
        // pipeline configuration sits under Settings.
        builder.AddDataProcessingChannel<MonitorUnionType, MonitorPipelinesConfiguration, SourceType>("Settings:Monitoring:MonitorPipelinesConfiguration");
        builder.AddDataProcessingChannel<LogUnionType, LogPipelinesConfiguration, SourceType>("Settings:Logging:LogPipelinesConfiguration");
        // One call takes both union types and the settings model, so the processing services are
        // set up once for the monitor and log channels together.
        builder.Services.AddProcessingServices<MonitorUnionType, LogUnionType, SourceType, AgentSettingsModel>();

        // Shared by the collectors, processors and actions.
        builder.Services.AddSingleton<IAzureApiConnectionFactory, AzureApiConnectionFactory>();
        // Like the connection factory above, this service and the next four are singletons. The
        // collectors and the per-request action services share one instance of each, so these must
        // hold nothing tied to a single request. A scoped dependency given to one of them would
        // keep a single scoped instance alive for the whole app.
        builder.Services.AddSingleton<ISubscriptionDisplayNameCache, SubscriptionDisplayNameCache>();
        builder.Services.AddSingleton<IAzurePortalLinkService, AzurePortalLinkService>();
        builder.Services.AddSingleton<IAzureActionCacheInvalidator, AzureActionCacheInvalidator>();
        builder.Services.AddSingleton<IThresholdEvaluationService, ThresholdEvaluationService>();
        builder.Services.AddSingleton<ISubscriptionEvaluationService, SubscriptionEvaluationService>();

        // One collector per resource kind, each with the processors of its SourceTypes.
        builder.Services.AddCollector<SubscriptionMonitorDataCollector, SubscriptionMonitoringBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
        // Every AddProcessor call passes "Monitoring" together with MonitorUnionType and
        // SourceType, so every processor registered here joins the monitor channel and none uses
        // LogUnionType. Each processor is listed right after the collector of its resource kind.
        builder.Services.AddProcessor<SubscriptionMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
        // Storage has one collector with four processors registered after it, so one collector's
        // output can reach several processors. App Services and Data Factory follow the same
        // pattern.
        builder.Services.AddCollector<AzureStorageMonitorDataCollector, AzureStorageMonitoringBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
        builder.Services.AddProcessor<StorageAccountMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
        builder.Services.AddProcessor<BlobMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
        builder.Services.AddProcessor<QueueMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
        builder.Services.AddProcessor<FileShareMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
        builder.Services.AddCollector<AzureAppServicesMonitorDataCollector, AzureAppServicesMonitoringBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
        builder.Services.AddProcessor<WebJobTriggeredMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
        builder.Services.AddProcessor<WebJobContinuousMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
        builder.Services.AddProcessor<WebAppMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
        // Functions get two collectors, each with its own background service and processor: one
        // for functions and one for function metrics.
        builder.Services.AddCollector<AzureFunctionsMonitorDataCollector, AzureFunctionsMonitoringBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
        builder.Services.AddProcessor<FunctionMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
        builder.Services.AddCollector<FunctionMetricsMonitorDataCollector, FunctionMetricsMonitoringBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
        builder.Services.AddProcessor<FunctionMetricsMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
        builder.Services.AddCollector<AzureContainerAppMonitorDataCollector, AzureContainerAppMonitoringBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
        builder.Services.AddProcessor<ContainerAppMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
        builder.Services.AddCollector<AzureApiManagementMonitorDataCollector, AzureApiManagementMonitoringBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
        builder.Services.AddProcessor<ApiManagementMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
        builder.Services.AddCollector<AzureEventHubMonitorDataCollector, AzureEventHubMonitoringBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
        builder.Services.AddProcessor<EventHubMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
        builder.Services.AddCollector<AzureEventGridMonitorDataCollector, AzureEventGridMonitoringBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
        builder.Services.AddProcessor<EventGridMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
        builder.Services.AddCollector<AzureDataFactoryMonitorDataCollector, AzureDataFactoryMonitoringBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
        builder.Services.AddProcessor<DataFactoryMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
        builder.Services.AddProcessor<DataFactoryPipelineMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
        builder.Services.AddCollector<AzureCosmosDBMonitorDataCollector, AzureCosmosDBMonitoringBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
        builder.Services.AddProcessor<CosmosDBMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
        builder.Services.AddCollector<AzureSqlManagedInstanceMonitorDataCollector, AzureSqlManagedInstanceMonitoringBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
        // This processor's category is the hand-written entry at the end of
        // CategoryTypeService.GetCategories, not one built from the shared constants.
        builder.Services.AddProcessor<SqlManagedInstanceMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
        builder.Services.AddCollector<AzureKeyVaultMonitorDataCollector, AzureKeyVaultMonitoringBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
        builder.Services.AddProcessor<KeyVaultMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
        builder.Services.AddCollector<AzureAppRegistrationMonitorDataCollector, AzureAppRegistrationMonitoringBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
        builder.Services.AddProcessor<AppRegistrationMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
        builder.Services.AddCollector<AzureCertificateMonitorDataCollector, AzureCertificateMonitoringBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
        builder.Services.AddProcessor<CertificateMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
        builder.Services.AddCollector<ApplicationInsightsMonitorDataCollector, ApplicationInsightsMonitoringBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
        builder.Services.AddProcessor<ApplicationInsightsMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");

        // The remote actions.
        builder.Services.AddScoped<IWebJobActionService, WebJobActionService>();
        // Action services are scoped, so DI creates one instance per scope, which for controller
        // actions means one per HTTP request. They may hold request state, but they cannot be
        // injected into the singletons above.
        builder.Services.AddScoped<IFunctionActionService, FunctionActionService>();
        builder.Services.AddScoped<IStorageActionService, StorageActionService>();
        builder.Services.AddScoped<IDataFactoryActionService, DataFactoryActionService>();
        builder.Services.AddScoped<IApiManagementActionService, ApiManagementActionService>();
        builder.Services.AddScoped<IEventHubActionService, EventHubActionService>();
        builder.Services.AddScoped<IEventGridActionService, EventGridActionService>();
        builder.Services.AddScoped<IKeyVaultActionService, KeyVaultActionService>();
        builder.Services.AddScoped<IAppRegistrationActionService, AppRegistrationActionService>();
        builder.Services.AddScoped<ICertificateActionService, CertificateActionService>();
        builder.Services.AddScoped<IContainerAppActionService, ContainerAppActionService>();
        builder.Services.AddScoped<ICosmosDBActionService, CosmosDBActionService>();
        builder.Services.AddScoped<IApplicationInsightsActionService, ApplicationInsightsActionService>();
        builder.Services.AddScoped<IResourceGroupActionService, ResourceGroupActionService>();

        builder.Services.AddAIDiagnostics();

        // The categories come from CategoryTypeService.GetCategories, which lists them by id and
        // name.
        builder.Services.AddCategoryTypes<CategoryTypeService>();

        // A null naming policy keeps JSON property names exactly as declared in C#, usually
        // PascalCase, instead of the camelCase that ASP.NET Core uses by default.
        builder.Services.AddControllers()
            .AddJsonOptions(options => options.JsonSerializerOptions.PropertyNamingPolicy = null);

        // Hooks the host into the Windows Service Control Manager when the app is started as a
        // service. Started any other way, the app runs as a normal process.
        builder.Services.AddWindowsService();
        // A null result leaves the app at the root path and skips the path-base and README steps
        // below.
        string? subPath = builder.ConfigureHttpSysWhenRunningAsWindowsService();

        // After Build the service collection is read-only, so every registration above must happen
        // before this point; adding one later throws.
        var app = builder.Build();

        app.MapDefaultEndpoints();

        if (subPath != null)
        {
            // Moves the subPath prefix from the request path into PathBase. Example: with a
            // subPath of /agent, a request to /agent/api/x is seen with PathBase /agent and Path
            // /api/x.
            app.UsePathBase(subPath);

            // Awaited before the host starts, so a failure here ends Main with the exception
            // before any request is served.
            await app.CreateReadMeFileWhenHostingInAWindowsServiceAsync(subPath);
        }

        // Needs app.Services, so it can only run after Build. builder.Configuration is the same
        // ConfigurationManager the built app reads, so the source added here reaches the app's
        // configuration before Run starts the hosted services.
        builder.Configuration.AddDecryption(app.Services);

        // Also runs before Run, so it takes effect before the hosted services start.
        app.ApplyOutboundProxy();
        // Until this call, AzureCredentialHelper has no settings and builds every credential and
        // client for public Azure. Afterwards it reads IOptionsMonitor.CurrentValue on each call,
        // so changed AuthorityHost or ManagementEndpoint values apply to credentials and clients
        // created later. GetRequiredService throws if the options are not registered.
        AzureCredentialHelper.UseSettings(app.Services.GetRequiredService<IOptionsMonitor<AgentSettingsModel>>());

        // MapControllers maps attribute-routed controller actions only.
        app.MapControllers();

        // Starts the registered hosted services and blocks until shutdown.
        app.Run();
    }
}
