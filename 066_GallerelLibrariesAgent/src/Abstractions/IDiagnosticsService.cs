using Gallerel.Libraries.Agent.Dtos.Diagnostics;

namespace Gallerel.Libraries.Agent.Abstractions;

/// <summary>
/// Represents a IDiagnosticsService
/// </summary>
public interface IDiagnosticsService
{
    /// <summary>
    /// Gets the diagnostic file.
    /// </summary>
    /// <returns></returns>
    Task<Transfer> GetDiagnosticFile();
}
