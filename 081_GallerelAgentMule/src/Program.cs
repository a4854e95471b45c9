using Gallerel.Agent.Mule.DataPipelines;
using Gallerel.Agent.Mule.DataPipelines.CloudHubs.Monitoring;
using Gallerel.Agent.Mule.DataPipelines.CloudHubs.Monitoring.BackgroundServices;
using Gallerel.Agent.Mule.DataPipelines.Hybrids.Monitoring;
using Gallerel.Agent.Mule.DataPipelines.Hybrids.Monitoring.BackgroundServices;
using Gallerel.Agent.Mule.DataPipelines.Mule.Monitoring;
using Gallerel.Agent.Mule.DataPipelines.Mule.Monitoring.BackgroundServices;
using Gallerel.Agent.Mule.Extensions;
using Gallerel.Agent.Mule.Models;
using Gallerel.Agent.Mule.Services;
using Gallerel.Agent.Mule.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Extensions;
using Gallerel.Libraries.SettingsProtection;

using Serilog;

namespace Gallerel.Agent.Mule
{
    /// <summary>
    /// Program class for the Gallerel Mule agent.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Main entry point for the application.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static async Task Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);

            // Register the source information of the Agent
            builder.Services.AddSingleton<ISourceInformation, SourceInformation>();

            // The defaults registered here are paired with the endpoints that MapDefaultEndpoints
            // maps after Build.
            builder.AddServiceDefaults();

            // Add Mule helper services
            builder.Services.AddSingleton<IMuleHelperService, MuleHelperService>();
            // A single RuntimeStateStore instance is shared by everything in the container that
            // resolves it.
            builder.Services.AddSingleton<RuntimeStateStore>();

            // Adding support for different CategoryTypes
            builder.Services.AddCategoryTypes<CategoryTypeService>();

            // Add common services to the container.
            builder.AddCommonAgentServices<RemoteConfigJsonService>();

            // Add settings protection support
            builder.AddSettingsProtection("SecretManagement");

            // Add Pipeline for Monitoring
            builder.AddDataProcessingChannel<
                MonitorUnionType,
                MonitorPipelinesConfiguration,
                SourceType>("Settings:Monitoring:MonitorPipelinesConfiguration");

            // Add Pipeline for Logging
            builder.AddDataProcessingChannel<
                LogUnionType,
                LogPipelinesConfiguration,
                SourceType>("Settings:Logging:LogPipelinesConfiguration");


            // This should be placed after AddDataProcessingChannel since it depends on the Monitoring and Logging Channels to be registered first.
            builder.Services.AddProcessingServices<
                MonitorUnionType,
                LogUnionType,
                SourceType,
                AgentSettingsModel>();


            // ================= Mule Monitor =================
            // Adding Collector A for Monitoring
            builder.Services.AddCollector<
                MuleMonitorDataCollector,
                MuleMonitorDataCollectorBackgroundService,
                MonitorUnionType,
                SourceType,
                AgentSettingsModel>();

            // Add A Processor
            builder.Services.AddProcessor<
                MuleMonitorDataProcessor,
                MonitorUnionType,
                SourceType>("Monitoring");
            // ==================================================
            
            
            // ===========  CloudHub Monitor ===============
            // Adding Collector A for Monitoring
            builder.Services.AddCollector<
                CloudHubsMonitorDataCollector,
                CloudHubsMonitorDataCollectorBackgroundService,
                MonitorUnionType,
                SourceType,
                AgentSettingsModel>();

            // Add A Processor
            builder.Services.AddProcessor<
                CloudHubsMonitorDataProcessor,
                MonitorUnionType,
                SourceType>("Monitoring");
            // ==================================================
            
            
            // ===========  Hybrid Monitor ===============
            // Adding Collector A for Monitoring
            builder.Services.AddCollector<
                HybridsMonitorDataCollector,
                HybridsMonitorDataCollectorBackgroundService,
                MonitorUnionType,
                SourceType,
                AgentSettingsModel>();

            // Add A Processor
            builder.Services.AddProcessor<
                HybridsMonitorDataProcessor,
                MonitorUnionType,
                SourceType>("Monitoring");
            // ==================================================

            // ===========  AI Diagnostics ===============
            builder.Services.AddAIDiagnostics();
            // ==================================================

            // Program Startup API's
            builder.Services.AddControllers().AddJsonOptions(options =>
            {
                // I don't want Camel Cased Json Serialization
                options.JsonSerializerOptions.PropertyNamingPolicy = null;
            });
            // This produces the document that MapOpenApi serves further down.
            builder.Services.AddOpenApi();
            // This registers IHttpClientFactory so that consumers get pooled handlers instead of
            // creating HttpClient instances themselves.
            builder.Services.AddHttpClient();

            // Support Windows Service
            builder.Services.AddWindowsService();

            // Make sure we are running of HTTP.SYS when running as Windows service
            var pathBase = builder.ConfigureHttpSysWhenRunningAsWindowsService();

            // Configure the LogLevel section in the Serilog
            builder.Host.UseSerilog((context, configuration)
                => configuration
                    .ReadFrom.Configuration(context.Configuration, new Serilog.Settings.Configuration.ConfigurationReaderOptions() {SectionName= "Serilog:LogLevel" }));

            // Every service registration above has to happen before Build, because the service
            // collection is fixed once the app is built.
            var app = builder.Build();

            app.MapDefaultEndpoints();

            // A null path base means the agent is not hosted as a Windows service; it then serves
            // from the root and no readme file is written.
            if (pathBase is not null)
            {
                // The path base is applied before Swagger UI, controllers and the health check, so
                // requests arriving under the base path are stripped of it before they are
                // matched.
                app.UsePathBase(pathBase);
                await app.CreateReadMeFileWhenHostingInAWindowsServiceAsync(pathBase);
            }

            #region Swagger UI
            app.UseSwaggerUI("Gallerel.Agent.Mule");
            #endregion
            
            #region Encryption
            // Add encryption support
            builder.Configuration.AddDecryption(app.Services);

            // Adding Encryption key.
            await app.CreateCertificateIfNonExistAsync();

            // Update the Settings Schema if needed
            await app.UpdateToSettingsSchemaVersionAsync(); // Must be executed after AddDecryption is called!!
            #endregion
            
            #region OpenApi at /openapi/v1.json
            app.MapOpenApi();
            #endregion
                        
            app.UseAuthorization();
            app.MapControllers();

            // Add the health check
            app.Map("/isalive", appBuilder =>
            {
                // This terminal branch answers any path under /isalive and never reaches later
                // middleware. It reports only that the process accepts requests; no collector or
                // pipeline state is checked.
                appBuilder.Run(async context =>
                {
                    // The content type is set before the first write, since response headers are
                    // sent when the body starts.
                    context.Response.ContentType = "application/json";
                    // The body is the JSON literal true, which matches the content type set above.
                    await context.Response.WriteAsync("true");
                });
            });

            // Start the Agent
            app.Run();
        }
    }
}
