/*
 * Builds the JSON form description that the portal renders to edit the agent's settings remotely.
 * GetSchema puts every tab into one tab container and uses the Connections helper for the three
 * database tabs, so they share the same repeated fields. It then serializes that container
 * together with the option lists of the private Values class. Each property path names the
 * settings property that a field edits.
 */
using Newtonsoft.Json;
using Gallerel.Agent.Database.Settings.Database;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;

namespace Gallerel.Agent.Database.Services;

/// <summary>
/// The form schema the portal uses to edit this agent's settings remotely: one tab per database
/// type (a repeat over its connections), the general settings and AI diagnostics.
/// </summary>
public class RemoteConfigJsonService : IRemoteConfigJsonService
{
    public string GetSchema()
    {
        var tabs = new SchemaContainers(ContainerType.tab);
        // The three database tabs differ only in the path of the list they edit, their label, and
        // the sample connection string prefilled in new entries.
        tabs.AddSchemaInContainer("tabSqlServer", "SQL Server", [Connections("Settings.Monitoring.Connections", "SQL Server connections", "Data Source=127.0.0.1;Initial Catalog=msdb;Integrated Security=True;TrustServerCertificate=True")]);
        tabs.AddSchemaInContainer("tabAzureSql", "Azure SQL", [Connections("Settings.Monitoring.AzureSqlDatabases", "Azure SQL databases", "Server=tcp:127.0.0.1,1433;Database=db;User ID=user;Password=password")]);
        tabs.AddSchemaInContainer("tabPostgreSql", "PostgreSQL", [Connections("Settings.Monitoring.PostgreSqlDatabases", "PostgreSQL databases", "Host=127.0.0.1;Port=5432;Database=postgres;Username=user;Password=password")]);
        tabs.AddSchemaInContainer("tabSettings", "Settings",
        [
            new SchemaInput("Environment", FieldType.text, "Environment", "Development, Test, Staging or Production"),
            new SchemaInput("Settings.Monitoring.IntervalInSeconds", FieldType.number, "Interval (seconds)", "Seconds between two checks of every connection")
        ]);
        // The AI diagnostics tab takes both its label and its fields from
        // AiDiagnosticsSchemaBuilder rather than defining them here.
        tabs.AddSchemaInContainer("tabAIDiagnostics", AiDiagnosticsSchemaBuilder.GetTabLabel(), AiDiagnosticsSchemaBuilder.GetSchema());

        // The schema array holds the single tab container, so the tabs appear in the order they
        // were added above. The values member carries the option lists of Values alongside it.
        return JsonConvert.SerializeObject(new AutoFieldsContainer { values = new Values(), schema = [tabs] });
    }

    /// <summary>
    /// A repeat lets the user add any number of entries to the list at the given path, and each
    /// entry gets the four fields below. The last argument is the starting value of a new entry:
    /// enabled, an empty name and description, the given connection string, and an empty statement
    /// list that the form shows no field for.
    /// </summary>
    private static SchemaRepeat Connections(string property, string label, string connectionString) =>
        new(property, label, "Each entry is monitored with its own connection string (stored encrypted).",
        [
            new SchemaCheckbox("Enabled", "Enabled", "Monitor this connection"),
            new SchemaInput("Name", FieldType.text, "Name", "Application name the resources are reported under"),
            new SchemaInput("Description", FieldType.textarea, "Description", "Description of the monitored database"),
            new SchemaInput("ConnectionString", FieldType.password, "Connection string", "Connection string to the database")
        ],
        new { Enabled = true, Name = string.Empty, Description = string.Empty, ConnectionString = connectionString, SqlStatements = new List<SqlStatement>() });

    /// <summary>
    /// Option lists keyed by the value stored in the settings and mapped to the text shown. The
    /// certificate key sizes are keyed by number rather than by text.
    /// </summary>
    private class Values : IValues
    {
        public Dictionary<string, string> AiProviders { get; } = new() { ["Azure"] = "Azure OpenAI", ["OpenAI"] = "OpenAI.com", ["Ollama"] = "Ollama (Local)" };

        public Dictionary<string, string> LogLevels { get; } = new() { ["Debug"] = "Debug", ["Information"] = "Information", ["Warning"] = "Warning", ["Error"] = "Error" };

        public Dictionary<string, string> EncryptionAlgorithmList { get; } = new() { ["AES256-RSA-OAEP"] = "AES256-RSA-OAEP" };

        public Dictionary<string, string> CertificateStoreList { get; } = new() { ["My"] = "My" };

        public Dictionary<int, string> CertificateKeySizeList { get; } = new() { [2048] = "2048", [4096] = "4096" };
    }
}
