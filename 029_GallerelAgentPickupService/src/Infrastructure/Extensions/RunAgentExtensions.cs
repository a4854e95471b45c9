/*
 * Starts the agent host after bringing Settings.json up to the current schema. RunAgent reads the
 * file, migrates it through RefreshToLatestVersion, saves it, writes README.txt with the service
 * URL, runs a health check and only then runs the host. RefreshToLatestVersion is a chain of
 * version tests where each step sets the next version, so an older file passes through every later
 * step in order within one call. Some steps reparse the raw file text with Newtonsoft to read
 * values by their old property names. The private helpers copy those raw values onto the typed
 * configuration lists by array position.
 */
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using Gallerel.Agent.Core.Abstractions;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Infrastructure.HealthChecks;

namespace Gallerel.Agent.PickupService.Infrastructure.Extensions;

public static class RunAgentExtensions {
    /// <summary>
    /// Data behind README.txt: descriptive agent fields plus one entry per API connection, filled
    /// by GenerateModel and printed by GenerateTextFileContent.
    /// </summary>
    private class SourceInformationModel {
        public string AgentType { get; set; }
        public string MachineName { get; set; }
        public string LastStarted { get; set; }
        public string Folder { get; set; }
        public string Environment { get; set; }
        public bool DebugFlag { get; set; }
        public string Version { get; set; }

        public List<SourceInformationConnection> Connections { get; set; }

        /// <summary>
        /// Starts with an empty list so GenerateModel can add connections without a null check.
        /// </summary>
        public SourceInformationModel() {
            Connections = new List<SourceInformationConnection>();
        }
    }

    /// <summary>
    /// Source information connection
    /// </summary>
    private class SourceInformationConnection {
        /// <summary>
        /// Gets or sets the name of the connection
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the URI of the connection
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// Gets or sets the X-API-KEY of the connection
        /// </summary>
        public string XApiKey { get; set; }

        /// <summary>
        /// Gets or sets the description of the connection
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the polling interval in seconds (for agents that poll)
        /// </summary>
        public int? PollingInterval { get; set; }

        /// <summary>
        /// Generates a quick add JSON string using all available fields.
        /// </summary>
        /// <returns>A JSON string representing the artifact.</returns>
        public string GenerateQuickAdd() {
            // Newtonsoft serializes every public property with default settings, so the output
            // includes Name, Uri, XApiKey, Description and PollingInterval, and a null Description
            // appears as null.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        [Serializable]
        private class Artifact {
            public string Name { get; set; }
            public string Uri { get; set; }
            public string XApiKey { get; set; }
        }
    }

    /// <summary>
    /// Assigned at the start of RunAgent; the null-forgiving initializer only silences the nullable
    /// warning, so logging through it before that assignment would dereference null.
    /// </summary>
    private static ILogger<Program> logger = null!;

