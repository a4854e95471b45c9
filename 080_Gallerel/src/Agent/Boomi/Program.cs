/*
 * Starts the Boomi agent's web host: the remote configuration document is seeded first when the
 * agent is configured remotely, then settings protection, the Boomi API client, the monitor and log
 * channels keyed by SourceType, the Boomi collector with one processor per resource kind, AI
 * diagnostics and the categories. After Build it wires decryption into configuration, creates the
 * certificate, brings the settings file to the current schema, then maps the endpoints and runs.
 */
using Gallerel.Agent.Boomi.DataPipelines;
using Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring;
using Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring.Processors;
using Gallerel.Agent.Boomi.Extensions;
using Gallerel.Agent.Boomi.Models;
using Gallerel.Agent.Boomi.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Extensions;
using Gallerel.Libraries.SettingsProtection;

using Serilog;

namespace Gallerel.Agent.Boomi
{
    public class Program
    {
        private static async Task Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);

            await builder.EnsureRemoteConfigurationDocumentExistsAsync();

            builder.Services.AddSingleton<ISourceInformation, SourceInformation>();

            builder.AddServiceDefaults();
            builder.AddCommonAgentServices<RemoteConfigJsonService>();
            builder.AddSettingsProtection("SecretManagement");

            // The AtomSphere platform API at Settings:Monitoring:ApiUri, each account with its own credentials.
            builder.Services.AddBoomiApiHttpClient();
            builder.Services.AddSingleton<BoomiConnectionService>();
            builder.Services.AddSingleton<BoomiApiService>();

            builder.AddDataProcessingChannel<MonitorUnionType, MonitorPipelinesConfiguration, SourceType>("Settings:Monitoring:MonitorPipelinesConfiguration");
            builder.AddDataProcessingChannel<LogUnionType, LogPipelinesConfiguration, SourceType>("Settings:Logging:LogPipelinesConfiguration");
            builder.Services.AddProcessingServices<MonitorUnionType, LogUnionType, SourceType, AgentSettingsModel>();

            builder.Services.AddCollector<BoomiMonitorDataCollector, BoomiMonitoringBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
            AddProcessor<BoomiAccountProcessor>(builder.Services);
            AddProcessor<BoomiAtomProcessor>(builder.Services);
            AddProcessor<BoomiMoleculeProcessor>(builder.Services);
            AddProcessor<BoomiEnvironmentProcessor>(builder.Services);
            AddProcessor<BoomiProcessProcessor>(builder.Services);
            AddProcessor<BoomiFailedExecutionProcessor>(builder.Services);
            AddProcessor<BoomiCertificateProcessor>(builder.Services);

            builder.Services.AddAIDiagnostics();

            builder.Services.AddCategoryTypes<CategoryTypeService>();

            builder.Services.AddControllers()
               .AddJsonOptions(options => options.JsonSerializerOptions.PropertyNamingPolicy = null);

            builder.Host.UseSerilog((context, configuration) => configuration
                .ReadFrom.Configuration(context.Configuration, new Serilog.Settings.Configuration.ConfigurationReaderOptions { SectionName = "Serilog:LogLevel" }));

            var app = builder.Build();

            app.MapDefaultEndpoints();

            builder.Configuration.AddDecryption(app.Services);

            await app.CreateCertificateIfNonExistAsync();

            await app.UpdateToSettingsSchemaVersionAsync();

            app.MapControllers();

            app.Run();
        }

        /// <summary>
        /// One instance per processor: the pipeline (keyed "Monitoring"), the actions (all monitor
        /// processors) and whoever asks for the processor itself share it.
        /// </summary>
        private static void AddProcessor<TProcessor>(IServiceCollection services)
            where TProcessor : class, IMonitorProcessor<MonitorUnionType, SourceType>
        {
            services.AddSingleton<TProcessor>();
            services.AddSingleton<IMonitorProcessor<MonitorUnionType, SourceType>>(sp => sp.GetRequiredService<TProcessor>());
            services.AddKeyedSingleton<IDataProcessor<MonitorUnionType, SourceType>>("Monitoring", (sp, _) => sp.GetRequiredService<TProcessor>());
        }
    }
}
