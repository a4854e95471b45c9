/*
 * Writes a README.txt into the content root describing how to connect to this agent.
 * CreateReadMeFileWhenHostingInAWindowsServiceAsync gathers environment, version and content-root
 * path from the host's services, GenerateModel packs them with two connection entries into a
 * SourceInformationModel, and GenerateTextFileContent renders that model as aligned label and
 * value lines followed by fixed setup instructions. PadString does the column alignment for every
 * line. The nested model classes carry data between these steps and are serialized as the Quick
 * Add JSON.
 */
using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.FileFolder.Extensions;

using System.Globalization;
using System.Text;
using System.Text.Json;

/// <summary>
/// Extension methods for WebApplication and IHost supporting Windows Service deployment.
/// </summary>
public static class WebApplicationExtensions
{
    /// <summary>
    /// Creates a README.txt file with source information when hosting as a Windows Service.
    /// Helps with manual deployment configuration when remote configuration is available.
    /// </summary>
    /// <param name="host">The host instance.</param>
    /// <param name="pathBase">Base path for the agent (can be null or empty).</param>
    public static async Task CreateReadMeFileWhenHostingInAWindowsServiceAsync(
        this IHost host,
        string pathBase)
    {
        // Only a null pathBase skips the file; an empty string still writes it, with connection
        // URIs that end at the port.
        if (pathBase is null)
        {
            return;
        }

        // GetRequiredService throws if any of these three services is not registered, so this must
        // run on a fully built host.
        var environmentSettings = host.Services.GetRequiredService<IOptions<EnvironmentSettingsModel>>();
        var version = host.Services.GetRequiredService<IOptions<VersionSettingsModel>>();
        var env = host.Services.GetRequiredService<IWebHostEnvironment>();

        var environment = environmentSettings.Value.Environment;
        var agentVersion = version.Value.Version;
        var path = env.ContentRootPath;

        // pathBase is appended directly after the port, so it needs a leading slash to form a
        // path, such as "/agent" rather than "agent". The two connections differ only in host
        // name, and the key text is a literal placeholder for the operator to replace.
        var sim = GenerateModel(
            "Gallerel.Agent.FileFolder",
            agentVersion!,
            environment,
            false,
            path,
            new Dictionary<string, string>
            {
                { $"http://localhost:8000{pathBase}", "<api-key>" },
                { $"http://{Environment.MachineName}:8000{pathBase}", "<api-key>" },
            });

        var content = GenerateTextFileContent(sim);

        // WriteAllTextAsync replaces any existing README.txt, so the file reflects the latest
        // start; an I/O failure propagates to the caller.
        var filePath = Path.Combine(path, "README.txt");
        await File.WriteAllTextAsync(filePath, content);
    }

    /// <summary>
    /// Generates the source information model from configuration data.
    /// </summary>
    private static SourceInformationModel GenerateModel(
        string agentType,
        string version,
        string environment,
        bool debugFlag,
        string path,
        IDictionary<string, string> connections)
    {
        // LastStarted is local time formatted with the invariant culture, so the text does not
        // depend on the machine's regional settings.
        var model = new SourceInformationModel
        {
            AgentType = agentType,
            MachineName = Environment.MachineName,
            LastStarted = DateTime.Now.ToString(CultureInfo.InvariantCulture),
            Folder = path,
            Environment = environment,
            DebugFlag = debugFlag,
            Version = version,
        };

        // Each dictionary entry becomes one connection in enumeration order; every entry gets the
        // same Name and a PollingInterval of 60.
        foreach (var(uri, key) in connections)
        {
            var connection = new SourceInformationConnection
            {
                Name = $"{agentType} on {Environment.MachineName}",
                PollingInterval = 60,
                Uri = uri,
                XApiKey = key,
            };

            model.Connections.Add(connection);
        }

        return model;
    }

