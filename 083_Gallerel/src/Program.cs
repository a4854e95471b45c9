using Microsoft.Extensions.Configuration;

using Gallerel.Agent.WebServices;
using Gallerel.Agent.WebServices.DataPipelines;
using Gallerel.Agent.WebServices.DataPipelines.WebServices.Monitoring;
using Gallerel.Agent.WebServices.DataPipelines.WebServices.Monitoring.BackgroundServices;
using Gallerel.Agent.WebServices.DataPipelines.WebServices.Monitoring.Models;
using Gallerel.Agent.WebServices.Extensions;
using Gallerel.Agent.WebServices.Helpers;
using Gallerel.Agent.WebServices.Models;
using Gallerel.Agent.WebServices.Services;
using Gallerel.Agent.WebServices.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Extensions;
using Gallerel.Libraries.SettingsProtection;

using Serilog;
using Serilog.Settings.Configuration;

// Register services that is only used by this Agent (WebServices)
WebApplicationBuilder builder = WebApplication.CreateBuilder(args);

builder.Services.AddSingleton<ISourceInformation, SourceInformation>();

builder.Services.AddSingleton<MetricesHelpers>();

// Gallerel configuration and customization
builder.AddServiceDefaults();

builder.AddCommonAgentServices<RemoteConfigJsonService>();

// Settings Protection
builder.AddSettingsProtection("SecretManagement");

// Monitor
builder.AddDataProcessingChannel<MonitorUnionType, MonitorPipelinesConfiguration, SourceType>("Settings:Monitoring:MonitorPipelinesConfiguration");

// Log
builder.AddDataProcessingChannel<LogUnionType, LogPipelinesConfiguration, SourceType>("Settings:Logging:LogPipelinesConfiguration");

builder.Services.AddProcessingServices<MonitorUnionType, LogUnionType, SourceType, AgentSettingsModel>();

// Monitor - Collector and Processor
builder.Services.AddCollector<WebServicesMonitorDataCollector, WebServicesMonitoringDataCollectorBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();

builder.Services.AddProcessor<WebServicesMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");

builder.Services.AddResourceLifecycleTracker<ResourceKey>();

// If another IEqualityComparer<ResourceKey> were registered later, a single resolution would
// return that last one instead of this.
builder.Services.AddSingleton<IEqualityComparer<ResourceKey>>(ResourceKeyServerIdentityComparer.Instance);

builder.Services.AddSingleton<IWebRequesterHelperService, WebRequesterHelperService>();

builder.Services.AddSingleton<IMetricsService, MetricsService>();

builder.Services.AddAIDiagnostics();

builder.Services.AddCategoryTypes<CategoryTypeService>();

builder.Services.AddControllers().AddJsonOptions(options =>
{
    // Property names in Gallerel are kept as declared (PascalCase)
    options.JsonSerializerOptions.PropertyNamingPolicy = null;
    // NaN and the infinities are written and read as the JSON strings "NaN", "Infinity" and
    // "-Infinity"; without this setting, serializing such a double throws.
    options.JsonSerializerOptions.NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals;
});

builder.Services.AddOpenApi();

builder.Services.AddHttpClient();

builder.Services.AddWindowsService();

// Agent can be Hosted in a Windows Service. If so, that process prepares the subfolder syntax and "weeds out" the correct swagger definitions and serves this inside /swagger
// https://learn.microsoft.com/en-us/aspnet/core/host-and-deploy/windows-service?view=aspnetcore-10.0&tabs=visual-studio
string? pathBase = builder.ConfigureHttpSysWhenRunningAsWindowsService();

// Serilog - https://github.com/serilog/serilog-aspnetcore
// https://github.com/serilog/serilog-settings-configuration
builder.Host.UseSerilog((context, configuration) =>
{
    // Serilog settings come from the nested "Serilog:LogLevel" section, not from the usual
    // "Serilog" section.
    configuration.ReadFrom.Configuration(context.Configuration, new ConfigurationReaderOptions
    {
        SectionName = "Serilog:LogLevel"
    });
});

// Configure services
WebApplication app = builder.Build();

// >>> Gallerel Custom Logic >>>
app.MapDefaultEndpoints();

// The Windows service path base takes precedence, and Relay:Enabled is then not consulted.
if (pathBase != null)
{
    // This must run before the endpoint mappings below so the prefix is stripped from the request
    // path before routing.
    app.UsePathBase(pathBase);

    await app.CreateReadMeFileWhenHostingInAWindowsServiceAsync(pathBase);
}
else if (builder.Configuration.GetValue<bool>("Relay:Enabled"))
{
    // This is reached only outside a Windows service; a missing Relay:Enabled key reads as false.
    app.UsePathBase(WebApplicationBuilderExtensions.GetAssemblyPathBase());
}

string swaggerUIPath = "Gallerel.Agent.WebServices";
app.UseSwaggerUI(swaggerUIPath);

// Decrypt encyrpted values in appsettings.json if any was found
builder.Configuration.AddDecryption(app.Services);

// These awaited steps finish before app.Run, so they complete before the server accepts requests.
await app.CreateCertificateIfNonExistAsync();

// Update settings schema and remote config (Warmup)
await app.UpdateToSettingsSchemaVersionAsync();
// <<< Gallerel Custom Logic <<<

// Configure the application middleware pipeline.
// Map Swagger.json
app.MapOpenApi("/openapi/{documentName}.json");

app.UseAuthorization();

app.MapControllers();

// Requests under /isalive branch here and never reach the controllers; the path is matched after
// any path base is removed.
app.Map("/isalive", appBuilder =>
{
    appBuilder.Run(async context =>
    {
        context.Response.ContentType = "application/json";

        await context.Response.WriteAsync("true");
    });
});

// This blocks until the host shuts down.
app.Run();

/// <summary>
/// Program - Defines the entry point for the Gallerel.Agent.WebServices application.
/// </summary>
public partial class Program
{

}