    /// <summary>
    ///     Startup the pickup service.
    /// </summary>
    public static async Task RunAgent(this IHost host) {
        logger = host.Services.GetRequiredService<ILogger<Program>>();

        var env = host.Services.GetRequiredService<IWebHostEnvironment>();
        var configuration = host.Services.GetRequiredService<IConfiguration>();

        // Get the path to the Settings.json file
        var settingsFilePath = Path.Combine(env.ContentRootPath, "Settings.json");

        var saveService = host.Services.GetRequiredService<ISaveSettingsService<SettingsModel>>();

        // A missing Settings.json stops startup here: the error is logged and a
        // FileNotFoundException leaves RunAgent, so the host never runs.
        if (!File.Exists(settingsFilePath)) {
            logger.LogError("Settings.json file not found at {settingsFilePath}", settingsFilePath);
            throw new FileNotFoundException("Settings.json file not found", settingsFilePath);
        }

        // Any failure inside this block, from reading and migrating through the README write and
        // the health check, is logged and rethrown, so the host is not started.
        try {
            // Read the existing configuration file
            var settingsFileContent = await File.ReadAllTextAsync(settingsFilePath);

            // If the text contains "AgentSettings" anywhere, the settings come from the options
            // bound through configuration; otherwise the whole file is deserialized as a
            // SettingsModel. The test is a plain substring match, so that word inside any value
            // also selects the options path.
            var settingsModel = !settingsFileContent.Contains("AgentSettings")
                ? JsonSerializer.Deserialize<SettingsModel>(settingsFileContent)
                : host.Services.GetRequiredService<IOptions<SettingsModel>>().Value;

            // Deserializing a file holding only the JSON literal null gives null; this turns that
            // case into an ArgumentNullException, which the catch below logs and rethrows.
            ArgumentNullException.ThrowIfNull(settingsModel);

            // Migrate onwards
            settingsModel = RefreshToLatestVersion(settingsModel, settingsFileContent);

            // Logged on every start, whether or not any migration step actually ran.
            logger.LogInformation("Settings file updated to latest version");

            // Save the updated configuration file
            saveService.SaveAsync(settingsModel, settingsFilePath).GetAwaiter().GetResult();

            // Directory of the running assembly; README.txt is written here, not to the content
            // root where Settings.json is read from.
            var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The null-conditional chain leaves version null if any part is missing, and the
            // README then shows an empty value for it.
            var version = Assembly.GetExecutingAssembly()?.GetName()?.Version?.ToString();


            // Update readme.txt file based on Version
            // Read from appsettins.json where to run this. Kestrel URL or HttpSys
            var useHttpSys = configuration.GetValue<bool>("UseHttpSys") && RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

            // Kept only when HttpSys is chosen, which needs both the UseHttpSys flag and Windows;
            // otherwise the Kestrel endpoint URL from configuration replaces it and may be null.
            var hostUrl = "http://localhost:8000/";

            if (!useHttpSys) {
                hostUrl = configuration.GetValue<string>("Kestrel:Endpoints:Http:Url");
            }

            var pathBase = configuration.GetValue<string>("PathBase");

            var url = hostUrl?.TrimEnd('/') + pathBase;

            // One connection, keyed by the URL, with a placeholder where a key would go;
            // GenerateModel turns each entry into one README connection.
            var dictionary = new Dictionary<string, string> {
                { url, "REPLACE-WITH-API-KEY" }
            };

            var sim = GenerateModel("Pickup Service", version, settingsModel.Environment, settingsModel.Debug, path, dictionary);

            var stringBuilder = GenerateTextFileContent(sim);
            // README.txt is overwritten on every start.
            await File.WriteAllTextAsync(Path.Combine(path, "README.txt"), stringBuilder);

            // Do a quick check if the health check is working, we need to wait for the pickup service to start
            await ApplicationHealthCheck.CheckPickupServiceHealthAsync(host.Services);
        } catch (Exception ex) {
            logger.LogError(ex, "Failed to update the settings file to the latest version");
            throw;
        }

        // Run the host.
        await host.RunAsync();
    }

