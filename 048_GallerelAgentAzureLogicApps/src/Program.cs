/*
 * Starts the agent's web host: the settings in Settings.json beside the project ("AgentSettings",
 * unprotected on read and written back protected by the settings protection services; its Serilog
 * configuration under "Logging:LogLevel"), the X-ApiKey authentication of 088, the Azure
 * management and token services, the agent database's data access, the background services (resources,
 * Event Hubs ingestion, runs, logging, cleanup), and the agent's own controllers.
 */
using Gallerel.Agent.AzureLogicApps.Authentication;
using Gallerel.Agent.AzureLogicApps.Diagnostics;
using Gallerel.Agent.AzureLogicApps.BackgroundServices;
using Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers;
using Gallerel.Agent.AzureLogicApps.DAL;
using Gallerel.Agent.AzureLogicApps.DAL.Data;
using Gallerel.Agent.AzureLogicApps.DAL.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Services;
using Gallerel.Agent.AzureLogicApps.Services.Abstraction;
using Gallerel.Agent.Core.Services;

using Serilog;
using Serilog.Settings.Configuration;

namespace Gallerel.Agent.AzureLogicApps;

public class Program
{
    public static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Configuration.AddJsonFile(Path.Combine(builder.Environment.ContentRootPath, "Settings.json"), optional: false, reloadOnChange: true);

        // Serilog's configuration is read under Logging:LogLevel, the shape 088's settings writer gives
        // Settings.json; appsettings.json (read first by the builder) holds the set-up that stays when
        // the configuration route saves only Logging:LogLevel:Gallerel there.
        builder.Host.UseSerilog((context, logger) => logger.ReadFrom.Configuration(context.Configuration, new ConfigurationReaderOptions { SectionName = "Logging:LogLevel" }));

        builder.AddSettingsProtectionService();
        builder.Services.AddXApiKeyAuthentication();
        builder.Services.AddAuthorization();
        builder.Services.AddHttpClient();

        builder.Services.AddSingleton(typeof(Gallerel.Agent.Core.Abstractions.ISaveSettingsService<>), typeof(SaveSettingsToFileServiceWithSerilog<>));
        builder.Services.AddSingleton<SourceHolder>();
        builder.Services.AddSingleton<ITokenService, TokenService>();
        builder.Services.AddSingleton<IAzureApiService, AzureApiService>();
        builder.Services.AddSingleton<IRemoteConfigJsonService, RemoteConfigJsonService>();
        builder.Services.AddDiagnostics();
        builder.Services.AddScoped<IViewRenderService, ViewRenderService>();

        // The agent's own SQL Server database (MonitorAgentConnectionString), through the cache.
        builder.Services.AddCaching();
        builder.Services.AddDataAccessRepositoryItems();

        // The action routes' strategies, one per category (ApiControllers/ActionsController).
        builder.Services.AddActionStrategies();

        // The resources background service: subscriptions, resource groups, websites and workflows from
        // Azure into the agent database (DataAccess), through its chains of handlers.
        builder.Services.AddSingleton<Services.Caching.ICacheService>(sp => sp.GetRequiredService<Services.Caching.InMemoryCacheService>());
        builder.Services.AddSingleton<Services.Caching.InMemoryCacheService>();
        builder.Services.AddSingleton<DataAccess.Data.RunHistoryRetentionSchemaSupport>();
        builder.Services.AddScoped<DataAccess.DapperContext>();
        builder.Services.AddScoped<DataAccess.Data.Abstraction.ISubscriptionsDataAccess, DataAccess.Data.SubscriptionsDataAccess>();
        builder.Services.AddScoped<DataAccess.Data.Abstraction.IResourceGroupsDataAccess, DataAccess.Data.ResourceGroupsDataAccess>();
        builder.Services.AddScoped<DataAccess.Data.Abstraction.IWebSitesDataAccess, DataAccess.Data.WebSitesDataAccess>();
        builder.Services.AddScoped<DataAccess.Data.Abstraction.IWorkflowsDataAccess, DataAccess.Data.WorkflowsDataAccess>();
        builder.Services.AddChainOfResponsibilityHandler();

        // The Event Hubs ingestion: the diagnostic logs of the subscriptions' Event Hubs into the
        // agent database (WorkflowRunRecords), turned into workflow runs (WorkflowRuns), logged to
        // the Log API, and its cleanup.
        builder.Services.AddScoped<DataAccess.Data.Abstraction.IWorkflowRunRecordsDataAccess, DataAccess.Data.WorkflowRunRecordsDataAccess>();
        builder.Services.AddScoped<DataAccess.Data.Abstraction.IWorkflowRunsDataAccess, DataAccess.Data.WorkflowRunsDataAccess>();
        // The background services in their order (resources, Event Hubs, runs, logging, cleanup),
        // with the services they take that are not registered above (AzureApiService, CompressionService).
        builder.Services.AddAgentServices();

        // Only this agent's controllers: the libraries it references (066 through 088) bring
        // controllers of their own on the same routes.
        builder.Services.AddControllersWithViews().ConfigureApplicationPartManager(partManager =>
            partManager.ApplicationParts.Where(part => part.Name != typeof(Program).Assembly.GetName().Name).ToList()
                .ForEach(part => partManager.ApplicationParts.Remove(part)));
        builder.Services.AddWindowsService();

        var app = builder.Build();
        app.UseAuthentication();
        app.UseAuthorization();
        app.MapControllers();
        app.Run();
    }
}
