/*
 * Builds the JSON form description for this agent's remote settings. GetSchema fills one tab
 * container with three tabs, then serializes it with Newtonsoft.Json inside an AutoFieldsContainer
 * whose values object carries the fixed option lists of Values. The dotted field keys name
 * settings paths, so fields edited here are what BoomiApiService later reads, such as
 * Monitoring.ApiUri in GetBaseUri.
 */
using Newtonsoft.Json;

using Gallerel.Agent.Boomi.Settings.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;

namespace Gallerel.Agent.Boomi.Services;

/// <summary>
/// The form schema the portal uses to edit this agent's settings remotely: the Boomi accounts (a
/// repeat), the general settings and AI diagnostics.
/// </summary>
public class RemoteConfigJsonService : IRemoteConfigJsonService
{
    /// <summary>
    /// A new schema is built on each call; nothing is cached and no input changes the output.
    /// </summary>
    public string GetSchema()
    {
        // With ContainerType.tab, each AddSchemaInContainer call below becomes its own tab, in
        // call order: accounts, settings, AI diagnostics.
        var tabs = new SchemaContainers(ContainerType.tab);
        // Inside the repeat the keys are bare member names of one account, relative to
        // Settings.Monitoring.Accounts. MaxLookbackTime sets the day window
        // GetErrorLogFromLogAPIAsync searches for failures. CertificateWarningDays joins the
        // per-certificate WarningDays in the Max that GetDeployedExpiredCertificatesAsync sends as
        // expirationBoundary, so 30 with no larger per-certificate value queries up to 30.
        tabs.AddSchemaInContainer("tabAccounts", "Boomi accounts",
        [
            new SchemaRepeat("Settings.Monitoring.Accounts", "Accounts", "Each account is read from the AtomSphere platform API with its own credentials (stored encrypted).",
            [
                new SchemaCheckbox("Enabled", "Enabled", "Monitor this account"),
                new SchemaInput("Name", FieldType.text, "Name", "Application name the account's resources are reported under"),
                new SchemaInput("AccountId", FieldType.text, "Account ID", "The Boomi account ID"),
                new SchemaInput("Username", FieldType.text, "User name", "User name, or the token's user"),
                new SchemaInput("PasswordToken", FieldType.password, "Password or token", "Password, or API token when token authentication is used"),
                new SchemaCheckbox("UseTokenAuthentication", "Token authentication", "Sign in with an API token"),
                new SchemaInput("MaxLookbackTime", FieldType.number, "Lookback (days)", "Days of execution records read"),
                new SchemaInput("WarningTimeSpan", FieldType.text, "Warning after", "Running time (hh:mm:ss) after which an execution is a warning"),
                new SchemaInput("ErrorTimeSpan", FieldType.text, "Error after", "Running time (hh:mm:ss) after which an execution is an error"),
                new SchemaInput("CertificateWarningDays", FieldType.number, "Certificate warning (days)", "Days before expiry a certificate is a warning"),
                new SchemaInput("CertificateErrorDays", FieldType.number, "Certificate error (days)", "Days before expiry a certificate is an error")
            ],
            new BoomiAccount())
        ]);
        // These keys are full paths; GetBaseUri uses its built-in address only when
        // Monitoring.ApiUri is null, not when it is empty.
        tabs.AddSchemaInContainer("tabSettings", "Settings",
        [
            new SchemaInput("Environment", FieldType.text, "Environment", "Development, Test, Staging or Production"),
            new SchemaInput("Settings.Monitoring.ApiUri", FieldType.text, "Platform API", "The AtomSphere platform API, https://api.boomi.com/api/rest/v1/"),
            new SchemaInput("Settings.Monitoring.GlobalRateOfApiRequests", FieldType.number, "Metadata interval (minutes)", "Minutes between two reads of atoms, environments, certificates and the account"),
            new SchemaInput("Settings.Monitoring.ExecutionRecordsRateOfApiRequests", FieldType.number, "Execution interval (minutes)", "Minutes between two reads of the execution records")
        ]);
        // Label and fields both come from AiDiagnosticsSchemaBuilder, so this tab shows whatever
        // that builder returns.
        tabs.AddSchemaInContainer("tabAIDiagnostics", AiDiagnosticsSchemaBuilder.GetTabLabel(), AiDiagnosticsSchemaBuilder.GetSchema());

        // The schema array holds the single tab container built above.
        return JsonConvert.SerializeObject(new AutoFieldsContainer { values = new Values(), schema = [tabs] });
    }

    /// <summary>
    /// Option lists serialized into the values object; each dictionary key is paired with the text
    /// given for it.
    /// </summary>
    private class Values : IValues
    {
        public Dictionary<string, string> AiProviders { get; } = new() { ["Azure"] = "Azure OpenAI", ["OpenAI"] = "OpenAI.com", ["Ollama"] = "Ollama (Local)" };

        public Dictionary<string, string> LogLevels { get; } = new() { ["Debug"] = "Debug", ["Information"] = "Information", ["Warning"] = "Warning", ["Error"] = "Error" };

        public Dictionary<string, string> EncryptionAlgorithmList { get; } = new() { ["AES256-RSA-OAEP"] = "AES256-RSA-OAEP" };

        public Dictionary<string, string> CertificateStoreList { get; } = new() { ["My"] = "My" };

        /// <summary>
        /// Newtonsoft.Json writes these int keys as the JSON property names "2048" and "4096".
        /// </summary>
        public Dictionary<int, string> CertificateKeySizeList { get; } = new() { [2048] = "2048", [4096] = "4096" };
    }
}