    /// <summary>
    ///     Refresh the configuration files to the latest version.
    /// </summary>
    /// <param name="settingsModel"></param>
    /// <param name="textFile"></param>
    /// <returns>The updated settings model</returns>
    public static SettingsModel RefreshToLatestVersion(SettingsModel settingsModel,
        string textFile) {
        #region null-checks

        // Every missing list is replaced by an empty one, so the foreach loops below can enumerate
        // each list without null checks.
        settingsModel.Folders ??= [];
        settingsModel.ActiveMQs ??= [];
        settingsModel.AMQPs ??= [];
        settingsModel.ServiceBusQueues ??= [];
        settingsModel.PostgreSQLs ??= [];
        settingsModel.EventHubs ??= [];
        settingsModel.AnypointMQs ??= [];
        settingsModel.SqlServers ??= [];
        settingsModel.BlobContainers ??= [];

        #endregion

        // Blocks are tested top to bottom and each sets the next version, so a file at 2.0 passes
        // through every block up to 3.9 in one call. A version outside this chain, such as one
        // above 3.9, matches no block and keeps its number.
        if (settingsModel.Version == "2.0") {
            settingsModel.Version = "2.1";

            if (settingsModel.ActiveMQs != null) {
                #region 2.0 -> 2.1 ActiveMQ

                // Position of the current typed entry, so the raw ActiveMQs element at the same
                // position can supply its Host and Port.
                var amqIndex = 0;

                foreach (var config in settingsModel.ActiveMQs) {
                    if (string.IsNullOrWhiteSpace(config.ConnectionString)) {
#pragma warning disable S4159
                        // The raw text is reparsed for each entry that lacks a connection string,
                        // because Host and Port are read from the file text rather than from the
                        // typed model.
                        var jsonObject = JObject.Parse(textFile);
#pragma warning restore S4159

                        var i = 0;

                        foreach (var x in jsonObject["ActiveMQs"]) {
                            var host = (string)x["Host"];
                            var port = (string)x["Port"];

                            if (i == amqIndex) {
                                settingsModel.ActiveMQs[i].ConnectionString = "tcp://" + host + ":" + port;
                            }

                            i++;
                        }
                    }

                    amqIndex++;
                }

                #endregion
            }
        }

        // Versions 2.1 through 2.5 need no data change; these steps only advance the version
        // string.
        if (settingsModel.Version == "2.1") {
            settingsModel.Version = "2.2";
        }

        if (settingsModel.Version == "2.2") {
            settingsModel.Version = "2.3";
        }

        if (settingsModel.Version == "2.3") {
            settingsModel.Version = "2.4";
        }

        if (settingsModel.Version == "2.4") {
            settingsModel.Version = "2.5";
        }

        if (settingsModel.Version == "2.5") {
            settingsModel.Version = "2.6";
        }

        // Set AMQ ActiveConsumers to 1 as standard
        foreach (var configuration in settingsModel.ActiveMQs) {
            // Runs on every start whatever the version: ActiveConsumers is clamped to the range 1
            // to 16, e.g. 0 or -3 become 1 and 20 becomes 16.
            if (configuration.ActiveConsumers <= 0) {
                configuration.ActiveConsumers = 1;
            }

            if (configuration.ActiveConsumers > 16) {
                configuration.ActiveConsumers = 16;
            }
        }

        if (settingsModel.Version == "2.6") {
            // Set default for the RedirectLink setting
            foreach (var configuration in settingsModel.EventHubs) {
                // Turns redirect on for every Event Hub entry, overwriting any value already in
                // the file.
                configuration.EnableAmqpLinkRedirect = true;
            }

            settingsModel.Version = "2.7";
        }

        if (settingsModel.Version == "2.7") {
            // UseImConfig and ImConfigConnectionString are read from the raw text by array
            // position; i restarts at 0 for each list because each list maps to its own raw array.
            var jsonObject = JObject.Parse(textFile);
            var i = 0;

            //Folders
            foreach (var configuration in settingsModel.Folders) {
                // The helper returns i + 1, which keeps i equal to the next entry's index in the
                // raw array.
                i = UpdateConfigurationToNewDatabaseNameStandard(jsonObject, i, "Folders", configuration);
            }

            i = 0;

            //ActiveMQ
            foreach (var configuration in settingsModel.ActiveMQs) {
                i = UpdateConfigurationToNewDatabaseNameStandard(jsonObject, i, "ActiveMQs", configuration);
            }

            i = 0;

            //ServiceBusQueues
            foreach (var configuration in settingsModel.ServiceBusQueues) {
                i = UpdateConfigurationToNewDatabaseNameStandard(jsonObject, i, "ServiceBusQueues", configuration);
            }

            settingsModel.Version = "3.0";
        }

        if (settingsModel.Version == "3.0") {
            settingsModel.Version = "3.1";
        }

        if (settingsModel.Version == "3.1") {
            settingsModel.Version = "3.2";
        }

        if (settingsModel.Version == "3.2") {
            // Make sure there is no strings for web proxy
            foreach (var configuration in settingsModel.EventHubs) {
                if (string.IsNullOrWhiteSpace(configuration.WebProxy)) {
                    // Blank or whitespace-only proxy strings become null, so after this step
                    // WebProxy is either null or non-blank text.
                    configuration.WebProxy = null;
                }
            }

            settingsModel.Version = "3.3";
        }

        if (settingsModel.Version == "3.3") {
            // Set default for auth to "Standard"

            foreach (var anypointMqSourceConfiguration in settingsModel.AnypointMQs) {
                // Null entries are skipped; every other entry has connected-app auth turned off
                // and its client id and secret cleared, replacing whatever the file held.
                if (anypointMqSourceConfiguration != null) {
                    anypointMqSourceConfiguration.UseConnectedApp = false;
                    anypointMqSourceConfiguration.ClientId = "";
                    anypointMqSourceConfiguration.ClientSecret = "";
                }
            }

            settingsModel.Version = "3.4";
        }

        if (settingsModel.Version == "3.4") {
            // Set default for auth to base one IsEuPanel and use that to create BaseUri
            foreach (var anypointMqSourceConfiguration in settingsModel.AnypointMQs) {
                if (anypointMqSourceConfiguration != null) {
                    // Every non-null entry gets IsEuPanel set to false, whatever the file held.
                    anypointMqSourceConfiguration.IsEuPanel = false;
                }
            }

            settingsModel.Version = "3.5";
        }

        if (settingsModel.Version == "3.5") {
            // No data change for 3.5; only the version string advances.
            settingsModel.Version = "3.6";
        }

        if (settingsModel.Version == "3.6") {
            // Each ProcessLogApis call moves the old string LogAPI value of raw element n onto
            // typed entry n as a new LogApi object that has only its base URL set.
            var jsonObject = JObject.Parse(textFile);

            // AnypointMQs
            ProcessLogApis(jsonObject["AnypointMQs"],
                settingsModel.AnypointMQs);

            // ActiveMQs
            ProcessLogApis(jsonObject["ActiveMQs"],
                settingsModel.ActiveMQs);

            // AMQPs
            ProcessLogApis(jsonObject["AMQPs"],
                settingsModel.AMQPs);

            // AzureStorageBlobs
            ProcessLogApis(jsonObject["BlobContainers"],
                settingsModel.BlobContainers);

            // EventHubs
            ProcessLogApis(jsonObject["EventHubs"],
                settingsModel.EventHubs);

            // Folders
            ProcessLogApis(jsonObject["Folders"],
                settingsModel.Folders);

            // PostgreSQLs
            ProcessLogApis(jsonObject["PostgreSQLs"],
                settingsModel.PostgreSQLs);

            // ServiceBusQueues
            ProcessLogApis(jsonObject["ServiceBusQueues"],
                settingsModel.ServiceBusQueues);

            // SqlServers
            ProcessLogApis(jsonObject["SqlServers"],
                settingsModel.SqlServers);

            settingsModel.Version = "3.7";
        }

        if (settingsModel.Version == "3.7") {
            foreach (var eventHubConfiguration in settingsModel.EventHubs) {
                // Resets every credential field on each Event Hub entry, discarding any values
                // already present in the file.
                eventHubConfiguration.ClientSecretCredential = false;
                eventHubConfiguration.ClientId = "";
                eventHubConfiguration.ClientSecret = "";
                eventHubConfiguration.EventHubFullyQualifiedNamespace = "";
                eventHubConfiguration.BlobContainerUri = "";
                eventHubConfiguration.TenantId = "";
            }

            settingsModel.Version = "3.8";
        }

        if (settingsModel.Version == "3.8") {
            // All nine source lists are gathered as LogSourceConfig so one nested loop can assign
            // ids across every source type.
            var enumerableList = new List<IEnumerable<LogSourceConfig>>();

            enumerableList.Add(settingsModel.EventHubs);
            enumerableList.Add(settingsModel.BlobContainers);
            enumerableList.Add(settingsModel.Folders);
            enumerableList.Add(settingsModel.ActiveMQs);
            enumerableList.Add(settingsModel.ServiceBusQueues);
            enumerableList.Add(settingsModel.SqlServers);
            enumerableList.Add(settingsModel.PostgreSQLs);
            enumerableList.Add(settingsModel.AMQPs);
            enumerableList.Add(settingsModel.AnypointMQs);

            foreach (var enumerable in enumerableList)
                foreach (var eventHubConfiguration in enumerable) {
                    // Each entry gets a fresh random Guid. This happens only on the 3.8 step, so
                    // once the migrated file is saved at 3.9, later starts keep the same ids.
                    eventHubConfiguration.SourceConfigId = Guid.NewGuid();
                }

            // Set a new standard to have 2000 items in a batch
            settingsModel.MaxBatchSize = 2000;

            settingsModel.Version = "3.9";
        }

        // Filled on every start when empty, independent of the version chain.
        if (string.IsNullOrWhiteSpace(settingsModel.CultureInfo)) {
            settingsModel.CultureInfo = "sv-SE";
        }

        // The same instance that was passed in, changed in place.
        return settingsModel;
    }

