/*
 * Writes a README.txt into the web host's content root at startup, describing this agent and the
 * API connections a client can use to reach it. The public method reads the environment and
 * version from options and the content root from IWebHostEnvironment, then passes them to
 * GenerateModel. GenerateModel builds a private model with one connection entry per dictionary
 * pair. GenerateTextFileContent turns that model into aligned text lines, using PadString for
 * every "title: value" line. The text ends with fixed setup instructions.
 */
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.Settings;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace Gallerel.Agent.Mule.Extensions;

/// <summary>
/// Provides extension methods for the <see cref="IHost"/> interface to facilitate operations such as
/// initial configuration of the application.
/// </summary>
public static class WebApplicationExtensions
{
    /// <summary>
    /// Asynchronously creates a README.txt file with source information when hosting in a Windows service.
    /// </summary>
    public static async Task CreateReadMeFileWhenHostingInAWindowsServiceAsync(this IHost host, string pathBase)
    {
        // A null pathBase ends the method before any service is resolved, so no README is written.
        // An empty string still continues and produces connection URIs with no path suffix.
        if (pathBase is null) return;

        string environment = host.Services.GetRequiredService<IOptions<EnvironmentSettingsModel>>().Value.Environment;
        string version = host.Services.GetRequiredService<IOptions<VersionSettingsModel>>().Value.Version;

        IWebHostEnvironment webHostEnvironment = host.Services.GetRequiredService<IWebHostEnvironment>();
        string path = webHostEnvironment.ContentRootPath;

        // Two connections are passed: one for the local loopback host and one for the machine
        // name. Both use the same port with pathBase appended, and both carry a placeholder key
        // rather than a real one.
        SourceInformationModel sourceInformationModel = GenerateModel(
            "Gallerel.Agent.Mule",
            version,
            environment,
            false,
            path,
            new Dictionary<string, string> {
                { "http://localhost:8000" + pathBase, "<api-key>" },
                { $"http://{Environment.MachineName}:8000" + pathBase, "<api-key>" }
            }
        );

        string content = GenerateTextFileContent(sourceInformationModel);

        // WriteAllTextAsync replaces any existing README.txt, so the file reflects the most recent
        // start.
        await File.WriteAllTextAsync(Path.Combine(path, "README.txt"), content);
    }

    private static SourceInformationModel GenerateModel(string agentType, string version, string environment, bool debugFlag, string path, Dictionary<string, string> connections)
    {
        // LastStarted is local time formatted with the invariant culture, so its text does not
        // change with the machine's regional settings.
        SourceInformationModel result = new()
        {
            AgentType = agentType,
            MachineName = Environment.MachineName,
            LastStarted = DateTime.Now.ToString(CultureInfo.InvariantCulture),
            Folder = path,
            Environment = environment,
            DebugFlag = debugFlag,
            Version = version
        };

        // Each dictionary pair becomes one connection, with the key as the URI and the value as
        // the key text. Every connection gets the same display name and a polling interval of 60.
        foreach (KeyValuePair<string, string> connection in connections)
        {
            SourceInformationConnection c = new()
            {
                Name = $"{agentType} on {Environment.MachineName}",
                PollingInterval = 60,
                Uri = connection.Key,
                XApiKey = connection.Value
            };

            result.Connections.Add(c);
        }

        return result;
    }

    private static string GenerateTextFileContent(SourceInformationModel sim)
    {
        StringBuilder sb = new();
        sb.AppendLine("# This file is auto generated on startup");
        sb.AppendLine(PadString("Agent Type", sim.AgentType, 20, "'"));
        sb.AppendLine(PadString("Machine Name", sim.MachineName, 20, "'"));
        sb.AppendLine(PadString("Last Started", sim.LastStarted, 20, "'"));
        sb.AppendLine(PadString("Folder", sim.Folder, 20, "'"));
        sb.AppendLine(PadString("Environment", sim.Environment, 20, "'"));
        sb.AppendLine(PadString("Version", sim.Version, 20, "'"));

        // The counter starts at 1 and increases after each use, so headers read #1, #2 and so on,
        // in list order.
        int i = 1;
        foreach (var connection in sim.Connections)
        {
            sb.AppendLine();
            sb.AppendLine($"-- API Connection: #{i++} --");
            sb.AppendLine(PadString("Service URI", connection.Uri, 21, ""));
            sb.AppendLine(PadString("Authentication Key", connection.XApiKey, 21, ""));
            // Quick Add is the whole connection serialized to JSON by System.Text.Json. It
            // includes every public property, including Description, which stays empty here, and
            // PollingInterval.
            sb.AppendLine(PadString("Quick Add", JsonSerializer.Serialize(connection), 21, ""));
        }

        sb.AppendLine();
        sb.Append(
            """











             # In order to use this agent from Gallerel Web Client you must create a Monitor Agent Configuration that points to one of the API Connections listed above:
             1. Add/Modify a Monitoring Agent Configuration: https://documentation.gallerel.com/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/2.%20Monitor%20Agents/Features/Add%20or%20manage%20Monitor%20Agent
                 1.1 Use the Quick Add information to get you started with ease
             2.  Enter a polling interval for this source. A short poll interval might affect performance, tune this setting according to your needs and resources.
             3.  Save
             4. Use Remote Configuration to configure the Agent: https://documentation.gallerel.com/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/2.%20Monitor%20Agents/Features/How%20do%20I%20configure%20a%20Monitor%20Agent
             5. Create Monitor Views for your business/stakeholders: https://documentation.gallerel.com/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/1.%20Monitor%20Views/Features/Add%20or%20manage%20Monitor%20View
             6. Stay secure and efficient, make sure to update the Agent from time to time


             Send feedback and bug reports to:
             support@gallerel.com
             """);

        return sb.ToString();
    }

    /// <summary>
    /// Pads the title so that values line up in one column, and wraps the value in fnuttValue on
    /// both sides. For example, title "Version" (7 characters) with a spaceLength of 20 gives
    /// "Version: " followed by 13 spaces and then 'value'. A title longer than spaceLength gives a
    /// negative count to the string constructor, which throws. A null value is written as empty.
    /// </summary>
    private static string PadString(string title, string value, int spaceLength, string fnuttValue = "") => string.Format("{0}: {1}{2}{3}{2}", title, new string(' ', spaceLength - title.Length), fnuttValue, value ?? string.Empty);

    private class SourceInformationModel
    {
        public string AgentType { get; set; } = string.Empty;
        public string MachineName { get; set; } = string.Empty;
        public string LastStarted { get; set; } = string.Empty;
        public string Folder { get; set; }
        public string Environment { get; set; } = string.Empty;
        public bool DebugFlag { get; set; }
        public string Version { get; set; }
        public List<SourceInformationConnection> Connections { get; set; }

        /// <summary>
        /// Connections is created here so GenerateModel can add to it without a null check.
        /// </summary>
        public SourceInformationModel()
        {
            Connections = [];
        }
    }

    private class SourceInformationConnection
    {
        public string Name { get; set; } = string.Empty;
        public int? PollingInterval { get; set; }
        public string Uri { get; set; } = string.Empty;
        public string XApiKey { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;

        public string GenerateQuickAdd() => JsonSerializer.Serialize(this);
    }
}
