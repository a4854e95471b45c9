/*
 * Writes a plain-text README into the host's content root at startup. It lists the agent type,
 * machine name, start time, folder, environment and version, plus connection entries on port 8000
 * under the given path base. The public extension method reads the environment and version options
 * and the web host environment from the service provider. It builds a private model through
 * GenerateModel, renders it through GenerateTextFileContent, and then writes README.txt.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.PickupService.Extensions;

public static class WebApplicationExtensions
{
    /// <summary>
    ///     Creates a README.txt file with source information at the content root.
    ///     Does nothing when no path base is given.
    /// </summary>
    /// <param name="host">The host whose services and content root are used.</param>
    /// <param name="pathBase">Pathbase</param>
    public static async Task CreateReadMeFileWhenHostingInAWindowsServiceAsync(this IHost host, string? pathBase)
    {
        // Only null skips the file; an empty path base still produces a README whose URIs end
        // right after ":8000".
        if (pathBase == null)
            return;

        var environment = host.Services.GetRequiredService<IOptions<EnvironmentSettingsModel>>().Value.Environment;

        var version = host.Services.GetRequiredService<IOptions<VersionSettingsModel>>().Value.Version;

        var env = host.Services.GetRequiredService<IWebHostEnvironment>();

        var s = env.ContentRootPath;

        // Two connections are passed, one for localhost and one for the machine name. Both carry
        // the literal placeholder "<x-api-key>" rather than a real key, and the debug flag is
        // fixed to false.
        var sim = GenerateModel(
            "Gallerel.Agent.PickupService",
            version,
            environment,
            false,
            s,
            new Dictionary<string, string>
            {
                { "http://localhost:8000" + pathBase, "<x-api-key>" },
                { "http://" + Environment.MachineName + ":8000" + pathBase, "<x-api-key>" }
            }
        );

        var readmeContent = GenerateTextFileContent(sim);

        // WriteAllTextAsync overwrites any README.txt already in the content root, so the file
        // always reflects the latest start.
        await File.WriteAllTextAsync(Path.Combine(s, "README.txt"), readmeContent);
    }

    private static SourceInformationModel GenerateModel(string agentType, string version, string environment, bool debugFlag, string path, Dictionary<string, string> connections)
    {
        // The start time is local time formatted with the invariant culture, so its layout does
        // not change with the machine's regional settings.
        var sim = new SourceInformationModel
        {
            AgentType = agentType,
            MachineName = Environment.MachineName,
            LastStarted = DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture),
            Folder = path,
            Environment = environment,
            DebugFlag = debugFlag,
            Version = version
        };

        foreach (var conn in connections)
        {
            // Each connection gets the same display name and a fixed polling interval of 60.
            // Description is left null.
            var connection = new SourceInformationConnection
            {
                Name = agentType + " on " + Environment.MachineName,
                PollingInterval = 60,
                Uri = conn.Key,
                XApiKey = conn.Value
            };

            sim.Connections.Add(connection);
        }

        return sim;
    }

    private static string GenerateTextFileContent(SourceInformationModel sim)
    {
        var fileOutput = new System.Text.StringBuilder();

        fileOutput.AppendLine("# This file is auto generated on startup");
        fileOutput.AppendLine(PadString("Agent Type", sim.AgentType, 20, "'"));
        fileOutput.AppendLine(PadString("Machine Name", sim.MachineName, 20, "'"));
        fileOutput.AppendLine(PadString("Last Started", sim.LastStarted, 20, "'"));
        fileOutput.AppendLine(PadString("Folder", sim.Folder, 20, "'"));
        fileOutput.AppendLine(PadString("Environment", sim.Environment, 20, "'"));
        fileOutput.AppendLine(PadString("Version", sim.Version, 20, "'"));

        var connectionCount = 1;

        // The counter numbers connections from 1 in dictionary enumeration order, so localhost is
        // listed first as #1 and the machine-name URI second as #2.
        foreach (var connection in sim.Connections)
        {
            fileOutput.AppendLine();
            fileOutput.AppendLine($"-- API Connection: #{connectionCount++} --");
            fileOutput.AppendLine(PadString("Service URI", connection.Uri, 21));
            fileOutput.AppendLine(PadString("Authentication Key", connection.XApiKey!, 21));
            // The Quick Add value is the whole connection object serialized with default
            // JsonSerializer options, so it includes Name, Uri, XApiKey, Description (as null) and
            // PollingInterval.
            fileOutput.AppendLine(PadString("Quick Add", JsonSerializer.Serialize(connection), 21));
        }

        fileOutput.AppendLine();
        // The run of blank CRLF lines pushes the setup instructions well below the connection
        // details.
        fileOutput.Append("\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n" +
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

        return fileOutput.ToString();
    }


    /// <summary>
    /// Aligns values by padding the title to spaceLength columns. For example, PadString("Version",
    /// "1.0", 20, "'") yields "Version: " followed by 13 spaces and then '1.0'. The title must not
    /// be longer than spaceLength, because a negative count makes the string constructor throw.
    /// </summary>
    private static string PadString(string title, string value, int spaceLength, string fnuttValue = "")
        => string.Format("{0}: {1}{2}{3}{2}", title, new string(' ', spaceLength - title.Length), fnuttValue, value);

    /// <summary>
    /// Carries the values from GenerateModel to GenerateTextFileContent; the constructor starts
    /// Connections as an empty list so entries can be added straight away.
    /// </summary>
    private class SourceInformationModel
    {
        public string AgentType { get; set; }

        public string MachineName { get; set; }

        public string LastStarted { get; set; }

        public string Folder { get; set; }

        public string Environment { get; set; }

        public bool DebugFlag { get; set; }

        public string Version { get; set; }

        public List<SourceInformationConnection> Connections { get; set; }

        public SourceInformationModel()
        {
            Connections = [];
        }
    }

    private class SourceInformationConnection
    {
        public string Name { get; set; }

        public string Uri { get; set; }

        public string? XApiKey { get; set; }

        public string? Description { get; set; }

        public int? PollingInterval { get; set; }

        /// <summary>
        /// Produces the same JSON that the README's Quick Add line writes for a connection.
        /// </summary>
        public string GenerateQuickAdd()
            => JsonSerializer.Serialize(this);
    }
}
