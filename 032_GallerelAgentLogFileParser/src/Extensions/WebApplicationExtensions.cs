/*
 * Writes a README.txt into the content root when the host runs under a path base. It gathers
 * environment and version settings, builds a model with two connection entries, one for localhost
 * and one for the machine name, and renders it as padded "Title: value" lines. Each connection is
 * followed by a JSON "Quick Add" line, and a fixed block of usage instructions comes last. The
 * private model classes exist only to shape this text and its JSON.
 */
namespace Gallerel.Agent.LogFileParser.Extensions;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

using Gallerel.Agent.LogFileParser.DataPipelines;
using Gallerel.Libraries.Agent.Settings;

// Helpers for Windows Service
public static class WebApplicationExtensions
{
    /// <summary>
    /// Overwrites any existing README.txt on each call; failures from File.WriteAllTextAsync
    /// propagate to the caller.
    /// </summary>
    public static async Task CreateReadMeFileWhenHostingInAWindowsServiceAsync(this IHost host, string? pathBase)
    {
        // A null path base means the README step is skipped entirely; an empty string still
        // produces a file.
        if (pathBase == null)
        {
            return;
        }

        var environmentSettingsModel = host.Services.GetRequiredService<IOptions<EnvironmentSettingsModel>>();
        var environment = environmentSettingsModel.Value.Environment;

        var versionSettingsModel = host.Services.GetRequiredService<IOptions<VersionSettingsModel>>();
        var version = versionSettingsModel.Value.Version;

        var env = host.Services.GetRequiredService<IWebHostEnvironment>();

        var contentRootPath = env.ContentRootPath;
        // Both connection URIs use port 8000 with pathBase appended directly, with no separator
        // added. Each maps to its own fixed key string.
        var sim = GenerateModel(
            "Gallerel.Agent.LogFileParser",
            version,
            environment!,
            false,
            contentRootPath,
            new Dictionary<string, string>
            {
                {"http://localhost:8000" + pathBase, "REPLACE_WITH_LOCALHOST_API_KEY"},
                {$"http://{Environment.MachineName}:8000{pathBase}", "REPLACE_WITH_MACHINE_API_KEY"},
            });

        var text = GenerateTextFileContent(sim);

        await File.WriteAllTextAsync(Path.Combine(contentRootPath, "README.txt"), text);
    }

    /// <summary>
    /// Describes the agent instance; the Connections list is what gets rendered as numbered API
    /// connection sections.
    /// </summary>
    private class SourceInformationModel
    {
        public string AgentType { get; set; } = string.Empty;
        public string MachineName { get; set; } = string.Empty;
        public string LastStarted { get; set; } = string.Empty;
        public string Folder { get; set; } = string.Empty;
        public string Environment { get; set; } = string.Empty;
        public bool DebugFlag { get; set; } = false;
        public string? Version { get; set; }
        public List<SourceInformationConnection> Connections { get; set; } = new();
    }

    private class SourceInformationConnection
    {
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Nullable so it can be left unset; GenerateModel always fills it with 60.
        /// </summary>
        public int? PollingInterval { get; set; }
        public string Uri { get; set; } = string.Empty;

        public string XApiKey { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public string GenerateQuickAdd()
        {
            return JsonSerializer.Serialize(this);
        }
    }

    /// <summary>
    /// Every connection gets the same Name, built from agentType and the machine name, and an empty
    /// Description. Only Uri and XApiKey differ, taken from the dictionary key and value.
    /// </summary>
    private static SourceInformationModel GenerateModel(string agentType, string? version, string environment, bool debugFlag, string path, Dictionary<string, string> connections)
    {
        var model = new SourceInformationModel
        {
            AgentType = agentType,
            MachineName = Environment.MachineName,
            LastStarted = DateTime.Now.ToString(CultureInfo.InvariantCulture),
            Folder = path ?? string.Empty,
            Environment = environment,
            DebugFlag = debugFlag,
            Version = version
        };

        foreach (var connection in connections)
        {
            var extendedConnection = new SourceInformationConnection();

            extendedConnection.Name = $"{agentType} on {Environment.MachineName}";
            extendedConnection.PollingInterval = 60;
            extendedConnection.Uri = connection.Key;
            extendedConnection.XApiKey = connection.Value;
            extendedConnection.Description = string.Empty;

            model.Connections.Add(extendedConnection);
        }

        return model;
    }

