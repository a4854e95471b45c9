/*
 * Builds the Monitoring Service web host. Settings protection and secret management come first.
 * Then come the HTTP clients, caching, the managers, helpers, syncers and plugins, the X-ApiKey
 * authentication and the background services, and finally the controllers. After Build,
 * configuration gains a decryption source that needs the built service provider, so PROTECTED_
 * settings read later arrive decrypted.
 */
using LazyCache;

using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Authorization.Helpers;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SettingsProtection;
using Gallerel.Service.MonitoringServiceCore.ApiController;
using Gallerel.Service.MonitoringServiceCore.BackgroundServices;
using Gallerel.Service.MonitoringServiceCore.DependencyInjection;
using Gallerel.Service.MonitoringServiceCore.Extensions;
using Gallerel.Service.MonitoringServiceCore.Services;
using Gallerel.WebAPICore.Services;

namespace Gallerel.Service.MonitoringServiceCore;

public static class Program
{
    /// <summary>
    /// RunApplication waits until the config database answers, then runs the host.
    /// </summary>
    public static void Main(string[] args) => Build(args).RunApplication();

    /// <summary>
    /// Nullable reference types are on in this build; MVC would otherwise refuse a request with a
    /// missing reference member before the actions' own checks run.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);

        // Registered ahead of the other hosted services, so its settings-protection and
        // secret-management background services are started before the synchronizers below.
        builder.AddSettingsProtection();
        builder.AddHttpClientForMonitoringService();
        builder.AddHttpClientForWebhookAlarm();
        builder.AddHybridCacheForAgent();

        // Both data rotation services register under IDataRotationService, so code asking for all
        // of them receives both.
        builder.Services
            .AddHttpContextAccessor()
            .AddSingleton<IAppCache>(new CachingService())
            .AddSingleton<MaintenanceModeInformation>()
            .AddSingleton<DatabaseCleanupBackgroundServiceGlobalState>()
            .AddScoped<IsSqlServeraAliveService>()
            .AddScoped<MigrateSpecificOptions>()
            .AddScoped<ProductKeyService>()
            .AddScoped<AuthenticationTypeHelper>()
            .AddScoped<IDataRotationService, AlarmSecretRotationService>()
            .AddScoped<IDataRotationService, LogDatabasesSecretRotationService>()
            .RegisterManagers()
            .RegisterHelpers()
            .RegisterSyncers()
            .RegisterPlugins()
            .AddMonitoringServiceXApiKeyAuthentication()
            .AddHostedService<SourceSynchronizerBackgroundService>()
            .AddHostedService<NotifierBackgroundService>()
            .AddHostedService<AlarmRecurrenceBackgroundService>()
            .AddHostedService<AutoHealingBackgroungService>()
            .AddHostedService<PluginSyncerBackgroundService>()
            .AddHostedService<SourceConfigurationBackupBackgroundService>()
            .AddHostedService<DatabaseCleanupBackgroundService>()
            .AddControllers(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true);

        var app = builder.Build();

        // Needs app.Services, which exists only after Build; it runs before the host starts, so
        // the options bound in AddSettingsProtection see decrypted values when first read.
        builder.Configuration.AddDecryption(app.Services);

        app.MapControllers();

        return app;
    }
}
