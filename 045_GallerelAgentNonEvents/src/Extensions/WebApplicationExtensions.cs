/*
 * Writes a README.txt into the host's content root at startup, describing this agent and how to
 * connect to it. CreateReadMeFileWhenHostingInAWindowsServiceAsync reads the environment, version
 * and content root from the service container. GenerateModel turns these into a
 * SourceInformationModel with one connection per URI and key pair. GenerateTextFileContent renders
 * that model as aligned text followed by fixed setup instructions. Nothing is written when no path
 * base is given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.NonEvents.Extensions;

public static class WebApplicationExtensions
{
    private class SourceInformationModel
    {
        public required string AgentType { get; set; }
        public required string MachineName { get; set; }
        public required string LastStarted { get; set; }
        public string Folder { get; set; }
        public required string Environment { get; set; }
        public bool DebugFlag { get; set; }
        public string Version { get; set; }
        public List<SourceInformationConnection> Connections { get; set; } = new List<SourceInformationConnection>();
    }

    /// <summary>
    /// Each connection is serialized whole as the Quick Add JSON, so its property names and values
    /// appear verbatim in the file.
    /// </summary>
    private class SourceInformationConnection
    {
        public required string Name { get; set; }
        public required string Uri { get; set; }
        public required string XApiKey { get; set; }
        public string? Description { get; set; }
        public int? PollingInterval { get; set; }
    }

    public static async Task CreateReadMeFileWhenHostingInAWindowsServiceAsync(this IHost host, string? pathBase)
    {
        // A null path base skips the readme entirely. An empty one still writes it, with URIs
        // ending at the port.
        if (pathBase == null)
        {
            return;
        }

        // GetRequiredService throws if these options or the web host environment are not
        // registered.
        var environment = host.Services.GetRequiredService<IOptions<EnvironmentSettingsModel>>().Value.Environment;
        var version = host.Services.GetRequiredService<IOptions<VersionSettingsModel>>().Value.Version;
        var env = host.Services.GetRequiredService<IWebHostEnvironment>();
        var rootPath = env.ContentRootPath;

        // Lists two connections, one through localhost and one through this machine's name. Each
        // has the path base appended and the same key value.
        var sim = GenerateModel("Gallerel.Agent.NonEvents", version, environment, false, rootPath, new Dictionary<string, string> { { $"http://localhost:8000{pathBase}", "00000000-0000-0000-0000-000000000000" }, { $"http://{Environment.MachineName}:8000{pathBase}", "00000000-0000-0000-0000-000000000000" } });

        var textFileContent = GenerateTextFileContent(sim);

        // Overwrites any existing README.txt in the content root on every start.
        await File.WriteAllTextAsync(Path.Combine(rootPath, "README.txt"), textFileContent);
    }

    private static SourceInformationModel GenerateModel(string agentType, string version, string environment, bool debugFlag, string path, Dictionary<string, string> connections)
    {
        // LastStarted is local time rendered with the invariant culture, so its format does not
        // depend on the machine's regional settings.
        var sim = new SourceInformationModel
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
            // Every connection gets the same name and a fixed polling interval of 60; only Uri and
            // XApiKey vary.
            var sic = new SourceInformationConnection
            {
                Name = $"{agentType} on {Environment.MachineName}",
                PollingInterval = 60,
                Uri = connection.Key,
                XApiKey = connection.Value
            };

            sim.Connections.Add(sic);
        }

        return sim;
    }

    private static string GenerateTextFileContent(SourceInformationModel sim)
    {
        var content = new StringBuilder();
        content.AppendLine("# This file is auto generated on startup");
        // Header values use a 20-column label width and are wrapped in single quotes.
        content.AppendLine(PadString("Agent Type", sim.AgentType, 20, "'"));
        content.AppendLine(PadString("Machine Name", sim.MachineName, 20, "'"));
        content.AppendLine(PadString("Last Started", sim.LastStarted, 20, "'"));
        content.AppendLine(PadString("Folder", sim.Folder, 20, "'"));
        content.AppendLine(PadString("Environment", sim.Environment, 20, "'"));
        content.AppendLine(PadString("Version", sim.Version, 20, "'"));

        var m = 1;
        foreach (var connection in sim.Connections)
        {
            content.AppendLine();
            content.AppendLine($"-- API Connection: #{m++} --");
            content.AppendLine(PadString("Service URI", connection.Uri, 21));
            content.AppendLine(PadString("Authentication Key", connection.XApiKey, 21));
            // This is the default System.Text.Json output of the connection, including Description
            // as null.
            content.AppendLine(PadString("Quick Add", JsonSerializer.Serialize(connection), 21));
        }

        content.AppendLine();
        content.Append(@"










# In order to use this agent from Gallerel Web Client you must create a Monitor Agent Configuration that points to one of the API Connections listed above:
1. Add/Modify a Monitoring Agent Configuration: https://documentation.vendor.example/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/2.%20Monitor%20Agents/Features/Add%20or%20manage%20Monitor%20Agent
    1.1 Use the Quick Add information to get you started with ease
2.  Enter a polling interval for this source. A short poll interval might affect performance, tune this setting according to your needs and resources.
3.  Save
4. Use Remote Configuration to configure the Agent: https://documentation.vendor.example/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/2.%20Monitor%20Agents/Features/How%20do%20I%20configure%20a%20Monitor%20Agent
5. Create Monitor Views for your business/stakeholders: https://documentation.vendor.example/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/1.%20Monitor%20Views/Features/Add%20or%20manage%20Monitor%20View
6. Stay secure and efficient, make sure to update the Agent from time to time


Send feedback and bug reports to:
support@vendor.example");
        return content.ToString();
    }

    /// <summary>
    /// Builds the title and a colon, then spaces up to spaceLength, then the value between two
    /// copies of the quote string. For example, Version with width 20 and quote ' gives "Version:
    /// ", 13 spaces, then 'value'. The title must not be longer than spaceLength, because a
    /// negative count makes the string constructor throw.
    /// </summary>
    private static string PadString(string title, string value, int spaceLength, string fnuttValue = "")
    {
        var format = "{0}: {1}{2}{3}{2}";
        var paddedString = string.Format(format, title, new string(' ', spaceLength - title.Length), fnuttValue, value);
        return paddedString;
    }
}