    /// <summary>
    /// Pairs raw JSON array elements with typed configurations by position, so the LogAPI string of
    /// raw element n becomes the base URL of typed entry n. Returns early when the raw array is
    /// missing or the typed list is null or empty.
    /// </summary>
    private static void ProcessLogApis(JToken mqToken, IEnumerable<LogSourceConfig> mqConfigurations) {
        if (mqToken == null || mqConfigurations == null || !mqConfigurations.Any()) {
            return;
        }

        var index = 0;

        foreach (var jToken in mqToken) {
            // The cast yields null when the element has no LogAPI, and the matching entry still
            // gets a LogApi, with a null base URL.
            var logApi = (string)jToken["LogAPI"];
            var configIndex = 0;

            foreach (var jConfig in mqConfigurations) {
                // The inner loop rescans the typed list from the start for each raw element and
                // acts only at the matching position. Raw elements beyond the typed list's length
                // change nothing, and a null typed entry is skipped at its position.
                if (configIndex++ == index && jConfig != null) {
                    // Any existing LogAPI object is replaced, and its protection and token fields
                    // are reset to empty or false.
                    jConfig.LogAPI = new LogApi {
                        LogApiBaseUrl = logApi
                    };

                    jConfig.LogAPI.Scope = string.Empty;
                    jConfig.LogAPI.LogApiIsProtected = false;
                    jConfig.LogAPI.IdpTokenEndpoint = string.Empty;
                    jConfig.LogAPI.ClientId = string.Empty;
                    jConfig.LogAPI.ClientSecret = string.Empty;
                }
            }

            index++;
        }
    }

