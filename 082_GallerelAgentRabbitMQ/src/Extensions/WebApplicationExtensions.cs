using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Gallerel.Agent.RabbitMQ.Extensions;

/// <summary>
/// Startup helpers for the hosted web application.
/// </summary>
public static class WebApplicationExtensions
{
    /// <summary>
    /// Creates a ReadMe file when hosting in a Window Service app.
    /// </summary>
    /// <param name="host">The host.</param>
    /// <param name="pathBase">Path base.</param>
    /// <returns></returns>
    public static async Task CreateReadMeFileWhenHostingInAWindowsServiceAsync(
        this IHost host, string pathBase)
    {
        // No need to check if it's a Linux OS, as Linux doesn't use Windows Services where the Current Directory is "/System/32" (Windows!)
        if (pathBase is null) { return; }

        // Get the environment setting from the EnvironmentSettingsModel
        var environment = host.Services
            .GetRequiredService<IOptions<EnvironmentSettingsModel>>().Value.Environment;

        // Version comes from options; a null value prints as empty in the file.
        var version = host.Services
            .GetRequiredService<IOptions<VersionSettingsModel>>().Value.Version;

        // Get the IWebHostEnvironment to access contentRootPath
        var webHostEnvironment = host.Services
            .GetRequiredService<IWebHostEnvironment>();
        // The file goes to the content root, so the process needs write access there.
        var path = webHostEnvironment.ContentRootPath;

        // Add PathBase to URL in order to use from Gallerel Web Client, etc.
        const int port = 8000;
        // Port 8000 is fixed here and is not read from the host's bound addresses.
        var baseUrlPort = $"http://localhost:{port}";
        var connectionUrlPort = $"http://{Environment.MachineName}:{port}";
        // Placeholder text written into the file, not a real key.
        const string agentKey = "YOUR-AGENT-API-KEY";

        // Keys are URLs; if the machine name were "localhost" both URLs would match and the
        // initializer would throw on the duplicate key.
        var urlConnections = new Dictionary<string, string>
        {
            { baseUrlPort + pathBase, agentKey },
            { connectionUrlPort + pathBase, agentKey }
        };

        // The debug flag is always false for this file.
        var sourceInformationModel = GenerateModel("Gallerel.Agent.RabbitMQ", version, environment, false, path, urlConnections);

        // ########## Local ReadMe ##########

        // Call GenerateTextFileContent to create the text file content with updated URI and port
        var textFileContent = GenerateTextFileContent(sourceInformationModel);

        // Write the file to the content root path
        await File.WriteAllTextAsync(Path.Combine(path, "README.txt"), textFileContent);
    }

    /// <summary>
    /// Generates the model.
    /// </summary>
    /// <param name="agentType">Type of the agent.</param>
    /// <param name="version">The version.</param>
    /// <param name="environment">The environment.</param>
    /// <param name="path">The path.</param>
    /// <param name="connections">The connections.</param>
    /// <returns></returns>
    private static SourceInformationModel GenerateModel(string agentType, string version, string environment, bool debugFlag, string path, Dictionary<string, string> connections)
    {
        // LastStarted uses local time in invariant format, with no time zone.
        var sourceInformationModel = new SourceInformationModel
        {
            AgentType = agentType,
            MachineName = Environment.MachineName,
            LastStarted = DateTime.Now.ToString(CultureInfo.InvariantCulture),
            Folder = path,
            Environment = environment,
            DebugFlag = debugFlag,
            Version = version
        };

        // Populate connections manually
        foreach (var connection in connections)
        {
            // Every connection gets the same name and a 60 polling interval.
            var sourceInformationConnection = new SourceInformationConnection()
            {
                Name = agentType + " on " + Environment.MachineName,
                PollingInterval = 60,
                Uri = connection.Key,
                XApiKey = connection.Value
            };

            // Order follows dictionary enumeration, so the localhost URL is normally #1.
            sourceInformationModel.Connections.Add(sourceInformationConnection);
        }

        return sourceInformationModel;
    }

