/*
 * Parses a time interval id from the view's URI, fetches the Log View only when one is found, and
 * throws FlowSearchRequestException with reason PresetTimeInterval when SelectsPreset confirms
 * that the Log View has a time interval configuration.
 */
using System.Diagnostics.CodeAnalysis;
using Gallerel.Agent.NonEvents.Models.Settings.Interfaces;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Guards Flow Search requests against Log Views that define a time interval configuration.
/// </summary>
public static class PresetTimeIntervalGuard
{
    /// <summary>
    /// Tells whether the URI selects a preset time interval (timeIntervalId with a non-empty value) and the Log View has time interval presets configured.
    /// </summary>
    public static bool SelectsPreset(int? timeIntervalId, [NotNullWhen(true)] TimeIntervalConfig? config)
    {
        // Both parts must hold: an id without a configuration, or a configuration without an id,
        // gives false. NotNullWhen(true) lets callers use config without a null check after true.
        return timeIntervalId.HasValue && config != null;
    }

    /// <summary>
    /// Fails fast localy when the configured Log View API URI would make the Web API ignore the time window the agent asks for.
    /// </summary>
    /// <param name="logViewService">Loads and caches Log View definitions from the Web API.</param>
    /// <param name="view">The Flow Search view configuration, URI included.</param>
    /// <param name="cancellationToken">Cancellation token for the Log View fetch.</param>
    public static async Task ThrowIfPresetSelectedAsync(ILogViewService logViewService, IBaseView view, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(logViewService);
        ArgumentNullException.ThrowIfNull(view);

        // A null URI is parsed as empty, and a URI without an id returns here before any Log View
        // fetch.
        if (FlowSearchHelper.GetTimeIntervalId(view.URI ?? string.Empty) is not int timeIntervalId)
        {
            return;
        }

        LogView? logView = await logViewService.GetLogView(view, cancellationToken).ConfigureAwait(false);

        // A null Log View gives a null configuration, so the search goes ahead.
        if (!SelectsPreset(timeIntervalId, logView?.TimeIntervalConfig))
        {
            return;
        }

        // The URI is passed through SanitizeUri before it goes into the message.
        throw new FlowSearchRequestException(
            FlowSearchFailureReason.PresetTimeInterval,
            $"The configured Log View API URI selects the preset time interval {timeIntervalId} of a Log View with a time interval configuration, so the Web API would search that preset instead of the window the agent asks for: '{LogApiResponseException.SanitizeUri(view.URI)}'",
            null);
    }
}
