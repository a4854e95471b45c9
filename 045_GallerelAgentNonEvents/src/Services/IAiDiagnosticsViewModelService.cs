using Gallerel.Agent.NonEvents.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.NonEvents.Models.ViewModels;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Builds AI Diagnostics page view models from AI Diagnostics monitoring
/// results.
/// </summary>
public interface IAiDiagnosticsViewModelService
{
    /// <summary>
    /// Builds the detail page view model for the supplied AI Diagnostics
    /// result.
    /// </summary>
    /// <param name="result">The dashboard snapshot.</param>
    /// <param name="settings">AI diagnostics settings used to translate impact levels.</param>
    /// <returns>The detail page view model.</returns>
    AiDiagnosticsDetailsViewModel BuildDetails(AIDiagnosticsResult result, AiDiagnosticsSettingsModel settings);

    /// <summary>
    /// Builds an error-page view model from a caught exception.
    /// </summary>
    /// <param name="ex">The caught exception.</param>
    /// <returns>The error page view model.</returns>
    AiDiagnosticsDetailsViewModel BuildErrorDetails(Exception ex);
}
