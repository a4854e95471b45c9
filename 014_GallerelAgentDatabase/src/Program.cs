/*
 * Configures and starts the agent's web host. It first registers shared helpers and data access,
 * then two data processing channels for monitor and log data keyed by SourceType, then a collector
 * background service and its processors for each database engine, and finally controllers, OpenAPI
 * and Windows service hosting. After Build it chooses a path base, wires decryption into
 * configuration, creates the certificate and updates the settings schema, and only then maps
 * endpoints and runs. All registrations must come before Build, because the built app's service
 * provider is fixed from that point.
 */
using Microsoft.AspNetCore.Http.Features;

using Gallerel.Agent.Database.DataPipelines;
using Gallerel.Agent.Database.DataPipelines.AzureSql.Monitoring;
using Gallerel.Agent.Database.DataPipelines.AzureSql.Monitoring.BackgroundServices;
using Gallerel.Agent.Database.DataPipelines.AzureSql.Monitoring.Processors;
using Gallerel.Agent.Database.DataPipelines.PostgreSql.Monitoring;
using Gallerel.Agent.Database.DataPipelines.PostgreSql.Monitoring.BackgroundServices;
using Gallerel.Agent.Database.DataPipelines.PostgreSql.Monitoring.Processors;
using Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring;
using Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring.BackgroundServices;
using Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring.Processors;
using Gallerel.Agent.Database.DAL;
using Gallerel.Agent.Database.Extensions;
using Gallerel.Agent.Database.Models;
using Gallerel.Agent.Database.Services;
using Gallerel.Agent.Database.Settings;
using Gallerel.Libraries.Agent;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Extensions;
using Gallerel.Libraries.SettingsProtection;

using Serilog;

namespace Gallerel.Agent.Database
{
    public class Program
    {
        /// <summary>
        /// Runs for the whole process lifetime, because the app.Run call at the end blocks until
        /// the host shuts down.
        /// </summary>
        private static async Task Main(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);

            builder.Services.AddSingleton<ISourceInformation, SourceInformation>();

            builder.AddServiceDefaults();

            // RemoteConfigJsonService is only supplied as a type argument here, so
            // AddCommonAgentServices decides how it is registered and used.
            builder.AddCommonAgentServices<RemoteConfigJsonService>();

            builder.AddSettingsProtection("SecretManagement");

            builder.Services.AddSingleton<ActionsHelperService>();

            // SQL related services
            builder.Services.AddSingleton<SqlServerHelperService>();
            builder.Services.AddSingleton<AzureSqlDatabaseHelperService>();
            builder.Services.AddSingleton<PostgreSqlDatabaseHelperService>();
            builder.Services.AddSingleton<SqlServerDataAccess>();
            builder.Services.AddSingleton<AzureDatabaseDataAccess>();
            builder.Services.AddSingleton<SSISDBDataAccess>();

            // Monitoring
            builder.AddDataProcessingChannel<MonitorUnionType, MonitorPipelinesConfiguration, SourceType>("Settings:Monitoring:MonitorPipelinesConfiguration");

            // Logging
            builder.AddDataProcessingChannel<LogUnionType, LogPipelinesConfiguration, SourceType>("Settings:Logging:LogPipelinesConfiguration");

            // Processing.
            builder.Services.AddProcessingServices<MonitorUnionType, LogUnionType, SourceType, AgentSettingsModel>();

            // Collectors and processors for each datasource type.
            // SQL Server & SqlServerAlwaysOnAG
            builder.Services.AddCollector<SqlServerMonitorDataCollector, SqlServerMonitorDataCollectorBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
            // Every processor is registered under the "Monitoring" key, which matches the
            // MonitorUnionType channel it is parameterised with.
            builder.Services.AddProcessor<SqlServerInstanceProcessor, MonitorUnionType, SourceType>("Monitoring");
            builder.Services.AddProcessor<SqlServerBackupProcessor, MonitorUnionType, SourceType>("Monitoring");
            builder.Services.AddProcessor<SqlServerJobProcessor, MonitorUnionType, SourceType>("Monitoring");
            builder.Services.AddProcessor<SqlServerLockProcessor, MonitorUnionType, SourceType>("Monitoring");
            builder.Services.AddProcessor<SqlServerServiceProcessor, MonitorUnionType, SourceType>("Monitoring");
            builder.Services.AddProcessor<SqlServerSizeCheckProcessor, MonitorUnionType, SourceType>("Monitoring");
            builder.Services.AddProcessor<SqlServerSSISProcessor, MonitorUnionType, SourceType>("Monitoring");
            builder.Services.AddProcessor<SqlServerStatementProcessor, MonitorUnionType, SourceType>("Monitoring");

