/*
 * Writes a README.txt into the host's content root describing the running agent: machine, start
 * time, folder, environment, version and two API connections. The extension method reads settings
 * and the content root from the host's services. GenerateModel packs those values into the private
 * model classes, and GenerateTextFileContent renders the model through PadString into aligned
 * lines followed by fixed setup instructions. The finished text is written to disk in one call.
 */
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.Settings;
using System.Globalization;

namespace Gallerel.Agent.NonEvents.Extensions;

public static class WebApplicationExtensions
{
	public static async Task CreateReadMeFileWhenHostingInAWindowsServiceAsync(this IHost host, string pathBase)
	{
		// Only null stops the write. An empty pathBase still writes the file, with URIs that have
		// no base path.
		if (pathBase == null) return;

		// enviroment holds the configured environment name, while environment holds the web host
		// environment that supplies the content root.
		var enviroment = host.Services.GetRequiredService<IOptions<EnvironmentSettingsModel>>().Value.Environment;
		var version = host.Services.GetRequiredService<IOptions<VersionSettingsModel>>().Value.Version;
		var environment = host.Services.GetRequiredService<IWebHostEnvironment>();

		var path = environment.ContentRootPath;

		// Adds two connections on port 8000, one for localhost and one for the machine name, each
		// with pathBase appended and the same key string.
		var sim = GenerateModel(
			"Gallerel.Agent.NonEvents",
			version,
			enviroment,
			false,
			path,
			new() {
					{ "http://localhost:8000" + pathBase, "API_KEY_PLACEHOLDER" },
					{ "http://" + Environment.MachineName + ":8000" + pathBase, "API_KEY_PLACEHOLDER" }
			});

		var content = GenerateTextFileContent(sim);

		// Any existing README.txt in the content root is overwritten on each call.
		await File.WriteAllTextAsync(Path.Combine(path, "README.txt"), content);
	}

	private static SourceInformationModel GenerateModel(string agentType, string version, string environment, bool debugFlag, string path, Dictionary<string, string> connections)
	{
		// LastStarted is the local time at model creation, formatted with the invariant culture so
		// the text does not depend on machine locale.
		SourceInformationModel sim = new()
		{
			AgentType = agentType,
			MachineName = Environment.MachineName,
			LastStarted = DateTime.Now.ToString(CultureInfo.InvariantCulture),
			Folder = path,
			Environment = environment,
			DebugFlag = debugFlag,
			Version = version
		};

		// Each dictionary entry becomes one connection, with the URI from the key, the API key
		// from the value and a fixed polling interval of 60.
		foreach (var connection in connections)
		{
			var con = new SourceInformationConnection()
			{
				Name = agentType + " on " + Environment.MachineName,
				PollingInterval = 60,
				Uri = connection.Key,
				XApiKey = connection.Value
			};

			sim.Connections.Add(con);
		}
		return sim;
	}

	private static string GenerateTextFileContent(SourceInformationModel sim)
	{
		var builder = new System.Text.StringBuilder();

		builder.AppendLine("# This file is auto generated on startup");
		builder.AppendLine(PadString("Agent Type", sim.AgentType, 20, "'"));
		builder.AppendLine(PadString("Machine Name", sim.MachineName, 20, "'"));
		builder.AppendLine(PadString("Last Started", sim.LastStarted, 20, "'"));
		builder.AppendLine(PadString("Folder", sim.Folder, 20, "'"));
		builder.AppendLine(PadString("Environment", sim.Environment, 20, "'"));
		builder.AppendLine(PadString("Version", sim.Version, 20, "'"));

		// Numbers the connection sections from 1 in list order.
		var i = 1;
		foreach (var conn in sim.Connections)
		{
			builder.AppendLine();
			builder.AppendLine($"-- API Connection: #{i++} --");
			builder.AppendLine(PadString("Service URI", conn.Uri, 21));
			builder.AppendLine(PadString("Authentication Key", conn.XApiKey, 21));
			// Serializes the whole connection with default System.Text.Json options. This gives
			// PascalCase property names, with Description written as null and Name as the agent
			// type plus " on " plus the machine name.
			builder.AppendLine(PadString("Quick Add", System.Text.Json.JsonSerializer.Serialize(conn), 21));
		}

		builder.AppendLine();
		// Raw string literal: the indentation before the closing quotes is stripped from every
		// line, and the leading blank lines push the instructions below the generated fields.
		builder.Append("""











		# In order to use this agent from Gallerel Web Client you must create a Monitor Agent Configuration that points to one of the API Connections listed above:
		1. Add/Modify a Monitoring Agent Configuration: https://docs.vendor.example/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/2.%20Monitor%20Agents/Features/Add%20or%20manage%20Monitor%20Agent
		    1.1 Use the Quick Add information to get you started with ease
		2.  Enter a polling interval for this source. A short poll interval might affect performance, tune this setting according to your needs and resources.
		3.  Save
		4. Use Remote Configuration to configure the Agent: https://docs.vendor.example/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/2.%20Monitor%20Agents/Features/How%20do%20I%20configure%20a%20Monitor%20Agent
		5. Create Monitor Views for your business/stakeholders: https://docs.vendor.example/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/1.%20Monitor%20Views/Features/Add%20or%20manage%20Monitor%20View
		6. Stay secure and efficient, make sure to update the Agent from time to time


		Send feedback and bug reports to:
		support@vendor.example
		""");

		return builder.ToString();
	}

	/// <summary>
	/// Builds "title: " plus padding plus the value wrapped in fnuttValue. For "Version" with 20,
	/// that is 13 spaces. spaceLength must not be less than the title length, or the space string
	/// cannot be created. A null value renders as empty.
	/// </summary>
	private static string PadString(string title, string value, int spaceLength, string fnuttValue = "")
	{
		return string.Format("{0}: {1}{2}{3}{2}", title, new string(' ', spaceLength - title.Length), fnuttValue, value);
	}

	/// <summary>
	/// DebugFlag is set on the model but not written into the text output.
	/// </summary>
	class SourceInformationModel
	{
		public required string AgentType { get; set; }
		public required string MachineName { get; set; }
		public required string LastStarted { get; set; }
		public string? Folder { get; set; }
		public required string Environment { get; set; }
		public bool DebugFlag { get; set; }
		public string? Version { get; set; }
		public List<SourceInformationConnection> Connections { get; set; } = new();
	}

	class SourceInformationConnection
	{
		public required string Name { get; set; }
		public required string Uri { get; set; }
		public required string XApiKey { get; set; }
		public string? Description { get; set; }
		public int? PollingInterval { get; set; }
	}
}
