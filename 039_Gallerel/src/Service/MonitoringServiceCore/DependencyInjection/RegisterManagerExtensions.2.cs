/*
 * Registers the data-access managers with the container through the shared RegisterManager
 * extension. Each call passes a factory that builds the manager from a connection string and a
 * domain user, both supplied by RegisterManager, along with one flag that forbids anonymous users.
 * Helpers receive these managers through their constructors; TestAlarmPluginHelper, for example,
 * takes AlarmManager, SystemParameterManager and StylesheetManager. Removing a line here therefore
 * breaks resolving every helper that needs that manager.
 */
using Microsoft.Extensions.DependencyInjection;

using Gallerel.Libraries.AspNetCore.DependencyInjection;
using Gallerel.Libraries.Core;

namespace Gallerel.Service.MonitoringServiceCore.DependencyInjection;

public static class RegisterManagerExtensions
{
	public static IServiceCollection RegisterManagers(this IServiceCollection services)
	{
		// Using x-api-key authentication. Always use our internal DomainUser account as the authenticated user, thus no need for Anonymous support in the managers.
		bool userCanBeAnonymous = false;

		// All twenty registrations pass the same local flag, so changing it changes them all. A
		// manager added here needs a constructor that takes the connection string first and the
		// domain user second, matching the argument order of the factory lambda.
		services.RegisterManager<AuditManager>((connectionString, domainUser) => new AuditManager(connectionString, domainUser), userCanBeAnonymous);
		services.RegisterManager<MonitorEventManager>((connectionString, domainUser) => new MonitorEventManager(connectionString, domainUser), userCanBeAnonymous);
		services.RegisterManager<MonitorAgentManager>((connectionString, domainUser) => new MonitorAgentManager(connectionString, domainUser), userCanBeAnonymous);
		services.RegisterManager<ResourceManager>((connectionString, domainUser) => new ResourceManager(connectionString, domainUser), userCanBeAnonymous);
		services.RegisterManager<ArticleManager>((connectionString, domainUser) => new ArticleManager(connectionString, domainUser), userCanBeAnonymous);
		services.RegisterManager<ApplicationManager>((connectionString, domainUser) => new ApplicationManager(connectionString, domainUser), userCanBeAnonymous);
		services.RegisterManager<CategoryManager>((connectionString, domainUser) => new CategoryManager(connectionString, domainUser), userCanBeAnonymous);
		// AlarmManager serves TestAlarmPluginHelper's lookups of stored alarms and default
		// plugins; SystemParameterManager and StylesheetManager below serve its customer,
		// environment and version parameters and its stylesheets.
		services.RegisterManager<AlarmManager>((connectionString, domainUser) => new AlarmManager(connectionString, domainUser), userCanBeAnonymous);
		services.RegisterManager<DistributedNotificationManager>((connectionString, domainUser) => new DistributedNotificationManager(connectionString, domainUser), userCanBeAnonymous);
		services.RegisterManager<IntegrationManager>((connectionString, domainUser) => new IntegrationManager(connectionString, domainUser), userCanBeAnonymous);
		services.RegisterManager<CustomFieldManager>((connectionString, domainUser) => new CustomFieldManager(connectionString, domainUser), userCanBeAnonymous);
		services.RegisterManager<CustomMetaDataManager>((connectionString, domainUser) => new CustomMetaDataManager(connectionString, domainUser), userCanBeAnonymous);
		services.RegisterManager<MonitorViewManager>((connectionString, domainUser) => new MonitorViewManager(connectionString, domainUser), userCanBeAnonymous);
		services.RegisterManager<UserNotificationManager>((connectionString, domainUser) => new UserNotificationManager(connectionString, domainUser), userCanBeAnonymous);
		services.RegisterManager<SystemParameterManager>((connectionString, domainUser) => new SystemParameterManager(connectionString, domainUser), userCanBeAnonymous);
		services.RegisterManager<StylesheetManager>((connectionString, domainUser) => new StylesheetManager(connectionString, domainUser), userCanBeAnonymous);
		services.RegisterManager<AutoHealingManager>((connectionString, domainUser) => new AutoHealingManager(connectionString, domainUser), userCanBeAnonymous);
		services.RegisterManager<MonitorAgentConfigurationBackupManager>((connectionString, domainUser) => new MonitorAgentConfigurationBackupManager(connectionString, domainUser), userCanBeAnonymous);
		services.RegisterManager<RoleManager>((connectionString, domainUser) => new RoleManager(connectionString, domainUser), userCanBeAnonymous);
		services.RegisterManager<LogDatabasesManager>((connectionString, domainUser) => new LogDatabasesManager(connectionString, domainUser), userCanBeAnonymous);

		// Returning the collection lets this call be chained with the other Register extensions.
		return services;
	}
}