    /// <summary>
    /// Generates formatted text content for the README file.
    /// </summary>
    private static string GenerateTextFileContent(SourceInformationModel sim)
    {
        var sb = new StringBuilder();

        sb.AppendLine("# This file is auto generated on startup");
        // Header lines use width 20 and wrap values in single quotes, connection lines use width
        // 21 without quotes. For example, "Folder" with width 20 gets "Folder: " then 20 - 6 = 14
        // spaces, then the quoted path, so values line up in one column. A title longer than its
        // width would give new string a negative count and throw; every title used here fits.
        sb.AppendLine(PadString("Agent Type", sim.AgentType, 20, "'"));
        sb.AppendLine(PadString("Machine Name", sim.MachineName, 20, "'"));
        sb.AppendLine(PadString("Last Started", sim.LastStarted, 20, "'"));
        sb.AppendLine(PadString("Folder", sim.Folder ?? string.Empty, 20, "'"));
        sb.AppendLine(PadString("Environment", sim.Environment, 20, "'"));
        sb.AppendLine(PadString("Version", sim.Version ?? string.Empty, 20, "'"));

        // Connections are numbered from 1 in list order, each block preceded by a blank line.
        var i = 1;
        foreach (var connection in sim.Connections)
        {
            sb.AppendLine();
            sb.AppendLine($"-- API Connection: #{i++} --");
            sb.AppendLine(PadString("Service URI", connection.Uri, 21));
            sb.AppendLine(PadString("Authentication Key", connection.XApiKey, 21));
            // Quick Add is the whole connection serialized as JSON, including Name,
            // PollingInterval, the placeholder key and the empty Description, so it can be pasted
            // as one value.
            sb.AppendLine(PadString("Quick Add", JsonSerializer.Serialize(connection), 21));
        }

        sb.AppendLine();
        // The fixed instructions follow a run of blank lines that separates them from the
        // generated data above.
        sb.Append(
            "\n\n\n\n\n\n\n\n\n\n\n# In order to use this agent from Gallerel Web Client you must create a Monitor Agent Configuration that points to one of the API Connections listed above:\n" +
            "1. Add/Modify a Monitoring Agent Configuration: https://docs.example/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/2.%20Monitor%20Agents/Features/Add%20or%20manage%20Monitor%20Agent\n" +
            "    1.1 Use the Quick Add information to get you started with ease\n" +
            "2.  Enter a polling interval for this source. A short poll interval might affect performance, tune this setting according to your needs and resources.\n" +
            "3.  Save\n" +
            "4. Use Remote Configuration to configure the Agent: https://docs.example/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/2.%20Monitor%20Agents/Features/How%20do%20I%20configure%20a%20Monitor%20Agent\n" +
            "5. Create Monitor Views for your business/stakeholders: https://docs.example/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/1.%20Monitor%20Views/Features/Add%20or%20manage%20Monitor%20View\n" +
            "6. Stay secure and efficient, make sure to update the Agent from time to time\n" +
            "\n" +
            "\n" +
            "Send feedback and bug reports to:\n" +
            "support@vendor.example");

        return sb.ToString();
    }

    /// <summary>
    /// Formats a label-value pair with padding and optional quote characters.
    /// </summary>
    private static string PadString(
        string title,
        string value,
        int spaceLength,
        string fnuttValue = "") =>
            $"{title}: {new string(' ', spaceLength - title.Length)}{fnuttValue}{value}{fnuttValue}";

    /// <summary>
    /// Core source information model for generating configuration documentation.
    /// </summary>
    private class SourceInformationModel
    {
        public string AgentType { get; set; } = string.Empty;

        public string MachineName { get; set; } = string.Empty;

        public string LastStarted { get; set; } = string.Empty;

        public string Environment { get; set; } = string.Empty;

        public string? Folder { get; set; }

        public bool DebugFlag { get; set; }

        public string? Version { get; set; }

        /// <summary>
        /// The constructor fills this with an empty list so GenerateModel can add to it directly.
        /// </summary>
        public List<SourceInformationConnection> Connections { get; set; }

        public SourceInformationModel()
        {
            Connections = [];
        }
    }

    /// <summary>
    /// Connection information model for API endpoints.
    /// </summary>
    private class SourceInformationConnection
    {
        public string Name { get; set; } = string.Empty;

        public int? PollingInterval { get; set; }

        public string Uri { get; set; } = string.Empty;

        public string XApiKey { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Produces the same JSON that GenerateTextFileContent writes on the Quick Add line.
        /// </summary>
        public string GenerateQuickAdd() => JsonSerializer.Serialize(this);
    }
}
