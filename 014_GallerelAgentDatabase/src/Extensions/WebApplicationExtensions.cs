/*
 * Writes a README.txt into the host's content root on startup, describing the agent and how to
 * connect to it. The entry method reads environment, version and folder from host services and
 * builds two URIs on port 8000 that end in the path base. It turns them into a model, renders that
 * as aligned text and overwrites any existing file.
 */
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Settings;
using Microsoft.Extensions.Options;
using System.Globalization;
using System.Text.Json;

namespace Gallerel.Agent.Database.Extensions;

public static class WebApplicationExtensions
{
    /// <summary>
    /// A null pathBase skips writing entirely, while an empty one is allowed and leaves both URIs
    /// ending at the port.
    /// </summary>
    public static async Task CreateReadMeFileWhenHostingInAWindowsServiceAsync(this IHost host, string pathBase)
    {
        if (pathBase is null)
            return;

        // Values come through IOptions, so the file shows configuration as read at startup, not
        // later reloads.
        var environment = host.Services.GetRequiredService<IOptions<EnvironmentSettingsModel>>().Value.Environment;
        var version = host.Services.GetRequiredService<IOptions<VersionSettingsModel>>().Value.Version;
        var env = host.Services.GetRequiredService<IWebHostEnvironment>();
        var path = env.ContentRootPath;

        // With pathBase "/db" both keys end in ":8000/db", one using localhost and one the machine
        // name; each value is written as that connection's authentication key.
        var connections = new Dictionary<string, string>
        {
            {"http://localhost:8000" + pathBase, "00000000-0000-0000-0000-000000000000" },
            {"http://" + Environment.MachineName + ":8000" + pathBase, "00000000-0000-0000-0000-000000000000" }
        };

        // The debug flag is stored in the model, but GenerateTextFileContent never prints it.
        var model = GenerateModel("Gallerel.Agent.Database", version, environment, false, path, connections);

        var content = GenerateTextFileContent(model);

        // WriteAllTextAsync replaces an existing README.txt, so each start overwrites the previous
        // file.
        await File.WriteAllTextAsync(Path.Combine(path!, "README.txt"), content);
    }

    /// <summary>
    /// Copies host details into a model and adds one connection per dictionary entry, in
    /// enumeration order. Each is named "&lt;agentType&gt; on &lt;machine&gt;", with polling
    /// interval 60 and Description left null.
    /// </summary>
    private static SourceInformationModel GenerateModel(
        string agentType,
        string version,
        string environment,
        bool debugFlag,
        string path,
        Dictionary<string, string> connections)
    {
        // LastStarted is local time in the invariant culture's month/day/year format, so the text
        // does not depend on the machine's locale.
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

        foreach (var connection in connections)
        {
            var sourceInformationConnection = new SourceInformationConnection
            {
                Name = agentType + " on " + Environment.MachineName,
                PollingInterval = 60,
                Uri = connection.Key,
                XApiKey = connection.Value
            };

            sourceInformationModel.Connections.Add(sourceInformationConnection);
        }

        return sourceInformationModel;
    }

