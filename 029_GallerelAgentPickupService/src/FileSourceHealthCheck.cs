/*
 * Checks folder sources from the current settings. Every enabled folder must name a backout folder
 * that is not null, empty or whitespace, and disabled folders are ignored. When there are no
 * folders, or none is enabled, the result is healthy.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Options;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Agent.PickupService.Core.Models;

public class FileSourceHealthCheck : IHealthCheck
{
    private readonly IOptionsMonitor<SettingsModel> _settings;
    public FileSourceHealthCheck(IOptionsMonitor<SettingsModel> settings)
    {
        _settings = settings;
    }
    public Task<HealthCheckResult> CheckHealthAsync(
        HealthCheckContext context,
        CancellationToken cancellationToken = default)
    {
        // If any FileSource is enabled, BackoutFolder must not be null/empty
        var enabled = _settings.CurrentValue.Folders.Where(f => f.Enabled).ToList();
        foreach (var fs in enabled)
        {
            if (string.IsNullOrWhiteSpace(fs.BackoutFolder))
            {
                // The check returns at the first offending folder, so the message names only one
                // folder even when several lack a backout folder.
                return Task.FromResult(HealthCheckResult.Unhealthy(
                    $"Folder {fs.Folder} has no BackoutFolder configured."));
            }
        }
        return Task.FromResult(HealthCheckResult.Healthy("All file sources are healthy."));
    }
}