    /// <summary>
    /// Header fields are quoted by PadString's default; connection fields pass 21 and an empty
    /// quote, so they sit one column further right and unquoted.
    /// </summary>
    private static string GenerateTextFileContent(SourceInformationModel sim)
    {
        var sb = new StringBuilder();

        sb.AppendLine("# This file is auto generated on startup");
        sb.AppendLine(PadString("Agent Type", sim.AgentType));
        sb.AppendLine(PadString("Machine Name", sim.MachineName));
        sb.AppendLine(PadString("Last Started", sim.LastStarted));
        sb.AppendLine(PadString("Folder", sim.Folder));
        sb.AppendLine(PadString("Environment", sim.Environment));
        sb.AppendLine(PadString("Version", sim.Version ?? string.Empty));

        // Numbering starts at 1 and the post-increment advances it after each heading, giving
        // "#1", "#2".
        int connectionCounter = 1;
        foreach (var connection in sim.Connections)
        {
            sb.AppendLine();
            sb.AppendLine($"-- API Connection: #{connectionCounter++} --");
            sb.AppendLine(PadString("Service URI", connection.Uri, 21, string.Empty));
            sb.AppendLine(PadString("Authentication Key", connection.XApiKey, 21, string.Empty));
            // Serializes the whole connection, so the line holds Name, PollingInterval, Uri,
            // XApiKey and Description as one JSON object.
            sb.AppendLine(PadString("Quick Add", JsonSerializer.Serialize(connection), 21, string.Empty));
        }

        sb.AppendLine();

        // The trailing block uses explicit CRLF sequences, while AppendLine above uses
        // Environment.NewLine.
        sb.Append("\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n# In order to use this agent from Gallerel Web Client you must create a Monitor Agent Configuration that points to one of the API Connections listed above:\r\n1. Add/Modify a Monitoring Agent Configuration: https://docs.agent-vendor.example/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/2.%20Monitor%20Agents/Features/Add%20or%20manage%20Monitor%20Agent\r\n    1.1 Use the Quick Add information to get you started with ease\r\n2.  Enter a polling interval for this source. A short poll interval might affect performance, tune this setting according to your needs and resources.\r\n3.  Save\r\n4. Use Remote Configuration to configure the Agent: https://docs.agent-vendor.example/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/2.%20Monitor%20Agents/Features/How%20do%20I%20configure%20a%20Monitor%20Agent\r\n5. Create Monitor Views for your business/stakeholders: https://docs.agent-vendor.example/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/1.%20Monitor%20Views/Features/Add%20or%20manage%20Monitor%20View\r\n6. Stay secure and efficient, make sure to update the Agent from time to time\r\n\r\n\r\nSend feedback and bug reports to:\r\nsupport@agent-vendor.example");

        return sb.ToString();
    }

    /// <summary>
    /// Pads the title to a fixed column, then wraps the value in fnuttValue on both sides. For
    /// example, "Version" (7 chars) with the default 20 gets 13 spaces after "Version: ", then 'x'
    /// for value x. A title longer than spaceLength gives a negative count, which makes new string
    /// throw ArgumentOutOfRangeException.
    /// </summary>
    private static string PadString(string title, string value, int spaceLength = 20, string? fnuttValue = "'")
    {
        return $"{title}: {new string(' ', spaceLength - title.Length)}{fnuttValue}{value}{fnuttValue}";
    }
}
