/*
 * Registers every data manager through the library's RegisterManager. Each gets a factory that
 * builds the manager from a connection string and a domain user, both supplied by RegisterManager.
 * RegisterManager also decides the lifetime and where those two values come from.
 * TestAlarmPluginHelper's AlarmManager, SystemParameterManager and StylesheetManager are resolved
 * from these registrations.
 */
using Gallerel.Libraries.AspNetCore.DependencyInjection;
using Gallerel.Libraries.Core;

namespace Gallerel.Service.MonitoringServiceCore.DependencyInjection
{
    /// <summary>
    /// Provides extension methods for the register managers.
    /// </summary>
    /// <remarks>
    /// This static class contains extension methods that are added to the register managers class.
    /// These methods are used throughout the application to modify the application's workings.
    /// </remarks>
    public static class RegisterManagerExtensions
    {
        /// <summary>
        /// Registers all Managers
        /// </summary>
        public static IServiceCollection RegisterManagers(this IServiceCollection services)
        {
            // Passed unchanged to every registration, so all managers share this one setting, and
            // changing it here changes all of them.
            var throwOnCustomException = false;

            // Each lambda only forwards the two values it receives to the manager's constructor,
            // and each manager type appears once in this list.
            services.RegisterManager<AuditManager>((connectionString,domainUser) => new AuditManager(connectionString, domainUser), throwOnCustomException);
            services.RegisterManager<MonitorEventManager>((connectionString, domainUser) => new MonitorEventManager(connectionString, domainUser), throwOnCustomException);
            services.RegisterManager<MonitorAgentManager>((connectionString, domainUser) => new MonitorAgentManager(connectionString, domainUser), throwOnCustomException);
            services.RegisterManager<ResourceManager>((connectionString, domainUser) => new ResourceManager(connectionString, domainUser), throwOnCustomException);
            services.RegisterManager<ArticleManager>((connectionString, domainUser) => new ArticleManager(connectionString, domainUser), throwOnCustomException);
            services.RegisterManager<TagManager>((connectionString, domainUser) => new TagManager(connectionString, domainUser), throwOnCustomException);
            services.RegisterManager<ApplicationManager>((connectionString, domainUser) => new ApplicationManager(connectionString, domainUser), throwOnCustomException);
            services.RegisterManager<CategoryManager>((connectionString, domainUser) => new CategoryManager(connectionString, domainUser), throwOnCustomException);
            // TestAlarmPluginHelper uses it to load the stored alarm and the default plugin
            // alarms.
            services.RegisterManager<AlarmManager>((connectionString, domainUser) => new AlarmManager(connectionString, domainUser), throwOnCustomException);
            services.RegisterManager<DistributedNotificationManager>((connectionString, domainUser) => new DistributedNotificationManager(connectionString, domainUser), throwOnCustomException);
            services.RegisterManager<IntegrationManager>((connectionString, domainUser) => new IntegrationManager(connectionString, domainUser), throwOnCustomException);
            services.RegisterManager<CustomFieldManager>((connectionString, domainUser) => new CustomFieldManager(connectionString, domainUser), throwOnCustomException);
            services.RegisterManager<CustomMetaDataManager>((connectionString, domainUser) => new CustomMetaDataManager(connectionString, domainUser), throwOnCustomException);
            services.RegisterManager<MonitorViewManager>((connectionString, domainUser) => new MonitorViewManager(connectionString, domainUser), throwOnCustomException);
            services.RegisterManager<UserNotificationManager>((connectionString, domainUser) => new UserNotificationManager(connectionString, domainUser), throwOnCustomException);
            // Supplies the customer and environment names that are placed in test alarms.
            services.RegisterManager<SystemParameterManager>((connectionString, domainUser) => new SystemParameterManager(connectionString, domainUser), throwOnCustomException);
            // Used to reload a stylesheet by id when a test request brings its own stylesheet.
            services.RegisterManager<StylesheetManager>((connectionString, domainUser) => new StylesheetManager(connectionString, domainUser), throwOnCustomException);
            services.RegisterManager<AutoHealingManager>((connectionString, domainUser) => new AutoHealingManager(connectionString, domainUser), throwOnCustomException);
            services.RegisterManager<MonitorAgentConfigurationBackupManager>((connectionString, domainUser) => new MonitorAgentConfigurationBackupManager(connectionString, domainUser), throwOnCustomException);
            services.RegisterManager<RoleManager>((connectionString, domainUser) => new RoleManager(connectionString, domainUser), throwOnCustomException);
            // A manager left out of this list cannot be injected, and resolving any class that
            // needs it throws InvalidOperationException; new managers follow the same one-line
            // pattern.
            services.RegisterManager<LogDatabasesManager>((connectionString, domainUser) => new LogDatabasesManager(connectionString, domainUser), throwOnCustomException);

            return services;
        }
    }
}
