/*
 * Adds two startup helpers to the web host: a fixed liveness endpoint, and a README writer that
 * runs only when a path base is given. The README path reads environment and version settings from
 * the host's services, turns a URI-to-key map into a SourceInformationModel with one connection
 * per entry, renders that model as aligned label-value lines, and writes the text to README.txt in
 * the content root.
 */
namespace Gallerel.Agent.IBM.Extensions;

using System.Text;
using System.Text.Json;

using Microsoft.Extensions.Options;

using AgentSettings = Gallerel.Libraries.Agent.Settings;

/// <summary>
///  Web Application Extensions class.
/// </summary>
public static class WebApplicationExtensions
{
    /// <summary>
    ///  Maps the endpoint that reports that the agent is alive.
    /// </summary>
    /// <param name="app">The Application.</param>
    public static void MapIsAlive(this WebApplication app)
    {
        // Map branches off requests whose path starts with /isalive, and Run ends that branch, so
        // those requests get the literal JSON true without reaching later middleware.
        _ = app.Map("/isalive", (IApplicationBuilder appBuilder) =>
        {
            appBuilder.Run(async context =>
            {
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsync("true");
            });
        });
    }

    /// <summary>
    /// Returns without writing anything when pathBase is null; an empty pathBase still writes the
    /// file, with each URI ending at the port.
    /// </summary>
    public static async Task CreateReadMeFileWhenHostingInAWindowsServiceAsync(this IHost host, string? pathBase)
    {
        if (pathBase is null)
        {
            return;
        }

        // GetRequiredService throws when a service is not registered, so a missing settings
        // registration fails here before any file is touched.
        string environment = host.Services.GetRequiredService<IOptions<AgentSettings.EnvironmentSettingsModel>>().Value.Environment;
        string version = host.Services.GetRequiredService<IOptions<AgentSettings.VersionSettingsModel>>().Value.Version;
        IWebHostEnvironment webHostEnvironment = host.Services.GetRequiredService<IWebHostEnvironment>();
        string path = webHostEnvironment.ContentRootPath;
        // Both entries use port 8000 and pathBase and share one key. The initializer calls Add, so
        // a machine name that produced an equal URI would throw.
        Dictionary<string, string> connections = new()
        {
            {"http://localhost:8000" + pathBase, "71B32996-908E-4690-B63E-E5018FD4A3B4" },
            {"http://" + Environment.MachineName + ":8000" + pathBase, "71B32996-908E-4690-B63E-E5018FD4A3B4" },
        };

        SourceInformationModel model = GenerateModel("Gallerel.Agent.IBM", version, environment, false, path, connections);
        string textFileContent = GenerateTextFileContent(model);

        // WriteAllTextAsync replaces any existing README.txt in ContentRootPath, which is the
        // folder also recorded as Folder in the text.
        await File.WriteAllTextAsync(Path.Combine(path, "README.txt"), textFileContent);
    }

    /// <summary>
    /// Stamps the current machine name and the local start time in invariant culture. Each
    /// connection gets a display name built from agentType and the machine name, a PollingInterval
    /// of 60, and a null Description.
    /// </summary>
    private static SourceInformationModel GenerateModel(string agentType, string version, string environment, bool debugFlag, string path, Dictionary<string, string> connections)
    {
        SourceInformationModel model = new()
        {
            AgentType = agentType,
            MachineName = Environment.MachineName,
            LastStarted = DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture),
            Folder = path,
            Environment = environment,
            DebugFlag = debugFlag,
            Version = version
        };

        foreach (KeyValuePair<string, string> connection in connections)
        {
            SourceInformationConnection connectionModel = new()
            {
                Name = agentType + " on " + Environment.MachineName,
                PollingInterval = 60,
                Uri = connection.Key,
                XApiKey = connection.Value
            };

            model.Connections.Add(connectionModel);
        }

        return model;
    }

    /// <summary>
    /// Header values are quoted and aligned on a 20-character label column. Each connection block
    /// is numbered from 1, left unquoted and aligned on a 21-character column.
    /// </summary>
    private static string GenerateTextFileContent(SourceInformationModel sim)
    {
        StringBuilder sb = new();

        _ = sb.AppendLine("# This file is auto generated on startup");
        _ = sb.AppendLine(PadString("Agent Type", sim.AgentType, 20, fnuttValue: "'"));
        _ = sb.AppendLine(PadString("Machine Name", sim.MachineName, 20, fnuttValue: "'"));
        _ = sb.AppendLine(PadString("Last Started", sim.LastStarted, 20, fnuttValue: "'"));
        _ = sb.AppendLine(PadString("Folder", sim.Folder, 20, fnuttValue: "'"));
        _ = sb.AppendLine(PadString("Environment", sim.Environment, 20, fnuttValue: "'"));
        _ = sb.AppendLine(PadString("Version", sim.Version, 20, fnuttValue: "'"));

        int counter = 1;
        foreach (SourceInformationConnection connection in sim.Connections)
        {
            _ = sb.AppendLine();
            _ = sb.AppendLine($"-- API Connection: #{counter++} --");
            _ = sb.AppendLine(PadString("Service URI", connection.Uri, 21));
            _ = sb.AppendLine(PadString("Authentication Key", connection.XApiKey, 21));
            // Quick Add is the whole connection as JSON with default options, so it also carries
            // Name, PollingInterval and the null Description.
            _ = sb.AppendLine(PadString("Quick Add", JsonSerializer.Serialize(connection), 21));
        }

        _ = sb.AppendLine();
        // The raw literal strips the closing quotes' indentation from every line, so the
        // instructions start at column zero after the kept blank lines.
        _ = sb.Append("""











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
    /// Values start at column spaceLength + 2; for example, "Version" with 20 gets 13 spaces after
    /// "Version: ". A title longer than spaceLength makes new string throw.
    /// </summary>
    private static string PadString(string title, string value, int spaceLength, string fnuttValue = "")
    {
        return string.Format("{0}: {1}{2}{3}{2}", title, new string(' ', spaceLength - title.Length), fnuttValue, value);
    }

    private sealed class SourceInformationModel()
    {
        public string AgentType { get; set; }
        public string MachineName { get; set; }
        public string LastStarted { get; set; }
        public string Folder { get; set; }
        public string Environment { get; set; }
        public bool DebugFlag { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// Starts empty so GenerateModel can add connections straight away.
        /// </summary>
        public List<SourceInformationConnection> Connections { get; set; } = [];
    }

    private sealed class SourceInformationConnection
    {
        public string Name { get; set; }
        public string Uri { get; set; }
        public string XApiKey { get; set; }
        public string Description { get; set; }
        public int? PollingInterval { get; set; }

        public string GenerateQuickAdd()
        {
            return JsonSerializer.Serialize(this);
        }
    }
}
