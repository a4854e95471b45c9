/*
 * Starts the agent's web host: the remote configuration document is seeded first when the agent is
 * configured remotely, then settings protection, the monitor and log channels keyed by SourceType,
 * the Log API clients and the services the collectors share, the Non-Event, ACK/NAK and agent
 * performance pipelines (AddNonEvents), AI diagnostics and the categories. After Build it wires
 * decryption into configuration, creates the certificate, brings the settings file to the current
 * schema, then maps the endpoints and runs.
 */
using Gallerel.Agent.NonEvents.DataPipelines;
using Gallerel.Agent.NonEvents.Extensions;
using Gallerel.Agent.NonEvents.Services;
using Gallerel.Agent.NonEvents.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Extensions;
using Gallerel.Libraries.SettingsProtection;

using Serilog;

namespace Gallerel.Agent.NonEvents
{
    public class Program
    {
        private static async Task Main(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);

            await builder.EnsureRemoteConfigurationDocumentExistsAsync();

            builder.Services.AddSingleton<ISourceInformation, SourceInformation>();

            builder.AddServiceDefaults();
            builder.AddCommonAgentServices<RemoteConfigJsonService>();
            builder.AddSettingsProtection("SecretManagement");
            builder.AddHybridCacheForAgent();

            builder.Services.AddSingleton(TimeProvider.System);

            // The Log API (flow search, Log Views, endpoint names) and its OAuth client credentials.
            builder.Services.AddLogApiClients();
            builder.Services.AddHttpClient(OAuthTokenService.HttpClientName);
            builder.Services.AddSingleton<IOAuthTokenService, OAuthTokenService>();
            builder.Services.AddSingleton<IFlowSearchService, FlowSearchService>();
            builder.Services.AddSingleton<ILogViewService, LogViewService>();
            builder.Services.AddSingleton<IEndpointNameCheckService, EndpointNameCheckService>();
            builder.Services.AddSingleton<IAckNakGroupHealthCache, AckNakGroupHealthCache>();
            builder.Services.AddScoped<ISettingsValidationService, SettingsValidationService>();
            builder.Services.AddScoped<IAiDiagnosticsViewModelService, AiDiagnosticsViewModelService>();

            // Monitoring
            builder.AddDataProcessingChannel<MonitorUnionType, NonEventsPipelinesConfiguration, SourceType>("Settings:Monitoring:MonitorPipelinesConfiguration");

            // Logging
            builder.AddDataProcessingChannel<LogUnionType, LogPipelinesConfiguration, SourceType>("Settings:Logging:LogPipelinesConfiguration");

            builder.Services.AddProcessingServices<MonitorUnionType, LogUnionType, SourceType, AgentSettingsModel>();

            builder.Services.AddNonEvents();

            builder.Services.AddAIDiagnostics();

            builder.Services.AddCategoryTypes<CategoryTypeService>();

            builder.Services.AddControllers()
               .AddJsonOptions(options => options.JsonSerializerOptions.PropertyNamingPolicy = null);

            builder.Services.AddWindowsService();

            string? subPath = builder.ConfigureHttpSysWhenRunningAsWindowsService();

            builder.Host.UseSerilog((context, configuration) => configuration
                .ReadFrom.Configuration(context.Configuration, new Serilog.Settings.Configuration.ConfigurationReaderOptions { SectionName = "Serilog:LogLevel" }));

            var app = builder.Build();

            app.MapDefaultEndpoints();

            if (subPath != null)
            {
                app.UsePathBase(subPath);

                await app.CreateReadMeFileWhenHostingInAWindowsServiceAsync(subPath);
            }

            builder.Configuration.AddDecryption(app.Services);

            await app.CreateCertificateIfNonExistAsync();

            await app.UpdateToSettingsSchemaVersionAsync();

            app.MapControllers();

            app.Run();
        }
    }
}