    /// <summary>
    /// Prints six header lines at width 20 with quoted values, then a numbered block per connection
    /// at width 21 without quotes, then fixed setup instructions.
    /// </summary>
    private static string GenerateTextFileContent(SourceInformationModel sim)
    {
        var sb = new System.Text.StringBuilder();

        sb.AppendLine("# This file is auto generated on startup");
        // PadString("Agent Type", "Database", 20, "'") gives "Agent Type:" plus 11 spaces and
        // 'Database'. Every label totals 22 characters before its value, so values line up, and a
        // label longer than the width would make new string throw.
        sb.AppendLine(PadString("Agent Type", sim.AgentType, 20, "'"));
        sb.AppendLine(PadString("Machine Name", sim.MachineName, 20, "'"));
        sb.AppendLine(PadString("Last Started", sim.LastStarted, 20, "'"));
        sb.AppendLine(PadString("Folder", sim.Folder, 20, "'"));
        sb.AppendLine(PadString("Environment", sim.Environment, 20, "'"));
        sb.AppendLine(PadString("Version", sim.Version, 20, "'"));

        // counter++ hands out 1, then 2, and so on, so blocks are numbered in list order starting
        // at one.
        var counter = 1;
        foreach (var connection in sim.Connections)
        {
            sb.AppendLine();
            sb.AppendLine($"-- API Connection: #{counter++} --");
            // Width 21 fits the longest label, "Authentication Key" at 18 characters, leaving 3
            // padding spaces plus the one after the colon.
            sb.AppendLine(PadString("Service URI", connection.Uri, 21));
            sb.AppendLine(PadString("Authentication Key", connection.XApiKey, 21));
            // Default System.Text.Json options write every public property under its declared
            // name, including Name, PollingInterval and a null Description.
            sb.AppendLine(PadString("Quick Add", JsonSerializer.Serialize(connection), 21));
        }

        sb.AppendLine();
        // The blank lines push the instructions below the connection blocks; this text uses
        // explicit CRLF, whereas AppendLine uses the platform newline.
        sb.Append("\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n" +
                  "# In order to use this agent from Gallerel Web Client you must create a Monitor Agent Configuration that points to one of the API Connections listed above:\r\n" +
                  "1. Add/Modify a Monitoring Agent Configuration: " +
                      "https://documentation.vendor.example/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/2.%20Monitor%20Agents/Features/Add%20or%20manage%20Monitor%20Agent\r\n" +
                  "    1.1 Use the Quick Add information to get you started with ease\r\n" +

                  "2.  Enter a polling interval for this source. A short poll interval might affect performance, tune this setting according to your needs and resources.\r\n" +

                  "3.  Save\r\n" +

                  "4. Use Remote Configuration to configure the Agent: " +
                      "https://documentation.vendor.example/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/2.%20Monitor%20Agents/Features/How%20do%20I%20configure%20a%20Monitor%20Agent\r\n" +
                  "5. Create Monitor Views for your business/stakeholders: " +
                      "https://documentation.vendor.example/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/1.%20Monitor%20Views/Features/Add%20or%20manage%20Monitor%20View\r\n" +
                  "6. Stay secure and efficient, make sure to update the Agent from time to time" +
                  "\r\n\r\n\r\nSend feedback and bug reports to:" +
                  "\r\nsupport@vendor.example");

        return sb.ToString();
    }

    /// <summary>
    /// Sets a label and a value, padded right with spaces, with the value optionally wrapped in fnutt (quotes)
    /// </summary>
    /// <param name="title">The label</param>
    /// <param name="value">The value as string</param>
    /// <param name="spaceLength">Total space length, how far to the right the value begins</param>
    /// <param name="fnuttValue">Optional value around the value, typically fnutt e.g. '</param>
    /// <returns>A formated string like: Agent Type:          'Database'</returns>
    private static string PadString(string title, string value, int spaceLength, string fnuttValue = "") => $@"{title}: {new string(' ', spaceLength - title.Length)}{fnuttValue}{value}{fnuttValue}";

    private class SourceInformationModel
    {
        /// <summary>
        /// Connections starts as an empty list, so GenerateModel can add to it without a null
        /// check.
        /// </summary>
        public SourceInformationModel() => Connections = [];

        /// <summary>
        /// Agent Type
        /// </summary>
        public string AgentType { get; set; }

        /// <summary>
        /// Machine Name of current host
        /// </summary>
        public string MachineName { get; set; }

        /// <summary>
        /// DateTime Last Started
        /// </summary>
        public string LastStarted { get; set; }

        /// <summary>
        /// Hosting Folder
        /// </summary>
        public string Folder { get; set; }

        /// <summary>
        /// Environment Name
        /// </summary>
        public string Environment { get; set; }

        /// <summary>
        /// Debug Flag
        /// </summary>
        public bool DebugFlag { get; set; }

        /// <summary>
        /// Software version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// A list of configured Endpoints 
        /// </summary>
        public List<SourceInformationConnection> Connections { get; set; }
    }

    /// <summary>
    /// The whole object is serialized for the Quick Add line, so any public property added here
    /// also appears in the README's JSON.
    /// </summary>
    private class SourceInformationConnection
    {
        /// <summary>
        /// Name of Source, in this context: Connection
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Endpoint URI for accessing Agent
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// The API Key for an endpoint
        /// </summary>
        public string XApiKey { get; set; }

        /// <summary>
        /// Optional description of endpoint
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// How often should Source be polled in Agent
        /// </summary>
        public int? PollingInterval { get; set; }

        public string GenerateQuickAdd() => JsonSerializer.Serialize(this);
    }
}
