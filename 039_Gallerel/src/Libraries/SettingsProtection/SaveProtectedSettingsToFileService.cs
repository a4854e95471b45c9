/*
 * Keeps appsettings.json under the content root with its secrets encrypted. Every write goes
 * through Serialize, which runs each connection string value and the authentication client secret
 * through the SecretManager before the tree becomes JSON. The single-section saves read the
 * persisted file back, swap in one section and write the whole tree again, so the other sections
 * survive and values that already carry the PROTECTED_ prefix pass through unchanged. The
 * overloads taking all six models build a fresh tree instead, so any section passed as null is
 * left out of the written text.
 */
using System.Text.Json;

using Microsoft.AspNetCore.Hosting;

using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Writes the settings tree to appsettings.json with the connection strings and the client secret
/// encrypted by the SecretManager.
/// </summary>
public class SaveProtectedSettingsToFileService(SecretManager secretManager, IWebHostEnvironment webHostEnvironment) : ISaveProtectedSettingsService
{
  /// <summary>
  /// Fixed at construction from the content root, so every read and write of this instance targets
  /// the same file.
  /// </summary>
  private readonly string _filePath = Path.Combine(webHostEnvironment.ContentRootPath, "appsettings.json");

  /// <summary>
  /// Overwrites the whole file; by the time the text is written, Serialize has already encrypted
  /// settingsRoot in place.
  /// </summary>
  public Task SaveAsync(SettingsRoot settingsRoot) => File.WriteAllTextAsync(_filePath, Serialize(settingsRoot));

  public string Serialize(SettingsRoot settingsRoot)
  {
    // The keys are copied to a list first because the loop assigns into the same dictionary; a
    // null dictionary gives an empty loop.
    foreach (var key in settingsRoot.ConnectionStrings?.Keys.ToList() ?? [])
    {
      settingsRoot.ConnectionStrings[key] = Protect(settingsRoot.ConnectionStrings[key]);
    }

    if (settingsRoot.Authentication != null)
    {
      // Changes the caller's object: after Serialize the passed tree holds the encrypted secret,
      // not the plain one.
      settingsRoot.Authentication.ClientSecret = Protect(settingsRoot.Authentication.ClientSecret);
    }

    return JsonSerializer.Serialize(settingsRoot, SettingsJsonSerializerOptions.JsonSerializerOptions);
  }

  /// <summary>
  /// Empty values and values already PROTECTED_ stay as they are, so a second save changes nothing.
  /// </summary>
  private string Protect(string value) =>
    string.IsNullOrEmpty(value) || value.StartsWith("PROTECTED_") ? value : secretManager.EncryptAsync(value).GetAwaiter().GetResult();

  /// <summary>
  /// Null when no file exists yet; SaveSectionAsync then starts from an empty tree.
  /// </summary>
  public async Task<string> ReadPersistedAsync() => File.Exists(_filePath) ? await File.ReadAllTextAsync(_filePath) : null;

  /// <summary>
  /// Replaces one section in the persisted tree and saves the whole tree again.
  /// </summary>
  private async Task SaveSectionAsync(Action<SettingsRoot> setSection)
  {
    // A file holding the JSON literal null deserializes to null, so the fallback still yields an
    // empty tree.
    var settingsRoot = JsonSerializer.Deserialize<SettingsRoot>(await ReadPersistedAsync() ?? "{}", SettingsJsonSerializerOptions.JsonSerializerOptions) ?? new SettingsRoot();
    setSection(settingsRoot);
    // Saving the whole tree runs Protect on every secret again; already encrypted ones keep their
    // value, and newly set plain ones are encrypted.
    await SaveAsync(settingsRoot);
  }

  public Task SaveAsync(SecretManagementModel secretManagementModel) => SaveSectionAsync(s => s.SecretManagement = secretManagementModel);

  public Task SaveAsync(AuthenticationSettingsModel authenticationSettingsModel) => SaveSectionAsync(s => s.Authentication = authenticationSettingsModel);

  /// <summary>
  /// Only the dictionary is kept; a null dictionary drops the ConnectionStrings section from the
  /// file.
  /// </summary>
  public Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel) => SaveSectionAsync(s => s.ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings);

  public Task SaveAsync(ServicesSettingsModel servicesSettingsModel) => SaveSectionAsync(s => s.Services = servicesSettingsModel.Services);

  public Task SaveAsync(LoggingSettingsModel loggingSettingsModel) => SaveSectionAsync(s => s.Logging = loggingSettingsModel);

  public Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel) => SaveSectionAsync(s => s.AllowedHosts = allowedHostsSettingsModel.AllowedHosts);

  public Task SaveAsync(SecretManagementModel secretManagementModel, AuthenticationSettingsModel authenticationSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel, ServicesSettingsModel servicesSettingsModel, LoggingSettingsModel loggingSettingsModel, AllowedHostsSettingsModel allowedHostsSettingsModel)
    => SaveAsync(Root(secretManagementModel, authenticationSettingsModel, connectionStringsSettingsModel, servicesSettingsModel, loggingSettingsModel, allowedHostsSettingsModel));

  public string Serialize(SecretManagementModel secretManagementModel, AuthenticationSettingsModel authenticationSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel, ServicesSettingsModel servicesSettingsModel, LoggingSettingsModel loggingSettingsModel, AllowedHostsSettingsModel allowedHostsSettingsModel)
    => Serialize(Root(secretManagementModel, authenticationSettingsModel, connectionStringsSettingsModel, servicesSettingsModel, loggingSettingsModel, allowedHostsSettingsModel));

  private static SettingsRoot Root(SecretManagementModel secretManagementModel, AuthenticationSettingsModel authenticationSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel, ServicesSettingsModel servicesSettingsModel, LoggingSettingsModel loggingSettingsModel, AllowedHostsSettingsModel allowedHostsSettingsModel) => new()
  {
    SecretManagement = secretManagementModel,
    Authentication = authenticationSettingsModel,
    ConnectionStrings = connectionStringsSettingsModel?.ConnectionStrings,
    Services = servicesSettingsModel?.Services,
    Logging = loggingSettingsModel,
    AllowedHosts = allowedHostsSettingsModel?.AllowedHosts
  };
}