    /// <summary>
    /// Copies UseImConfig and ImConfigConnectionString from raw element i of the named array onto
    /// the configuration, then returns i + 1 for the caller's next entry.
    /// </summary>
    private static int UpdateConfigurationToNewDatabaseNameStandard(JObject o, int i,
        string name, LogSourceConfig configuration) {
        #region Folders

        // The null-conditional lookup gives null when the named array or the property is absent,
        // and the type check then skips absent or wrongly typed values, leaving the
        // configuration's current value.
        var useConfig = o[name]?[i]?["UseImConfig"];

        if (useConfig != null && useConfig.Type == JTokenType.Boolean) {
            configuration.UseConfigurationDatabase = (bool)useConfig;
        }

        var makeConfig = o[name]?[i]?["ImConfigConnectionString"];

        if (makeConfig != null && makeConfig.Type == JTokenType.String) {
            configuration.ConfigurationDatabaseConnectionString = (string)makeConfig;
        }

        // Incremented even when nothing was copied, so the index stays in step with the caller's
        // foreach.
        i++;

        #endregion

        return i;
    }


    /// <summary>
    /// Generates a source information model based on the given parameters.
    /// </summary>
    /// <param name="agentType">The type of the agent.</param>
    /// <param name="version">The version of the agent.</param>
    /// <param name="environment"></param>
    /// <param name="debugFlag">The debug flag.</param>
    /// <param name="path">The path.</param>
    /// <param name="connections">The URIs.</param>
    /// <returns>The generated source information model.</returns>
    private static SourceInformationModel GenerateModel(
        string agentType,
        string version,
        string environment,
        bool debugFlag,
        string path,
        Dictionary<string, string> connections) {
        // LastStarted uses the local clock but invariant-culture formatting, so the README shows
        // the same date format whatever the machine locale.
        var sim = new SourceInformationModel {
            AgentType = agentType,
            MachineName = Environment.MachineName,
            LastStarted = DateTime.Now.ToString(CultureInfo.InvariantCulture),
            Folder = path,
            Environment = environment,
            DebugFlag = debugFlag,
            Version = version
        };

        // One connection per dictionary entry: the key becomes Uri and the value becomes XApiKey,
        // Name joins the agent type and the machine name, and PollingInterval is fixed at 60.
        foreach (var keyValuePair in connections) {
            var sourceInformationConnection =
                new SourceInformationConnection {
                    Name = agentType + " on " + Environment.MachineName,
                    PollingInterval = 60,
                    Uri = keyValuePair.Key,
                    XApiKey = keyValuePair.Value
                };


            sim.Connections.Add(sourceInformationConnection);
        }

        return sim;
    }

