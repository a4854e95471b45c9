using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.ViewModels;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Builds the read-only diagnostics report of one Non-Event resource.
/// </summary>
public interface INonEventDiagnosticsService
{
    Task<NonEventDiagnosticsViewModel> BuildNonEventDiagnosticsAsync(string resourceName, string categoryName, string applicationName,
        int rowsPerBlock, DurationStatistics statistics, CancellationToken cancellationToken = default);
}
