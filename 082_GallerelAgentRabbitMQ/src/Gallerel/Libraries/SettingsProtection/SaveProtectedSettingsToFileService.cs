using System.Text.Json;

using Gallerel.Agent.RabbitMQ.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Writes the whole settings file, with the API key, the connection strings and the broker
/// passwords encrypted. A single-section save reads the other sections from the current settings.
/// </summary>
public class SaveProtectedSettingsToFileService(
    SecretManager secretManager,
    ILogger<SaveProtectedSettingsToFileService> logger,
    IWebHostEnvironment webHostEnvironment,
    IServiceScopeFactory serviceScopeFactory) : ISaveProtectedSettingsService
{
    private static readonly SemaphoreSlim WriteLock = new(1, 1);

    public Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel) => SaveSectionAsync(r => r.Environment = environmentSettingsModel.Environment);
    public Task SaveAsync(VersionSettingsModel versionSettingsModel) => SaveSectionAsync(r => r.Version = versionSettingsModel.Version);
    public Task SaveAsync(SecretManagementModel secretManagementModel) => SaveSectionAsync(r => r.SecretManagement = secretManagementModel);
    public Task SaveAsync(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel) => SaveSectionAsync(r => r.AiDiagnostics = aiDiagnosticsSettingsModel);
    public Task SaveAsync(SerilogSettingsModel serilogSettingsModel) => SaveSectionAsync(r => r.Serilog = serilogSettingsModel);
    public Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel) => SaveSectionAsync(r => r.ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings);
    public Task SaveAsync(AgentSettingsModel agentSettingsModel) => SaveSectionAsync(r => r.Settings = agentSettingsModel);
    public Task SaveAsync(RelaySettings relaySettings) => SaveSectionAsync(r => r.Relay = relaySettings);
    public Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel) => SaveSectionAsync(r => r.AllowedHosts = allowedHostsSettingsModel.AllowedHosts);

    private async Task SaveSectionAsync(Action<SettingsRoot> setSection)
    {
        using var scope = serviceScopeFactory.CreateScope();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        setSection(settingsRoot);
        await SaveAsync(settingsRoot);
    }

    public Task SaveAsync(SettingsRoot settingsRoot) => SaveAsync(
        new EnvironmentSettingsModel { Environment = settingsRoot.Environment },
        new VersionSettingsModel { Version = settingsRoot.Version },
        settingsRoot.SecretManagement,
        settingsRoot.AiDiagnostics,
        settingsRoot.Serilog,
        new ConnectionStringsSettingsModel { ConnectionStrings = settingsRoot.ConnectionStrings },
        settingsRoot.Settings,
        settingsRoot.Relay,
        new AllowedHostsSettingsModel { AllowedHosts = settingsRoot.AllowedHosts });

    public async Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel, VersionSettingsModel versionSettingsModel, SecretManagementModel secretManagementModel, AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel, SerilogSettingsModel serilogSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel, AgentSettingsModel agentSettingsModel, RelaySettings relaySettings, AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        var json = Serialize(environmentSettingsModel, versionSettingsModel, secretManagementModel, aiDiagnosticsSettingsModel, serilogSettingsModel, connectionStringsSettingsModel, agentSettingsModel, relaySettings, allowedHostsSettingsModel);
        var filePath = Path.Combine(webHostEnvironment.ContentRootPath, SettingFileName.Value);

        await WriteLock.WaitAsync();
        try
        {
            // Written beside the file and moved over it, so a failed write never leaves it half written.
            var tmpPath = filePath + ".tmp";
            await File.WriteAllTextAsync(tmpPath, json);
            File.Move(tmpPath, filePath, overwrite: true);
        }
        finally
        {
            WriteLock.Release();
        }
    }

    public string Serialize(EnvironmentSettingsModel environmentSettingsModel, VersionSettingsModel versionSettingsModel, SecretManagementModel secretManagementModel, AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel, SerilogSettingsModel serilogSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel, AgentSettingsModel agentSettingsModel, RelaySettings relaySettings, AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        if (aiDiagnosticsSettingsModel != null)
        {
            aiDiagnosticsSettingsModel.ApiKey = Protect(aiDiagnosticsSettingsModel.ApiKey);
        }

        foreach (var key in connectionStringsSettingsModel.ConnectionStrings?.Keys.ToList() ?? [])
        {
            connectionStringsSettingsModel.ConnectionStrings[key] = Protect(connectionStringsSettingsModel.ConnectionStrings[key]);
        }

        foreach (var broker in agentSettingsModel?.Monitoring?.Brokers ?? [])
        {
            broker.Password = Protect(broker.Password);
        }

        var settingsRoot = new SettingsRoot(environmentSettingsModel, versionSettingsModel, secretManagementModel, aiDiagnosticsSettingsModel, serilogSettingsModel, connectionStringsSettingsModel, agentSettingsModel, relaySettings, allowedHostsSettingsModel);

        return JsonSerializer.Serialize(settingsRoot, SettingsJsonSerializerOptions.JsonSerializerOptions);
    }

    /// <summary>
    /// Empty and already protected values are kept; a value that cannot be encrypted (no
    /// certificate yet) is kept as it is and tried again on the next save.
    /// </summary>
    private string Protect(string value)
    {
        if (string.IsNullOrEmpty(value) || value.StartsWith("PROTECTED_"))
        {
            return value;
        }

        try
        {
            return secretManager.EncryptAsync(value).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to protect a setting value.");
            return value;
        }
    }
}