    /// <summary>
    /// Generates the text file content.
    /// </summary>
    /// <param name="sim">The source information model.</param>
    /// <returns></returns>
    private static string GenerateTextFileContent(SourceInformationModel sim)
    {
        // Header lines pad titles to 20 columns and quote values with a single quote; connection
        // lines use 21 columns and no quotes.
        var stringBuilder = new StringBuilder();

        stringBuilder.AppendLine("# This file is auto generated on startup");
        stringBuilder.AppendLine(PadString("Agent Type", sim.AgentType, 20, "'"));
        stringBuilder.AppendLine(PadString("Machine Name", sim.MachineName, 20, "'"));
        stringBuilder.AppendLine(PadString("Last Started", sim.LastStarted, 20, "'"));
        stringBuilder.AppendLine(PadString("Folder", sim.Folder, 20, "'"));
        stringBuilder.AppendLine(PadString("Environment", sim.Environment, 20, "'"));
        stringBuilder.AppendLine(PadString("Version", sim.Version, 20, "'"));

        var connectionCounter = 1;

        foreach (var sourceInformationConnection in sim.Connections)
        {
            stringBuilder.AppendLine();
            // Connections are numbered from 1.
            stringBuilder.AppendLine($"-- API Connection: #{connectionCounter++} --");
            stringBuilder.AppendLine(PadString("Service URI", sourceInformationConnection.Uri, 21));
            stringBuilder.AppendLine(PadString("Authentication Key", sourceInformationConnection.XApiKey, 21));
            // Quick Add is the whole connection serialized as JSON, including the key and a null
            // description.
            stringBuilder.AppendLine(PadString("Quick Add", JsonSerializer.Serialize(sourceInformationConnection), 21));
        }

        stringBuilder.AppendLine();

        // My testing shows issues with string arrays in C# => reverted to string builder:
        stringBuilder.Append("""











        # In order to use this agent from Gallerel Web Client you must create a Monitor Agent Configuration that points to one of the API Connections listed above:
        1. Add/Modify a Monitoring Agent Configuration: https://docs.example/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/2.%20Monitor%20Agents/Features/Add%20or%20manage%20Monitor%20Agent
            1.1 Use the Quick Add information to get you started with ease
        2.  Enter a polling interval for this source. A short poll interval might affect performance, tune this setting according to your needs and resources.
        3.  Save
        4. Use Remote Configuration to configure the Agent: https://docs.example/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/2.%20Monitor%20Agents/Features/How%20do%20I%20configure%20a%20Monitor%20Agent
        5. Create Monitor Views for your business/stakeholders: https://docs.example/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/1.%20Monitor%20Views/Features/Add%20or%20manage%20Monitor%20View
        6. Stay secure and efficient, make sure to update the Agent from time to time


        Send feedback and bug reports to:
        support@vendor.example
        """);

        // The fixed footer follows the connection blocks.
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Returns a string padded with right-aligned count of spaces.
    /// </summary>
    private static string PadString(string title, string value, int spaceLength, string fnuttValue = "")
    {
        // A title longer than spaceLength makes the count negative and new string throws; with
        // "Agent Type" and 20, 10 spaces are added, giving "Agent Type:" then the spaces and
        // 'value'.
        return string.Format("{0}: {1}{2}{3}{2}", title, new string(' ', spaceLength - title.Length),
            fnuttValue, value ?? string.Empty);
    }

    /// <summary>
    /// A simple model to send to Gallerel when using this Agent. "XApiKey" is also seen as a password and is protected in Gallerel.
    /// </summary>
    private class SourceInformationModel
    {
        /// <summary>
        /// Gets or sets the type of the agent.
        /// </summary>
        public required string AgentType { get; set; }

        /// <summary>
        /// Gets or sets the machine name.
        /// </summary>
        public required string MachineName { get; set; }

        /// <summary>
        /// Gets or sets the last started.
        /// </summary>
        public required string LastStarted { get; set; }

        /// <summary>
        /// Gets or sets the folder.
        /// </summary>
        public string Folder { get; set; }

        /// <summary>
        /// Gets or sets the environment.
        /// </summary>
        public required string Environment { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [debug flag].
        /// </summary>
        public bool DebugFlag { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// List of preconfigured connections to this Agent.
        /// </summary>
        public List<SourceInformationConnection> Connections { get; set; } = [];
    }

    /// <summary>
    /// One connection entry for the readme, serialized as-is for Quick Add.
    /// </summary>
    private class SourceInformationConnection
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public required string Name { get; set; }

        /// <summary>
        /// Gets or sets the URI.
        /// </summary>
        public required string Uri { get; set; }

        /// <summary>
        /// Gets or sets the X api key.
        /// </summary>
        public required string XApiKey { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the polling interval.
        /// </summary>
        public int? PollingInterval { get; set; }

        /// <summary>
        /// Same JSON as the Quick Add line.
        /// </summary>
        public string GenerateQuickAdd() => JsonSerializer.Serialize(this);
    }
}
