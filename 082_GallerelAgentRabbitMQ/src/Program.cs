/*
 * Starts the agent's web host: shared agent services and settings protection, the monitor and log
 * channels keyed by SourceType, the RabbitMQ collector with its broker, node, queue, disk and
 * memory processors, AI diagnostics, categories and controllers. After Build it chooses the
 * Windows service path base, wires decryption into configuration and updates the settings
 * schema, then maps the endpoints and runs.
 */
using Gallerel.Agent.RabbitMQ.Abstractions;
using Gallerel.Agent.RabbitMQ.Abstractions.Logging;
using Gallerel.Agent.RabbitMQ.DataPipelines;
using Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring;
using Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.BackgroundServices;
using Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Processors;
using Gallerel.Agent.RabbitMQ.Extensions;
using Gallerel.Agent.RabbitMQ.Logging;
using Gallerel.Agent.RabbitMQ.Models;
using Gallerel.Agent.RabbitMQ.Services;
using Gallerel.Agent.RabbitMQ.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

using Serilog;

namespace Gallerel.Agent.RabbitMQ
{
    public class Program
    {
        private static async Task Main(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);

            builder.Services.AddSingleton<ISourceInformation, SourceInformation>();

            builder.AddServiceDefaults();

            builder.AddCommonAgentServices<RemoteConfigJsonService>();

            builder.AddSettingsProtection("SecretManagement");

            // ConfigurationController takes the concrete service.
            builder.Services.AddScoped<RemoteConfigJsonService>();
            builder.Services.AddSingleton(typeof(ISanitizedLogger<>), typeof(SanitizedLogger<>));
            builder.Services.AddSingleton<IWebRequesterService, WebRequesterService>();
            builder.Services.AddSingleton(TimeProvider.System);

            // Monitoring
            builder.AddDataProcessingChannel<MonitorUnionType, MonitorPipelinesConfiguration, SourceType>("Settings:Monitoring:MonitorPipelinesConfiguration");

            // Logging
            builder.AddDataProcessingChannel<LogUnionType, LogPipelinesConfiguration, SourceType>("Settings:Logging:LogPipelinesConfiguration");

            builder.Services.AddProcessingServices<MonitorUnionType, LogUnionType, SourceType, AgentSettingsModel>();

            // One collector for every broker; each processor handles one SourceType of its snapshots.
            builder.Services.AddCollector<RabbitMqMonitorDataCollector, RabbitMqMonitorDataCollectorBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
            builder.Services.AddProcessor<RabbitMqBrokerProcessor, MonitorUnionType, SourceType>("Monitoring");
            builder.Services.AddProcessor<RabbitMqNodeProcessor, MonitorUnionType, SourceType>("Monitoring");
            builder.Services.AddProcessor<RabbitMqQueueProcessor, MonitorUnionType, SourceType>("Monitoring");
            builder.Services.AddProcessor<RabbitMqDiskProcessor, MonitorUnionType, SourceType>("Monitoring");
            builder.Services.AddProcessor<RabbitMqMemoryProcessor, MonitorUnionType, SourceType>("Monitoring");

            builder.Services.AddAIDiagnostics();

            builder.Services.AddCategoryTypes<CategoryTypeService>();

            builder.Services.AddControllers()
               .AddJsonOptions(options => options.JsonSerializerOptions.PropertyNamingPolicy = null);

            builder.Services.AddWindowsService();

            string subPath = builder.ConfigureHttpSysWhenRunningAsWindowsService();

            // The settings file keeps Serilog's settings under "Serilog:LogLevel".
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

            await UpdateSettingsSchema.UpdateToSettingsSchemaVersionAsync(app);

            app.MapControllers();

            app.Run();
        }
    }
}
