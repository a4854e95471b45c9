/*
 * Declares an asynchronous contract for saving application settings. A caller can save a whole
 * settings root, any one section (secrets, authentication, connection strings, services, logging
 * or allowed hosts), or all six sections together. Serialize takes the same six sections and
 * returns a string instead of a task.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

public interface ISaveProtectedSettingsService
{
	/// <summary>
	/// The overload is picked by the argument's static type at compile time, so passing a bare null
	/// literal is ambiguous here.
	/// </summary>
	Task SaveAsync(SettingsRoot settingsRoot);
	Task SaveAsync(SecretManagementModel secretManagementModel);
	Task SaveAsync(AuthenticationSettingsModel authenticationSettingsModel);
	Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel);
	Task SaveAsync(ServicesSettingsModel servicesSettingsModel);
	Task SaveAsync(LoggingSettingsModel loggingSettingsModel);
	Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel);

	/// <summary>
	/// Takes every section at once, in the same parameter order as Serialize.
	/// </summary>
	Task SaveAsync(SecretManagementModel secretManagementModel,
		AuthenticationSettingsModel authenticationSettingsModel,
		ConnectionStringsSettingsModel connectionStringsSettingsModel,
		ServicesSettingsModel servicesSettingsModel,
		LoggingSettingsModel loggingSettingsModel,
		AllowedHostsSettingsModel allowedHostsSettingsModel);

	/// <summary>
	/// Synchronous, so callers get the combined text directly without awaiting.
	/// </summary>
	string Serialize(SecretManagementModel secretManagementModel,
		AuthenticationSettingsModel authenticationSettingsModel,
		ConnectionStringsSettingsModel connectionStringsSettingsModel,
		ServicesSettingsModel servicesSettingsModel,
		LoggingSettingsModel loggingSettingsModel,
		AllowedHostsSettingsModel allowedHostsSettingsModel);
}
