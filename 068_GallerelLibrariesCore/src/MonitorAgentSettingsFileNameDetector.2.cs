/*
 * Picks the settings file name for a Monitor Agent configuration by parsing its bytes as JSON and
 * looking for a top-level SecretManagement property; every other input, including empty or
 * unparseable bytes, yields the legacy name.
 */
using System;
using System.Text.Json;

#pragma warning disable IDE0079
#pragma warning disable S3903

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Detects the settings file name from Monitor Agent configuration JSON.
    /// </summary>
    public static class MonitorAgentSettingsFileNameDetector
    {
        public const string LegacySettingsFileName = "Settings.json";
        public const string ModernSettingsFileName = "appsettings.json";

        public static string Detect(byte[] configuration)
        {
            // Null or empty input skips parsing and returns the legacy name.
            if (configuration is null || configuration.Length == 0)
            {
                return LegacySettingsFileName;
            }

            try
            {
                using var document = JsonDocument.Parse(configuration);

                // Only a property directly on an object root counts; a nested SecretManagement
                // property still yields the legacy name.
                if (document.RootElement.ValueKind == JsonValueKind.Object
                    && document.RootElement.TryGetProperty("SecretManagement", out _))
                {
                    return ModernSettingsFileName;
                }
            }
            catch (JsonException)
            {
                // Not valid JSON - fall through to default below.
            }

            return LegacySettingsFileName;
        }
    }
}