    /// <summary>
    /// Builds the README text: a header block of padded fields, one numbered section per connection
    /// that includes its quick-add JSON, then fixed instructions.
    /// </summary>
    private static string GenerateTextFileContent(SourceInformationModel sim) {
        var stringBuilder = new System.Text.StringBuilder();

        stringBuilder.AppendLine("# This file is auto generated on startup");
        // Header fields use a 20-column title area and wrap their values in single quotes;
        // connection fields below use 21 and no quotes.
        stringBuilder.AppendLine(PadString("Agent Type", sim.AgentType, 20, "'"));
        stringBuilder.AppendLine(PadString("Machine Name", sim.MachineName, 20, "'"));
        stringBuilder.AppendLine(PadString("Last Started", sim.LastStarted, 20, "'"));
        stringBuilder.AppendLine(PadString("Folder", sim.Folder, 20, "'"));
        stringBuilder.AppendLine(PadString("Environment", sim.Environment, 20, "'"));
        stringBuilder.AppendLine(PadString("Debug flag", sim.DebugFlag.ToString(), 20, "'"));
        stringBuilder.AppendLine(PadString("Version", sim.Version, 20, "'"));

        var t = 1;

        foreach (var connection in sim.Connections) {
            stringBuilder.AppendLine();
            // Connections are numbered from 1 in list order.
            stringBuilder.AppendLine($"-- API Connection: #{t++} --");
            stringBuilder.AppendLine(PadString("Service URI", connection.Uri, 21, ""));
            stringBuilder.AppendLine(PadString("Authentication Key", connection.XApiKey, 21, ""));
            // Serializes the whole connection, giving the same text GenerateQuickAdd would return.
            stringBuilder.AppendLine(PadString("Quick Add", Newtonsoft.Json.JsonConvert.SerializeObject(connection), 21, ""));
        }

        stringBuilder.AppendLine();
        stringBuilder.Append("\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n" +
                             "# In order to use this agent from Gallerel Web Client you must create a Monitor Agent Configuration that points to one of the API Connections listed above:\r\n" +
                             "1. Add/Modify a Monitoring Agent Configuration: https://docs.vendor.example/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/2.%20Monitor%20Agents/Features/Add%20or%20manage%20Monitor%20Agent\r\n" +
                             "    1.1 Use the Quick Add information to get you started with ease\r\n" +
                             "2.  Enter a polling interval for this source. A short poll interval might affect performance, tune this setting according to your needs and resources.\r\n" +
                             "3.  Save\r\n" +
                             "4. Use Remote Configuration to configure the Agent: https://docs.vendor.example/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/2.%20Monitor%20Agents/Features/How%20do%20I%20configure%20a%20Monitor%20Agent\r\n" +
                             "5. Create Monitor Views for your business/stakeholders: https://docs.vendor.example/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/1.%20Monitor%20Views/Features/Add%20or%20manage%20Monitor%20View\r\n" +
                             "6. Stay secure and efficient, make sure to update the Agent from time to time\r\n" +
                             "\r\n" +
                             "\r\n" +
                             "Send feedback and bug reports to:\r\n" +
                             "support@vendor.example");
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Writes "title: ", then spaceLength minus the title length in spaces, then the value wrapped
    /// in fnuttValue on both sides; e.g. ("Version", "3.9", 20, "'") gives "Version: " followed by
    /// 13 spaces and "'3.9'". A title must be no longer than spaceLength, because a negative count
    /// makes the string constructor throw.
    /// </summary>
    private static string PadString(string title, string value, int spaceLength, string fnuttValue = "") => string.Format("{0}: {1}{2}{3}{2}", title, new string(' ', spaceLength - title.Length), fnuttValue, value);
}
