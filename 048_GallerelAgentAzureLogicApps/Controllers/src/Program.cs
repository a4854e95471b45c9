/*
 * Starts the Controllers/ generation of the agent's web host: the agent's Settings.json in the
 * content root (the agent folder, 048_GallerelAgentAzureLogicApps), the X-ApiKey authentication,
 * the Azure management and token services, the agent database's data access (DataAccess) and the
 * services its source and actions controllers take.
 */
using Gallerel.Agent.AzureLogicApps.Authentication;
using Gallerel.Agent.AzureLogicApps.DataAccess;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Services;
using Gallerel.Agent.AzureLogicApps.Services.Abstraction;
using Gallerel.Agent.AzureLogicApps.Services.Caching;
using Gallerel.Agent.Core.Abstractions;
using Gallerel.Agent.Core.Services;

using Serilog;
using Serilog.Settings.Configuration;

namespace Gallerel.Agent.AzureLogicApps.Controllers;

public class Program
{
    public static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Configuration.AddJsonFile(Path.Combine(builder.Environment.ContentRootPath, "Settings.json"), optional: false, reloadOnChange: true);
        builder.Host.UseSerilog((context, logger) => logger.ReadFrom.Configuration(context.Configuration, new ConfigurationReaderOptions { SectionName = "Logging:LogLevel" }));

        builder.AddSettingsProtectionService();
        builder.Services.AddXApiKeyAuthentication();
        builder.Services.AddAuthorization();
        builder.Services.AddHttpClient();

        builder.Services.AddSingleton(typeof(ISaveSettingsService<>), typeof(SaveSettingsToFileServiceWithSerilog<>));
        builder.Services.AddSingleton<SourceHolder>();
        builder.Services.AddSingleton<MaintenanceModeService>();
        builder.Services.AddSingleton<LogApiService>();
        builder.Services.AddSingleton<ITokenService, TokenService>();
        builder.Services.AddSingleton<IAzureApiService, AzureApiService>();

        // The agent's own SQL Server database (MonitorAgentConnectionString), through the cache.
        builder.Services.AddCaching();
        builder.Services.AddSingleton<InMemoryCacheService>();
        builder.Services.AddSingleton<ICacheService>(sp => sp.GetRequiredService<InMemoryCacheService>());
        builder.Services.AddSingleton<RunHistoryRetentionSchemaSupport>();
        builder.Services.AddScoped<DapperContext>();
        builder.Services.AddScoped<ISubscriptionsDataAccess, SubscriptionsDataAccess>();
        builder.Services.AddScoped<IResourceGroupsDataAccess, ResourceGroupsDataAccess>();
        builder.Services.AddScoped<IWorkflowsDataAccess, WorkflowsDataAccess>();
        builder.Services.AddScoped<IWorkflowRunsDataAccess, WorkflowRunsDataAccess>();

        // Only this generation's controllers: the agent's ApiControllers and the libraries' own
        // controllers stand on the same routes.
        builder.Services.AddControllers().ConfigureApplicationPartManager(partManager =>
            partManager.ApplicationParts.Where(part => part.Name != typeof(Program).Assembly.GetName().Name).ToList()
                .ForEach(part => partManager.ApplicationParts.Remove(part)));

        var app = builder.Build();
        app.UseAuthentication();
        app.UseAuthorization();
        app.MapControllers();
        app.Run();
    }
}
