using System.Text.Json;

using Gallerel.Agent.Mule.Settings.OldSettingsModelSchemaBeforeDevKit;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Mule;

/// <summary>
/// Takes over the sources of the classic Mule agent's settings file (Settings.json, schema 1.8,
/// beside appsettings.json) into Settings:Monitoring when this agent has none yet, saves them with
/// the passwords protected and renames the old file to Settings.json.backup.
/// </summary>
public static class UpdateSettingsSchema
{
    public static async Task UpdateToSettingsSchemaVersionAsync(this WebApplication app)
    {
        var legacyPath = Path.Combine(app.Environment.ContentRootPath, "Settings.json");
        if (!File.Exists(legacyPath))
        {
            return;
        }

        var logger = app.Services.GetRequiredService<ILogger<Program>>();
        using var scope = app.Services.CreateScope();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        var monitoring = (settingsRoot.Settings ??= new AgentSettingsModel()).Monitoring ??= new Monitoring();
        if (monitoring.Mules.Count > 0 || monitoring.Mules4.Count > 0)
        {
            logger.LogInformation("Settings.json is not taken over: Settings:Monitoring already lists Mule sources.");
            return;
        }

        var legacy = JsonSerializer.Deserialize<SettingsModel18>(await File.ReadAllTextAsync(legacyPath), new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
                     ?? new SettingsModel18();

        monitoring.Mules = legacy.Mules.Select(m => new MuleObject { Enabled = m.Enabled, Name = m.Name, Address = m.Address }).ToList();
        monitoring.Mules4 = legacy.Mules4.Select(m => new Mule4Object
        {
            Enabled = m.Enabled,
            Name = m.Name,
            Address = m.Address,
            UserName = m.UserName,
            Password = PlainText(m.Password, m.Name, logger),
            UseConnectedAppsAuth = m.UseConnectedAppsAuth,
            UseProxy = m.UseProxy,
            ProxyUri = m.ProxyUri,
            ProxyPort = m.ProxyPort,
            ProxyUsername = m.ProxyUsername,
            ProxyPassword = PlainText(m.ProxyPassword, m.Name, logger),
            OrganizationId = m.OrganizationId,
            IsEUPanel = m.IsEUPanel,
            Environments = m.Environments.Select(e => new AnypointEnvironment { Enabled = e.Enabled, Environment = e.Environment, EnvironmentId = e.EnvironmentId }).ToList()
        }).ToList();

        await scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>().SaveAsync(settingsRoot);
        // Read back now: the collectors, built when the app runs, take their settings once and miss a
        // reload on change that comes before they start listening for it.
        ((IConfigurationRoot)app.Configuration).Reload();
        File.Move(legacyPath, legacyPath + ".backup", overwrite: true);
        logger.LogInformation("Took over {Mules} Mule 3.x and {Mules4} Mule 4.x sources from Settings.json (schema {Version}).", monitoring.Mules.Count, monitoring.Mules4.Count, legacy.Version);
    }

    /// <summary>
    /// A password the classic agent stored as plain text; one it protected for its own Windows
    /// account cannot be read here and is left empty.
    /// </summary>
    private static string? PlainText(JsonElement password, string? muleName, ILogger logger)
    {
        if (password.ValueKind == JsonValueKind.String)
        {
            return password.GetString();
        }

        if (password.ValueKind == JsonValueKind.Object)
        {
            logger.LogWarning("The protected password of '{Mule}' in Settings.json cannot be read here; enter it again.", muleName);
        }

        return null;
    }
}
