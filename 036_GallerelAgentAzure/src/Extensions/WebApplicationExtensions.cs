/*
 * Writes a README.txt into the host's content root telling a user how to reach this agent when it
 * runs as a Windows Service. The public extension reads the environment and version options and
 * the content root from the host's services. It then builds a private SourceInformationModel
 * holding one connection, renders it to text as aligned title and value lines through PadString,
 * and writes the file. Nothing is written when pathBase is null.
 */
using System.Globalization;
using System.Net.Mime;
using System.Text;
using System.Text.Json;

using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.Azure.Extensions;

/// <summary>
/// Extensions to a Host and WebApplication.
/// </summary>
public static class WebApplicationExtensions
{
    /// <summary>
    /// When this Agent is hosted in a Windows Service it needs a readme file to know how to connect to its Gallerel Web Client and sign-in for Remote Configuartion.
    /// </summary>
    /// <param name="pathBase">The PathBase setting in appsettings.json or environment variable default null</param>
    public static async Task CreateReadMeFileWhenHostingInAWindowsServiceAsync(this IHost host, string pathBase)
    {
        // Only null skips the file; an empty pathBase still produces one, with the connection URI
        // ending at the port.
        if (pathBase is null)
        {
            return;
        }

        // GetRequiredService throws if these options or the web host environment are not
        // registered, so the host must have them configured before this is called.
        var environmentSettings = host.Services.GetRequiredService<IOptions<EnvironmentSettingsModel>>();
        var versionSettings = host.Services.GetRequiredService<IOptions<VersionSettingsModel>>();
        var environment = environmentSettings.Value.Environment;
        var version = versionSettings.Value.Version;

        var webHostEnvironment = host.Services.GetRequiredService<IWebHostEnvironment>();
        var path = webHostEnvironment.ContentRootPath;

        // The connection URI is the fixed local address on port 8000 with pathBase appended
        // directly, so pathBase needs its own leading slash; for example, "/azure" yields the port
        // followed by /azure.
        var model = GenerateModel("Gallerel.Agent.Azure", version, environment, false, path, new Dictionary<string, string> { { $"http://localhost:8000{pathBase}", "00000000-0000-0000-0000-000000000000" } });

        var contents = GenerateTextFileContent(model);

        // WriteAllTextAsync replaces any existing README.txt, so the file reflects the latest
        // start.
        await File.WriteAllTextAsync(Path.Combine(path, "README.txt"), contents);
    }

    private static SourceInformationModel GenerateModel(string agentType, string version, string environment, bool debugFlag, string path, Dictionary<string, string> connections)
    {
        // LastStarted is local machine time formatted with the invariant culture, so it does not
        // vary with regional settings. A null path becomes an empty Folder.
        var model = new SourceInformationModel()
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
            // Every connection gets the same Name, built from the agent type and the machine name,
            // and a fixed PollingInterval of 60; only Uri and XApiKey come from the dictionary
            // entry.
            var con = new SourceInformationConnection
            {
                Name = agentType + " on " + Environment.MachineName,
                PollingInterval = 60,
                Uri = connection.Key,
                XApiKey = connection.Value,
            };

            model.Connections.Add(con);
        }

        return model;
    }

    private static string GenerateTextFileContent(SourceInformationModel sim)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("# This file is auto generated on startup");

        sb.AppendLine(PadString("Agent Type", sim.AgentType, 20, "'"));
        sb.AppendLine(PadString("Machine Name", sim.MachineName, 20, "'"));
        sb.AppendLine(PadString("Last Started", sim.LastStarted, 20, "'"));
        sb.AppendLine(PadString("Folder", sim.Folder, 20, "'"));
        sb.AppendLine(PadString("Environment", sim.Environment, 20, "'"));
        sb.AppendLine(PadString("Version", sim.Version ?? string.Empty, 20, "'"));

        var counter = 1;
        foreach (var c in sim.Connections)
        {
            sb.AppendLine();
            // Connections are numbered from 1 in list order.
            sb.AppendLine($"-- API Connection: #{counter++} --");
            sb.AppendLine(PadString("Service URI", c.Uri, 21));
            sb.AppendLine(PadString("Authentication Key", c.XApiKey, 21));
            // Quick Add is the whole connection serialized to JSON with default options, so it
            // includes Name, PollingInterval, Uri, XApiKey and the empty Description.
            sb.AppendLine(PadString("Quick Add", JsonSerializer.Serialize(c), 21));
        }

        sb.AppendLine();

        // This block uses literal CRLF line endings, while AppendLine above uses
        // Environment.NewLine; the two match on Windows.
        sb.Append("\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n" +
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

        return sb.ToString();
    }

    private static string PadString(string title, string value, int spaceLength, string fnuttValue = "")
    {
        // Produces the title, then ": ", then spaceLength minus the title's length in spaces, then
        // the value between two copies of fnuttValue. For example, "Version" (7 characters) with
        // 20 gives 13 spaces and then '1.0' in quotes. A title longer than spaceLength throws,
        // because the space count goes negative.
        return string.Format("{0}: {1}{2}{3}{2}", title, new string(' ', spaceLength - title.Length), fnuttValue, value);
    }

    /// <summary>
    /// Empty-string defaults and a ready Connections list let the code fill and render the model
    /// without null checks; only Version is nullable, and it is printed as empty when null.
    /// </summary>
    private class SourceInformationModel
    {
        public string AgentType { get; set; } = string.Empty;
        public string MachineName { get; set; } = string.Empty;
        public string LastStarted { get; set; } = string.Empty;
        public string Folder { get; set; } = string.Empty;
        public string Environment { get; set; } = string.Empty;
        public bool DebugFlag { get; set; } = false;
        public List<SourceInformationConnection> Connections { get; set; } = new();
        public string? Version { get; set; } = null;
    }

    private class SourceInformationConnection
    {
        public string Name { get; set; } = string.Empty;
        public int? PollingInterval { get; set; }
        public string Uri { get; set; } = string.Empty;
        public string XApiKey { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;

        public string GenerateQuickAdd()
        {
            var options = new JsonSerializerOptions();

            return JsonSerializer.Serialize(this, options);
        }
    }
}
