/*
 * Starts the agent's web host: settings protection, the monitor and log channels keyed by
 * SourceType, a collector and a processor for each protocol (SMB/Windows, FTP, SFTP, NFS) with the
 * clients and services they share, the four action services, AI diagnostics and the categories.
 * After Build it chooses the Windows service path base, wires decryption into configuration and
 * creates the certificate, then maps the endpoints and runs.
 */
using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.DataPipelines;
using Gallerel.Agent.FileFolder.DataPipelines.Ftp;
using Gallerel.Agent.FileFolder.DataPipelines.Ftp.BackgroundServices;
using Gallerel.Agent.FileFolder.DataPipelines.Ftp.Models;
using Gallerel.Agent.FileFolder.DataPipelines.Nfs;
using Gallerel.Agent.FileFolder.DataPipelines.Nfs.BackgroundServices;
using Gallerel.Agent.FileFolder.DataPipelines.Nfs.Models;
using Gallerel.Agent.FileFolder.DataPipelines.SmbWindows;
using Gallerel.Agent.FileFolder.DataPipelines.SmbWindows.BackgroundServices;
using Gallerel.Agent.FileFolder.DataPipelines.Ssh;
using Gallerel.Agent.FileFolder.DataPipelines.Ssh.BackgroundServices;
using Gallerel.Agent.FileFolder.DataPipelines.Ssh.Models;
using Gallerel.Agent.FileFolder.Extensions;
using Gallerel.Agent.FileFolder.Factories;
using Gallerel.Agent.FileFolder.Models;
using Gallerel.Agent.FileFolder.Services;
using Gallerel.Agent.FileFolder.Services.Actions;
using Gallerel.Agent.FileFolder.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Services;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Extensions;
using Gallerel.Libraries.SettingsProtection;

using Serilog;

namespace Gallerel.Agent.FileFolder
{
    /// <summary>
    /// The host is configured in Main in a fixed order: services are registered, then Build runs,
    /// then come the steps that need the built app (path base, decryption, certificate, endpoints).
    /// </summary>
    public class Program
    {
        private static async Task Main(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);

            // A singleton, so every consumer shares one SourceInformation for the host's lifetime.
            builder.Services.AddSingleton<ISourceInformation, SourceInformation>();

            builder.AddServiceDefaults();

            // The common agent services receive RemoteConfigJsonService as their type argument.
            builder.AddCommonAgentServices<RemoteConfigJsonService>();

            // ConfigurationController takes the concrete service and the settings checks.
            builder.Services.AddScoped<RemoteConfigJsonService>();
            // The validator is a singleton, while RemoteConfigJsonService above is scoped and
            // created anew for each request scope.
            builder.Services.AddSingleton<ISettingsValidationService, SettingsValidationService>();

            // "SecretManagement" is passed as a literal section name, so renaming that
            // configuration section means changing this string.
            builder.AddSettingsProtection("SecretManagement");

            // Services that ask for a TimeProvider get the real system clock.
            builder.Services.AddSingleton(TimeProvider.System);

            // Shared rules, clients and services of the four protocols.
            builder.Services.AddSingleton<ILocationsService, LocationsService>();
            // These factories and services are singletons, one instance each for the whole host.
            // None of them may take a scoped service such as the action services below.
            builder.Services.AddSingleton<IResourceFactory, ResourceFactory>();
            builder.Services.AddSingleton<IResourceDeletionService, ResourceDeletionService>();
            builder.Services.AddSingleton<IFtpClientFactory, SystemNetFtpClientFactory>();
            builder.Services.AddSingleton<ISshClientFactory, SshClientFactory>();
            builder.Services.AddSingleton<INfsClientFactory, NfsClientFactory>();
            builder.Services.AddSingleton<INfsService, NfsService>();
            builder.Services.AddSingleton<INfsLocationService, NfsLocationService>();
            builder.Services.AddSingleton<IWindowsImpersonationService, WindowsImpersonationService>();
            builder.Services.AddSingleton<ISmbWindowsService, SmbWindowsService>();
            builder.Services.AddSingleton<IDfsService, DfsService>();