            // Azure SQL
            builder.Services.AddCollector<AzureSqlMonitorDataCollector, AzureSqlMonitorDataCollectorBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
            builder.Services.AddProcessor<AzureSqlInstanceProcessor, MonitorUnionType, SourceType>("Monitoring");
            builder.Services.AddProcessor<AzureSqlSizeCheckProcessor, MonitorUnionType, SourceType>("Monitoring");
            builder.Services.AddProcessor<AzureSqlStatementProcessor, MonitorUnionType, SourceType>("Monitoring");

            // PostgreSQL
            builder.Services.AddCollector<PostgreSqlMonitorDataCollector, PostgreSqlMonitorDataCollectorBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
            builder.Services.AddProcessor<PostgreSqlInstanceProcessor, MonitorUnionType, SourceType>("Monitoring");
            builder.Services.AddProcessor<PostgreSqlStatementProcessor, MonitorUnionType, SourceType>("Monitoring");

            // AI Diagnostics.
            builder.Services.AddAIDiagnostics();

            // Category Types service
            builder.Services.AddCategoryTypes<CategoryTypeService>();

            builder.Services.AddControllers()
               .AddJsonOptions(options =>
               {
                   // A null naming policy keeps JSON property names exactly as declared in C#
                   // instead of the camelCase that ASP.NET Core uses by default.
                   options.JsonSerializerOptions.PropertyNamingPolicy = null;
               });

            builder.Services.AddOpenApi();
            builder.Services.AddHttpClient();

            // To hosting as a Windows Service.
            builder.Services.AddWindowsService();

            // A non-null result selects the Windows service branch after Build, where it becomes
            // the path base and the readme location.
            string subPath = builder.ConfigureHttpSysWhenRunningAsWindowsService();

            builder.Host.UseSerilog((context, configuration) =>
            {
                // Serilog settings come from the "Serilog:LogLevel" section rather than Serilog's
                // default "Serilog" section.
                configuration
                    .ReadFrom.Configuration(context.Configuration, new Serilog.Settings.Configuration.ConfigurationReaderOptions
                    {
                        SectionName = "Serilog:LogLevel"
                    });
            });

            var app = builder.Build();

            app.MapDefaultEndpoints();

            // The relay setting is consulted only when subPath is null, so Windows service hosting
            // always takes precedence over relay path handling.
            if (subPath != null)
            {
                // UsePathBase strips this prefix from incoming request paths, so the routes mapped
                // later still match when requests arrive under the sub path.
                app.UsePathBase(subPath);

                await app.CreateReadMeFileWhenHostingInAWindowsServiceAsync(subPath);
            }
            else
            {
                // We use RELAY vars to identify.
                // All assemblies that are Relay:Enabled=true might be needed for the URLs.

                var relayEnabled = builder.Configuration.GetValue<bool>("Relay:Enabled");

                if (relayEnabled)
                {
                    // Yes this assembly is relayed, use the name to get the path base.
                    app.UsePathBase(WebApplicationBuilderExtensions.GetAssemblyPathBase());
                }
            }

            // This name is passed to the Swagger UI setup below.
            var ApiName = "Gallerel.Agent.Database";

            app.UseSwaggerUI(ApiName);

            // Can be used by Controllers that decrypt.
            builder.Configuration.AddDecryption(app.Services);

            // This is awaited before the schema update and endpoint mapping, so the app does not
            // start serving until the call completes.
            await app.CreateCertificateIfNonExistAsync();

            // Update Settings configuration schema to latest version.
            await UpdateSettingsSchema.UpdateToSettingsSchemaVersionAsync(app); // This method will update the settings to the latest version.

            app.MapOpenApi("/openapi/{documentName}.json");
            // The controllers and the /isalive branch are mapped after this call.
            app.UseAuthorization();

            // Health Controller.
            app.MapControllers();

            // Creates Alive endpoint.
            app.Map("/isalive", appBuilder =>
            {
                // The branch ignores the request method and any sub path under /isalive. It always
                // answers with the same literal body, so it shows only that the process can serve
                // requests.
                appBuilder.Run(async context =>
                {
                    // Return true as a JSON value with Content-Type application/json
                    context.Response.ContentType = "application/json";
                    await context.Response.WriteAsync("true");
                });
            });

            // This is a blocking call inside an async Main. It returns only when the host stops,
            // for example on service stop or container shutdown.
            app.Run();
        }
    }
}
