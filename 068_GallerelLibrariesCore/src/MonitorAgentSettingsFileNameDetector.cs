/*
 * Chooses which settings file name belongs to a stored agent configuration by parsing the bytes as
 * JSON and checking the root object for a SecretManagement property. Null, empty and malformed
 * input all give the legacy name.
 */
using System.Text.Json;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Detects whether a MonitorAgent configuration zip contains the legacy Settings.json file or
/// the modern appsettings.json file by inspecting top-level configuration keys.
/// </summary>
public static class MonitorAgentSettingsFileNameDetector
{
    /// <summary>
    /// Legacy settings file name (pre-2025 MonitorAgents and all Agent Handlers).
    /// </summary>
    public const string LegacySettingsFileName = "Settings.json";

    /// <summary>
    /// Modern settings file name (MonitorAgent 2025+ using SecretManagement).
    /// </summary>
    public const string ModernSettingsFileName = "appsettings.json";

    /// <summary>
    /// Returns "appsettings.json" when the stored configuration contains a top-level SecretManagement
    /// block (modern MonitorAgent format), otherwise returns "Settings.json".
    /// </summary>
    public static string Detect(byte[] configuration)
    {
        if (configuration == null || configuration.Length == 0)
        {
            return LegacySettingsFileName;
        }

        // Only JsonException is caught, and the using declaration disposes the parsed document on
        // every return path.
        try
        {
            using var document = JsonDocument.Parse(configuration);
            // Only a top-level property counts, and its value is never inspected.
            // {"SecretManagement":{}} gives appsettings.json, while the same key nested deeper, or
            // a root that is an array, gives Settings.json.
            if (document.RootElement.ValueKind == JsonValueKind.Object &&
                document.RootElement.TryGetProperty("SecretManagement", out _))
            {
                return ModernSettingsFileName;
            }
        }
        catch (JsonException)
        {
            // If the configuration is malformed, fall back to the historical default.
        }

        return LegacySettingsFileName;
    }
}