            // Actions.
            builder.Services.AddScoped<SmbActionsService>();
            builder.Services.AddScoped<FtpActionsService>();
            builder.Services.AddScoped<SshActionsService>();
            builder.Services.AddScoped<NfsActionsService>();

            // Monitoring
            builder.AddDataProcessingChannel<MonitorUnionType, MonitorPipelinesConfiguration, SourceType>("Settings:Monitoring:MonitorPipelinesConfiguration");

            // Logging
            builder.AddDataProcessingChannel<LogUnionType, LogPipelinesConfiguration, SourceType>("Settings:Logging:LogPipelinesConfiguration");

            // Called after both channels exist, with the same MonitorUnionType, LogUnionType and
            // SourceType those channels were given.
            builder.Services.AddProcessingServices<MonitorUnionType, LogUnionType, SourceType, AgentSettingsModel>();

            // Collectors and processors for each protocol.
            builder.Services.AddResourceLifecycleTracker<SmbWindowsResourceKey>();
            // Each protocol repeats three steps: a lifecycle tracker keyed by its own resource key
            // type, a collector paired with its background service, and a processor under
            // "Monitoring". A further protocol needs all three.
            builder.Services.AddCollector<SmbWindowsDataCollector, SmbWindowsDataCollectorBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
            builder.Services.AddProcessor<SmbWindowsDataProcessor, MonitorUnionType, SourceType>("Monitoring");

            builder.Services.AddResourceLifecycleTracker<FtpResourceKey>();
            builder.Services.AddCollector<FtpDataCollector, FtpDataCollectorBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
            builder.Services.AddProcessor<FtpDataProcessor, MonitorUnionType, SourceType>("Monitoring");

            builder.Services.AddResourceLifecycleTracker<SshResourceKey>();
            builder.Services.AddCollector<SshDataCollector, SshDataCollectorBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
            builder.Services.AddProcessor<SshDataProcessor, MonitorUnionType, SourceType>("Monitoring");

            builder.Services.AddResourceLifecycleTracker<NfsResourceKey>();
            builder.Services.AddCollector<NfsDataCollector, NfsDataCollectorBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
            builder.Services.AddProcessor<NfsDataProcessor, MonitorUnionType, SourceType>("Monitoring");

            builder.Services.AddAIDiagnostics();

            builder.Services.AddCategoryTypes<CategoryTypeService>();

            // A null naming policy keeps JSON property names exactly as declared in C#, instead of
            // the camelCase used by default.
            builder.Services.AddControllers()
               .AddJsonOptions(options => options.JsonSerializerOptions.PropertyNamingPolicy = null);

            builder.Services.AddWindowsService();

            // Runs before Build because it configures the builder. The code below treats a null
            // result as meaning there is no sub path.
            string subPath = builder.ConfigureHttpSysWhenRunningAsWindowsService();

            // Serilog reads its settings from "Serilog:LogLevel" rather than from the default
            // "Serilog" section.
            builder.Host.UseSerilog((context, configuration) => configuration
                .ReadFrom.Configuration(context.Configuration, new Serilog.Settings.Configuration.ConfigurationReaderOptions { SectionName = "Serilog:LogLevel" }));

            var app = builder.Build();

            app.MapDefaultEndpoints();

            if (subPath != null)
            {
                // Added before MapControllers, so requests under subPath reach the same
                // controllers.
                app.UsePathBase(subPath);

                // The read-me file is written only in this branch, that is, only when a sub path
                // was returned.
                await app.CreateReadMeFileWhenHostingInAWindowsServiceAsync(subPath);
            }

            // Must come after Build, because decryption is given app.Services, which exists only
            // once the host is built.
            builder.Configuration.AddDecryption(app.Services);

            // Awaited before MapControllers and Run, so the certificate step finishes before the
            // host starts listening.
            await app.CreateCertificateIfNonExistAsync();

            app.MapControllers();

            // Run blocks until the host shuts down.
            app.Run();
        }
    }
}
