using Gallerel.Agent.IBM.Models.Settings;
using Gallerel.Agent.IBM.Settings.OldSettingsModelSchemaBeforeDevKit;
using Gallerel.Libraries.SettingsProtection;
using Newtonsoft.Json.Linq;
using System.Text.Json;
using ProtectedString = Gallerel.Agent.IBM.Settings.OldSettingsModelSchemaBeforeDevKit.ProtectedString;

namespace Gallerel.Agent.IBM;

/// <summary>
/// Provides extension methods for converting a settings object to a new schema format.
/// </summary>
/// <remarks>The SettingsSchemaConversionExtensions class contains static methods that facilitate the
/// transformation of an existing settings object into a newly defined schema structure. This is useful when upgrading
/// configurations or migrating settings between different versions of an application.</remarks>
public static class SettingsSchemaConversionExtensions
{
    /// <summary>
    /// Converts the specified settings object from the previous schema version to the current schema version.
    /// </summary>
    /// <remarks>This method only performs the conversion if the input settings object matches the
    /// specific version expected by the method. If the input is not of the supported version, no conversion is
    /// performed.</remarks>
    /// <param name="oldSettingsModel">The settings model to be upgraded.</param>
    /// <param name="settingsRoot">The settings root to update.</param>
    public static void ConvertToNewSchema(this SettingsModelVersion16 oldSettingsModel, SettingsRoot settingsRoot, JObject jObject)
    {
        // Conversion runs only for a legacy model at 1.6 and a root still at 2.0.0; any other
        // pairing leaves the root untouched, so a second call after the version bump is a no-op.
        if (oldSettingsModel.Version == "1.6")
        {
            // The root version is checked separately because the legacy file is read from disk and
            // could sit next to a root that has already advanced.
            if (settingsRoot.Version == "2.0.0")
            {              
                var oldAgents = oldSettingsModel.QueueManagers;

                if (oldAgents != null)
                    ConvertToNewSchema(oldAgents, settingsRoot);

                // The version is raised even when there are no queue managers, because the caller
                // treats reaching 2.0.1 as proof that the legacy file was consumed.
                settingsRoot.Version = "2.0.1";
            }
        }
    }

    /// <summary>
    /// Converts a list of queue manager objects from an older schema to the current queue manager model,
    /// including the conversion of associated specific queues and exclude filters.
    /// </summary>
    /// <remarks>This method is typically used during migration to update deserialized queue manager data
    /// to match the current application schema. Each property, including nested collections, is converted to its
    /// corresponding current model representation.</remarks>
    /// <param name="queueManagers">The list of queue manager objects to convert. Each object represents a queue manager in the previous schema
    /// version.</param>
    /// <param name="settingsRoot">The settings root to update with the converted queue manager objects.</param>    
    public static void ConvertToNewSchema(this List<QueueManagerVersion16> queueManagers, SettingsRoot settingsRoot)
    {        
        // An empty or null list leaves the existing queue managers in place rather than replacing
        // them with an empty list.
        if (queueManagers != null && queueManagers.Count > 0)
        {
            // The whole list is replaced, not merged, so queue managers already in the root are
            // dropped when the legacy file has any.
            settingsRoot.Settings.Monitoring.QueueManagers = queueManagers.Select(old =>
                new Models.Settings.QueueManager
                {
                    Name = old.Name ?? string.Empty,
                    Description = old.Description ?? string.Empty,
                    Server = old.Server ?? string.Empty,
                    Enabled = old.Enabled,
                    Manager = old.Manager ?? string.Empty,
                    Port = old.Port,
                    UseSSL = old.UseSSL,
                    SSLCipherSpec = old.SSLCipherSpec ?? string.Empty,
                    SSLKeyRepository = old.SSLKeyRepository ?? string.Empty,
                    SSLPeerNameProperty = old.SSLPeerNameProperty ?? string.Empty,
                    SSLCertificateLabel = old.SSLCertificateLabel ?? string.Empty,
                    FilterSystemEnabled = old.FilterSystemEnabled,
                    AuthenticationEnabled = old.AuthenticationEnabled,
                    Username = old.Username ?? string.Empty,
                    // Decrypt password if needed
                    Password = DecryptPasswordIfNeeded(NormalizeProtectedString(old.Password)),
                    Channel = old.Channel ?? string.Empty,
                    PollTimeout = old.PollTimeout,
                    // The following properties were not present in the old schema, so set to true
                    IncludeLocalQueues = true,
                    IncludeRemoteQueues = true,
                    IncludeModelQueues = true,
                    IncludeAliasQueues = true,
                    IncludeClusterQueues = true,
                    IncludeChannels = true,
                    IncludeListeners = true,
                    IncludeTopics = true,
                    // Now copy over the evaluation and threshold properties
                    EvaluationType = MapEvaluationType(old.EvaluationType),
                    WarningQuota = old.WarningQuota,
                    ErrorQuota = old.ErrorQuota,
                    WarningTimeSpan = old.WarningTimeSpan,
                    ErrorTimeSpan = old.ErrorTimeSpan,
                    WarningLimit = old.WarningLimit,
                    ErrorLimit = old.ErrorLimit,
                    // Now lists - may be missing in the old schema so nulls need handling
                    SpecificQueues = old.SpecificQueues?.Select(sq =>
                        new Models.Settings.SpecificQueue
                        {
                            Name = sq.Name ?? string.Empty,
                            Description = sq.Description ?? string.Empty,
                            EvaluationType = MapEvaluationType(sq.EvaluationType),
                            WarningQuota = sq.WarningQuota,
                            ErrorQuota = sq.ErrorQuota,
                            WarningTimeSpan = sq.WarningTimeSpan,
                            ErrorTimeSpan = sq.ErrorTimeSpan,
                            WarningLimit = sq.WarningLimit,
                            ErrorLimit = sq.ErrorLimit
                        })?.ToList() ?? [],
                    ExcludeFilters = old.ExcludeFilters?.Select(f =>
                        new Models.Settings.ExcludeFilter
                        {
                            Enabled = f.Enabled,
                            Filter = f.Filter ?? string.Empty
                        })?.ToList() ?? []
                }).ToList();
        }
    }

