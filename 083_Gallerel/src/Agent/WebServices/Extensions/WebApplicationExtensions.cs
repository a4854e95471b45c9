using System.Text;

using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.WebServices.Extensions;

public static class WebApplicationExtensions
{
    /// <summary>
    /// When the agent runs as a Windows service (HTTP.sys on port 8000 under pathBase), writes
    /// README.txt in the content root with the address the Gallerel monitor agent configuration
    /// needs. Rewritten on every start.
    /// </summary>
    public static async Task CreateReadMeFileWhenHostingInAWindowsServiceAsync(this IHost host, string pathBase)
    {
        var environment = host.Services.GetRequiredService<IOptions<EnvironmentSettingsModel>>().Value.Environment;
        var version = host.Services.GetRequiredService<IOptions<VersionSettingsModel>>().Value.Version;
        var folder = host.Services.GetRequiredService<IWebHostEnvironment>().ContentRootPath;

        var text = new StringBuilder("# This file is auto generated on startup\n")
            .AppendLine($"Agent Type:   'Gallerel.Agent.WebServices'")
            .AppendLine($"Machine Name: '{Environment.MachineName}'")
            .AppendLine($"Last Started: '{DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture)}'")
            .AppendLine($"Folder:       '{folder}'")
            .AppendLine($"Environment:  '{environment}'")
            .AppendLine($"Version:      '{version}'")
            .AppendLine()
            .AppendLine($"Service URI:  http://localhost:8000{pathBase}")
            .AppendLine($"Service URI:  http://{Environment.MachineName}:8000{pathBase}")
            .AppendLine()
            .AppendLine("Add a Monitoring Agent Configuration in the Gallerel Web Client that points to one of the Service URIs above.");

        await File.WriteAllTextAsync(Path.Combine(folder, "README.txt"), text.ToString());
    }
}
