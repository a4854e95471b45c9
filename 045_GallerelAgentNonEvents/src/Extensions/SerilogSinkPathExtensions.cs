using Microsoft.Extensions.Configuration;

namespace Gallerel.Agent.NonEvents.Extensions;

/// <summary>
/// Roots relative Serilog sink paths at the app's content root because configured sinks are built before DI supplies IHostEnvironment.
/// </summary>
public static class SerilogSinkPathExtensions
{
    /// <summary>
    /// Returns configuration with relative file/NDJSON sink paths rooted at contentRootPath.
    /// </summary>
    public static IConfiguration WithSinkPathsRootedAt(this IConfiguration configuration, string sectionName, string contentRootPath)
    {
        var sinkPathOverrides = new Dictionary<string, string?>();

        foreach (var sink in configuration.GetSection(sectionName + ":WriteTo").GetChildren())
        {
            var path = sink["Args:path"];

            // Blank paths are skipped so a sink switched off with an empty path stays off.
            if (!string.IsNullOrWhiteSpace(path) && !Path.IsPathFullyQualified(path))
            {
                // Resolves against contentRootPath rather than the process working directory, so
                // "logs/agent.log" with root "/srv/app" becomes "/srv/app/logs/agent.log".
                sinkPathOverrides[sink.Path + ":Args:path"] = Path.GetFullPath(path, contentRootPath);
            }
        }

        if (sinkPathOverrides.Count == 0)
        {
            return configuration;
        }

        // Preserve disable markers by copying explicit empty-string values alongside rooted paths.
        foreach (var (key, value) in configuration.GetSection(sectionName).AsEnumerable())
        {
            if (value == string.Empty)
            {
                // TryAdd never replaces a rooted path already recorded.
                sinkPathOverrides.TryAdd(key, value);
            }
        }

        // The in-memory source is added last so its keys win. The caller keeps ownership of the
        // original configuration.
        return new ConfigurationBuilder()
            .AddConfiguration(configuration, shouldDisposeConfiguration: false)
            .AddInMemoryCollection(sinkPathOverrides)
            .Build();
    }
}