    /// <summary>
    /// Maps an EvaluationTypeVersion16 value to its corresponding Models.EvaluationType value.
    /// </summary>
    /// <param name="oldType">The evaluation type from the old settings schema.</param>
    /// <returns>The corresponding Models.EvaluationType.</returns>
    private static EvaluationType MapEvaluationType(EvaluationTypeVersion16 oldType)
    {
        // Any value outside the four known members, for example an undefined numeric value read
        // from JSON, falls back to None rather than throwing.
        return oldType switch
        {
            EvaluationTypeVersion16.None => EvaluationType.None,
            EvaluationTypeVersion16.Fixed => EvaluationType.Fixed,
            EvaluationTypeVersion16.Percent => EvaluationType.Percent,
            EvaluationTypeVersion16.ComesFirst => EvaluationType.ComesFirst,
            _ => EvaluationType.None,
        };
    }

    /// <summary>
    /// Decrypts a password stored as an encrypted string in the old settings schema.
    /// Returns an empty string if there is no password or it cannot be decrypted.
    /// </summary>
    /// <param name="password">The password string from settings.</param>
    /// <returns>The decrypted password, or an empty string.</returns>
    private static string? DecryptPasswordIfNeeded(ProtectedString? password)
    {
        // A null container or a null Protected value gives an empty password, never null, so the
        // new model always holds a string.
        if (password?.Protected == null)
            return string.Empty;

        // Use the extension method to decrypt
        var decrypted = UpdateSettingsSchema.DecryptOldString(password.Protected);

        // A value that fails to decrypt becomes an empty password without raising an error, so
        // migration continues and the connection simply has no password.
        return decrypted ?? string.Empty;
    }

    /// <summary>
    /// Normalizes a ProtectedString that can be stored either as a raw base64 string
    /// or as a JSON object {"Protected":"base64"} into a proper ProtectedString with Protected initialized.
    /// </summary>
    /// <param name="el">Optional JsonElement coming from old schema storage.</param>
    /// <returns>Normalized password protected container.</returns>
    public static ProtectedString NormalizeProtectedString(JsonElement? el)
    {
        // A missing element still yields a container with an empty Protected value, so the decrypt
        // step gets a non-null input.
        if (el == null)
            return new ProtectedString { Protected = string.Empty };

        var e = el.Value;
        // Case 1: stored as raw base64 string
        if (e.ValueKind == JsonValueKind.String)
        {
            var s = e.GetString();
            // Whitespace-only values count as empty, so they skip the base64 decode, which would
            // fail on them.
            if (!string.IsNullOrWhiteSpace(s))
            {
                return new ProtectedString { Protected = s };
            }
            return new ProtectedString { Protected = string.Empty };
        }

        // Case 2: object { "Protected": "..." }
        if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty("Protected", out var prop) && prop.ValueKind == JsonValueKind.String)
        {
            var s = prop.GetString();
            // Same rule as the raw string case: blank content counts as no password.
            if (!string.IsNullOrWhiteSpace(s))
            {
                return new ProtectedString { Protected = s };
            }
            return new ProtectedString { Protected = string.Empty };
        }

        // Unknown shape, fallback to empty
        return new ProtectedString { Protected = string.Empty };
    }
}
