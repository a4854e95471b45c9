/*
 * Declares how protected settings are persisted: save either the whole settings root or one
 * section at a time, save or serialise all six sections in a single call, and read the stored text
 * back. Only signatures appear here, so the storage format, location, protection and caching are
 * decided by each implementation.
 */
using System.Text.Json;

using LazyCache;

using Microsoft.Extensions.Logging;

using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

public interface ISaveProtectedSettingsService
{
  Task SaveAsync(SettingsRoot settingsRoot);

  /// <summary>
  /// Returns the text rather than writing it, so output can be examined without persisting
  /// anything.
  /// </summary>
  string Serialize(SettingsRoot settingsRoot);

  /// <summary>
  /// Returns the persisted content as a raw string, leaving any parsing to the caller.
  /// </summary>
  Task<string> ReadPersistedAsync();

  Task SaveAsync(SecretManagementModel secretManagementModel);

  Task SaveAsync(AuthenticationSettingsModel authenticationSettingsModel);

  Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel);

  Task SaveAsync(ServicesSettingsModel servicesSettingsModel);

  Task SaveAsync(LoggingSettingsModel loggingSettingsModel);

  Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel);

  /// <summary>
  /// Takes every section in one call, using the same parameter order as the combined Serialize
  /// below.
  /// </summary>
  Task SaveAsync(SecretManagementModel secretManagementModel, AuthenticationSettingsModel authenticationSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel, ServicesSettingsModel servicesSettingsModel, LoggingSettingsModel loggingSettingsModel, AllowedHostsSettingsModel allowedHostsSettingsModel);

  string Serialize(SecretManagementModel secretManagementModel, AuthenticationSettingsModel authenticationSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel, ServicesSettingsModel servicesSettingsModel, LoggingSettingsModel loggingSettingsModel, AllowedHostsSettingsModel allowedHostsSettingsModel);
}
