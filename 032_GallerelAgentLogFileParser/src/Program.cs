using Microsoft.AspNetCore;

using Gallerel.Agent.LogFileParser;
using Gallerel.Agent.LogFileParser.DataPipelines;
using Gallerel.Agent.LogFileParser.DataPipelines.ContentFile.Monitoring;
using Gallerel.Agent.LogFileParser.DataPipelines.ContentFile.Monitoring.BackgroundServices;
using Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring;
using Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring.BackgroundServices;
using Gallerel.Agent.LogFileParser.Extensions;
using Gallerel.Agent.LogFileParser.Helpers;
using Gallerel.Agent.LogFileParser.Models;
using Gallerel.Agent.LogFileParser.Services;
using Gallerel.Agent.LogFileParser.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Extensions;
using Gallerel.Libraries.SettingsProtection;

using Serilog;

var builder = WebApplication.CreateBuilder(args);

// ---------------------------------------------------------------
// Step 1: Register required Agent services (before ServiceDefaults).
// ---------------------------------------------------------------
builder.Services.AddSingleton<ISourceInformation, SourceInformation>();
builder.Services.AddSingleton<LfpServiceHelper>();

builder.AddServiceDefaults();
builder.AddCommonAgentServices<RemoteConfigJsonService>();
builder.AddSettingsProtection("SecretManagement");

// ---------------------------------------------------------------
// Step 2: Register processing infrastructure.
// ---------------------------------------------------------------

// Channel registrations.
builder.AddDataProcessingChannel<MonitorUnionType, MonitorPipelinesConfiguration, SourceType>(
    "Settings:Monitoring:MonitorPipelinesConfiguration");
// Each channel binds its own pipelines section, so monitor and log data flow through separate
// configurations.
builder.AddDataProcessingChannel<LogUnionType, LogPipelinesConfiguration, SourceType>(
    "Settings:Logging:LogPipelinesConfiguration");

// Processing services: Grouper, DataCollection.
builder.Services.AddProcessingServices<MonitorUnionType, LogUnionType, SourceType, AgentSettingsModel>();

// ---------------------------------------------------------------
// Step 3: Register data sources and collectors (LFP-specific).
// Processors are registered AFTER collectors because they depend
// on Channel CheckPoints (IDataProcessingChannelCheckpointService)
// which are created by the collectors.
// ---------------------------------------------------------------

// LFEM: Collector, Background Service.
builder.Services.AddCollector<LogFileEventMonitorDataCollector, LogFileEventMonitorDataCollectorBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();

// LFEM: Processor (Monitoring — LFP only).
builder.Services.AddProcessor<LogFileEventMonitorDataProcessor, MonitorUnionType, SourceType>(
    "Monitoring");

// FM: Collector, Background Service.
builder.Services.AddCollector<ContentFileMonitorDataCollector, ContentFileMonitorDataCollectorBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();

// FM: Processor (Monitoring — LFP only).
builder.Services.AddProcessor<ContentFileMonitorDataProcessor, MonitorUnionType, SourceType>(
    "Monitoring");

// AI: Diagnostics background maintenance service.
builder.Services.AddAIDiagnostics();

// ---------------------------------------------------------------
// Step 4: Register CategoryTypeService.
// ---------------------------------------------------------------
builder.Services.AddCategoryTypes<CategoryTypeService>();

builder.Services
    .AddControllers()
    .AddJsonOptions(options => options.JsonSerializerOptions.PropertyNamingPolicy = null);

builder.Services.AddOpenApi();

builder.Services.AddHttpClient();
builder.Services.AddWindowsService();

// Running as a Windows service? Need to use special httpsys and configure path base for OpenAPI, certificates and so on.
var serviceName = builder.ConfigureHttpSysWhenRunningAsWindowsService();

builder.Host.UseSerilog((context, configuration) =>
{
    // Load Serilog configuration from appsettings.json (Serilog:LogLevel section).
    configuration.ReadFrom.Configuration(context.Configuration, new Serilog.Settings.Configuration.ConfigurationReaderOptions { SectionName = "Serilog:LogLevel" });
}, writeToProviders: false);

var app = builder.Build();

app.MapDefaultEndpoints();

// This is how Relaying of ReverseProxy is activated, which is set by the parent process when running as a relayed agent.
if (serviceName is not null)
{
    // Every route, including /isalive and the OpenAPI documents, is then served under the service
    // name prefix.
    app.UsePathBase(serviceName);
    await app.CreateReadMeFileWhenHostingInAWindowsServiceAsync(serviceName);
}
else if (builder.Configuration.GetValue<bool>("Relay:Enabled"))
{
    // A relayed agent not running as a service takes its prefix from the assembly instead.
    app.UsePathBase(WebApplicationBuilderExtensions.GetAssemblyPathBase());
}

var sectionPath = "Gallerel.Agent.LogFileParser";
app.UseSwaggerUI(sectionPath);

// This needs the built service provider, so it can only run after Build; settings read before this
// point are not decrypted.
builder.Configuration.AddDecryption(app.Services);

await app.CreateCertificateIfNonExistAsync();
// Awaited before app.Run, so the settings schema upgrade finishes before any request is served.
await UpdateSettingsSchema.UpdateToSettingsSchemaVersionAsync(app);

app.MapOpenApi("/openapi/{documentName}.json");

app.UseAuthorization();

app.MapControllers();

app.Map("/isalive", appBuilder =>
{
    // This always answers "true" without checking any collector or channel, so it only shows that
    // the process still serves requests.
    appBuilder.Run(async context =>
    {
        context.Response.ContentType = "application/json";
        await context.Response.WriteAsync("true");
    });
});

app.Run();
