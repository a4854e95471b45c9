/*
 * Runs a one-time migration at start-up from the legacy settings file into the current settings
 * file. UpdateToSettingsSchemaVersionAsync reads both files, converts each legacy connection with
 * Convert, and appends the results to the matching lists. It then saves through the
 * protected-settings service and renames the legacy file so that later starts skip the work.
 * Convert copies same-named properties through a JSON round trip and rebuilds the connection
 * string and statements itself.
 */
using System.Text.Json;
using Newtonsoft.Json;
using Gallerel.Agent.Database.Settings;
using Gallerel.Agent.Database.Settings.Database;
using Gallerel.Agent.Database.Settings.Database.AzureSqlDatabase;
using Gallerel.Agent.Database.Settings.Database.PostgreSql;
using Gallerel.Agent.Database.Settings.Database.SqlServer;
using Gallerel.Agent.Database.Settings.OldSettingsModelSchemaBeforeDevKit;
using Gallerel.Agent.Database.Utilities;
using Gallerel.Libraries.Models.Generic.Converters;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Database;

/// <summary>
/// Brings the settings to the current schema at start: the connections of a legacy Settings.json
/// (the schema before the DevKit) move into appsettings.json, with their secrets protected again.
/// </summary>
public static class UpdateSettingsSchema
{
    private const string LegacySettingsFile = "Settings.json";

    /// <summary>
    /// Migrates once: the legacy file is renamed to Settings.json.backup after a successful save.
    /// </summary>
    public static async Task UpdateToSettingsSchemaVersionAsync(WebApplication app)
    {
        var legacyPath = Path.Combine(app.Environment.ContentRootPath, LegacySettingsFile);
        // The legacy file's presence is the only marker that migration is still due. Once it is
        // renamed to .backup, every later start returns here.
        if (!File.Exists(legacyPath))
        {
            return;
        }

        var options = SettingsJsonSerializerOptions.JsonSerializerOptions;
        var legacy = System.Text.Json.JsonSerializer.Deserialize<SettingsModel21>(await File.ReadAllTextAsync(legacyPath), options)!;
        // The current settings are read from the file named by SettingFileName.Value in the
        // content root, with the same serializer options as the legacy file.
        var settingsRoot = System.Text.Json.JsonSerializer.Deserialize<SettingsRoot>(await File.ReadAllTextAsync(Path.Combine(app.Environment.ContentRootPath, SettingFileName.Value)), options)!;

        // Missing sections are created so the lists below have somewhere to go. Legacy entries are
        // appended after any connections already present, with no matching or merging.
        settingsRoot.Settings ??= new AgentSettingsModel();
        var monitoring = settingsRoot.Settings.Monitoring ??= new Monitoring();
        monitoring.Connections.AddRange(legacy.Connections.Select(c => Convert<SqlServerSettings>(c, c.ConnectionString, c.SqlStatements)));
        monitoring.AzureSqlDatabases.AddRange(legacy.AzureSqlDatabases.Select(c => Convert<AzureSqlDatabaseSettings>(c, c.ConnectionString, c.SqlStatements)));
        monitoring.PostgreSqlDatabases.AddRange(legacy.PostgreSqlDatabases.Select(c => Convert<PostgreSqlSettings>(c, c.ConnectionString, c.SqlStatements)));

        using (var scope = app.Services.CreateScope())
        {
            // The service is resolved from a scope created for this call, and the scope is
            // disposed once the save completes.
            await scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>().SaveAsync(settingsRoot);
        }

        // The rename happens only after the save returns. If saving throws, the legacy file stays
        // and the migration is tried again on the next start. The overwrite option replaces a
        // backup left by an earlier run.
        File.Move(legacyPath, legacyPath + ".backup", overwrite: true);
        app.Logger.LogInformation("Settings of {LegacyFile} migrated into {SettingsFile}", LegacySettingsFile, SettingFileName.Value);
    }

    /// <summary>
    /// Decrypts a value protected by the legacy agent (DPAPI, current user); null when it cannot be
    /// decrypted here.
    /// </summary>
    public static string? DecryptOldString(string encryptedString)
    {
        if (string.IsNullOrEmpty(encryptedString))
        {
            return encryptedString;
        }

        try
        {
            // The raw value is wrapped as the Protected member of a JSON object so that
            // ProtectedStringConverter can read it as a ProtectedString, whose Value holds the
            // decrypted text.
            return JsonConvert.DeserializeObject<Libraries.Models.Generic.Base.Data.ProtectedString>(
                JsonConvert.SerializeObject(new { Protected = encryptedString }), new ProtectedStringConverter())?.Value;
        }
        catch (Exception ex) when (ex is PlatformNotSupportedException or FormatException or System.Security.Cryptography.CryptographicException)
        {
            // Only these three exception types become null; any other error from the converter
            // reaches the caller.
            return null;
        }
    }

    /// <summary>
    /// Same-named properties carry over; the protected connection string and the statements, whose
    /// single command became a list of monitoring statements, are converted here.
    /// </summary>
    private static T Convert<T>(object legacy, JsonElement connectionString, List<SqlStatement21> statements) where T : ConnectionBase
    {
        // Serializing as object uses the runtime type, so every public property of the legacy
        // connection lands in the node, written with default serializer options.
        var node = System.Text.Json.JsonSerializer.SerializeToNode(legacy)!.AsObject();
        node.Remove(nameof(ConnectionBase.ConnectionString));
        // Both properties are removed before deserializing because their legacy shapes differ from
        // the target's properties; they are rebuilt below.
        node.Remove(nameof(ConnectionBase.SqlStatements));

        // Properties whose names match those of T are filled from the node, and names that T lacks
        // are ignored under the default options.
        var connection = node.Deserialize<T>()!;
        connection.ConnectionString = AgentHelper.ConvertLegacyProtectedString(connectionString);
        // Each legacy statement becomes one SqlStatement. Its single command turns into a one-item
        // MonitoringStatements list that reuses its Enabled, DisplayName and Description. For
        // example, two legacy statements give two statements with one monitoring statement each.
        // The action scripts are copied field by field.
        connection.SqlStatements = statements.Select(s => new SqlStatement
        {
            Enabled = s.Enabled,
            DisplayName = s.DisplayName,
            Description = s.Description,
            EnableImpersonation = s.EnableImpersonation,
            UserName = s.UserName,
            ConnectionString = AgentHelper.ConvertLegacyProtectedString(s.ConnectionString),
            Password = AgentHelper.ConvertLegacyProtectedString(s.Password),
            MonitoringStatements = [new SqlMonitoringStatement { Enabled = s.Enabled, DisplayName = s.DisplayName, Description = s.Description, CommandType = s.CommandType, ExecuteCommand = s.ExecuteCommand }],
            SqlScripts = s.SqlScripts.Select(a => new SqlActionScript { Visible = a.Visible, DisplayName = a.DisplayName, Description = a.Description, ExecuteCommand = a.ExecuteCommand, CommandType = a.CommandType }).ToList()
        }).ToList();
        return connection;
    }
}
