using System.Runtime.Versioning;

using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Json;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.FileFolder.Extensions;

/// <summary>
/// Extension methods for migrating user-secrets to settings file.
/// </summary>
[UnsupportedOSPlatform("linux")]
[UnsupportedOSPlatform("osx")]
public static class UserSecretsMigrationExtensions
{
    /// <summary>
    /// Migrates user-secrets values to the settings file in development environment.
    /// Merges secrets.json content into the settings file and removes the user-secrets configuration source.
    /// </summary>
    /// <param name="builder">The web application builder.</param>
    public static async Task MigrateUserSecretsToSettingsFileAsync(this WebApplicationBuilder builder)
    {
        if (!builder.Environment.IsDevelopment())
            return;

        var secretsPath = GetUserSecretsPath(builder.Configuration);

        if (secretsPath == null || !File.Exists(secretsPath))
            return;

        var secretsContent = await File.ReadAllTextAsync(secretsPath);
        var secretsObject = JObject.Parse(secretsContent);

        // An empty secrets object leaves the settings file untouched and the source in place.
        if (!secretsObject.HasValues)
        {
            return;
        }
        var settingsFilePath = Path.Combine(builder.Environment.ContentRootPath, SettingFileName.Value);

        // Read the existing settings file
        if (!File.Exists(settingsFilePath))
        {
            return;
        }
        var jsonContent = await File.ReadAllTextAsync(settingsFilePath);
        var settingsObject = JObject.Parse(jsonContent);
        // Secrets win over existing settings values. Arrays are replaced whole rather than merged
        // by index, and explicit nulls in the secrets overwrite settings values.
        settingsObject.Merge(secretsObject, new JsonMergeSettings
        {
            MergeArrayHandling = MergeArrayHandling.Replace,
            MergeNullValueHandling = MergeNullValueHandling.Merge
        });

        // Write back to file with indentation
        await File.WriteAllTextAsync(settingsFilePath, settingsObject.ToString(Newtonsoft.Json.Formatting.Indented));

        // Runs only after the write, so secrets stay available if reading, parsing or writing
        // throws.
        RemoveUserSecretsConfigurationSource(builder, secretsPath);
    }

    /// <summary>
    /// Gets the path to the user-secrets file from the configuration.
    /// </summary>
    private static string? GetUserSecretsPath(IConfiguration configuration)
    {
        // Provider enumeration needs a configuration root; otherwise nothing is migrated.
        if (configuration is not IConfigurationRoot configRoot)
        {
            return null;
        }

        foreach (var provider in configRoot.Providers)
        {
            // The first JSON source whose path ends in secrets.json is taken as the user-secrets
            // file; any later match is ignored.
            if (provider is JsonConfigurationProvider jsonProvider &&
                jsonProvider.Source.Path != null &&
                jsonProvider.Source.Path.EndsWith("secrets.json", StringComparison.OrdinalIgnoreCase))
            {
                // Try to get the physical path if available
                if (jsonProvider.Source.FileProvider != null)
                {
                    // The source path is relative to its file provider, so the provider is asked
                    // for the absolute file location.
                    var fileInfo = jsonProvider.Source.FileProvider.GetFileInfo(jsonProvider.Source.Path);
                    if (fileInfo.PhysicalPath != null)
                    {
                        return fileInfo.PhysicalPath;
                    }
                }

                // Fallback to the configured path
                return jsonProvider.Source.Path;
            }
        }

        return null;
    }

    /// <summary>
    /// Removes the user-secrets JSON configuration source from the builder configuration.
    /// </summary>
    private static void RemoveUserSecretsConfigurationSource(WebApplicationBuilder builder, string secretsPath)
    {
        var sources = builder.Configuration.Sources;
        // Iterates backwards so RemoveAt does not shift the indices still to be visited.
        for (int i = sources.Count - 1; i >= 0; i--)
        {
            if (sources[i] is JsonConfigurationSource jsonSource && 
                jsonSource.Path != null && 
                jsonSource.Path.EndsWith("secrets.json", StringComparison.OrdinalIgnoreCase))
            {
                // Removing the source stops later configuration loads from reading secrets.json
                // again; the values now come from the settings file instead. Every matching source
                // is removed, not only the one whose path was found.
                sources.RemoveAt(i);
            }
        }
    }
}
