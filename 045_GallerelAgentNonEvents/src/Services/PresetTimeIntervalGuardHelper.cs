/*
 * Checks a Log View's time interval configuration around a window search so configuration errors
 * are reported with a specific message. ThrowIfPresetSelectedAsync runs before the search. It
 * reads the timeIntervalId from the view's URI and fetches the Log View only when an ID is
 * present. It throws if the Log View has any time interval configuration.
 * ThrowIfWindowRefusedAsync runs after a search has failed and only for URIs without an ID. It
 * throws when the configuration disallows detailed time search and attaches the search failure as
 * the cause. Both receive the fetch as a delegate, so it runs lazily and only when needed.
 */
using Gallerel.Agent.NonEvents.Models.Settings.Interfaces;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
///     Client-side preflight that fails a configuration mistake before any request is
///     sent — the client mirror of the Web API's <c>PresetTimeIntervalGuard</c>.
/// </summary>
/// <remarks>
///     The Web API's guard is the authoritative check and still answers every direct
///     client; this one only answers better: reasoning with the Log View's time interval
///     configuration it has just fetched, the agent can name the offending setting
///     instead of forwarding a refusal whose remediation is two API configurations away.
/// </remarks>
public static class PresetTimeIntervalGuardHelper
{
    /// <summary>
    ///     Whether the API URI selects a preset interval (its <c>timeIntervalId</c> query
    ///     parameter) of a Log View that has a time interval configuration.
    /// </summary>
    public static bool SelectsPreset(int? timeIntervalId, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] TimeIntervalConfig? config)
        => timeIntervalId.HasValue && config is not null;

    /// <summary>
    ///     Whether the Log View's time interval configuration refuses the agent's window:
    ///     the URI carries no preset reference and the configuration disallows detailed
    ///     time search.
    /// </summary>
    public static bool RefusesAgentWindow(int? timeIntervalId, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] TimeIntervalConfig? config)
        => !timeIntervalId.HasValue && config is { AllowDetailedTimeSearch: false };

    /// <summary>
    ///     Fails fast when the configured API URI selects a preset time interval of a Log
    ///     View with a time interval configuration — a search with a preset selector
    ///     cannot honour the window the agent asks for, so the Web API would search the
    ///     preset instead.
    /// </summary>
    /// <param name="getLogView">
    ///     The cached Log View fetch. A failed fetch propagates: the agent cannot reason
    ///     about the configuration.
    /// </param>
    /// <param name="view">The view whose configured URI is checked.</param>
    /// <exception cref="FlowSearchRequestException">
    ///     The URI selects a preset interval of a configured Log View — a capability
    ///     mismatch decided before any search request is sent.
    /// </exception>
    public static async Task ThrowIfPresetSelectedAsync(
        Func<Task<LogView?>> getLogView,
        IBaseView view)
    {
        ArgumentNullException.ThrowIfNull(getLogView);
        ArgumentNullException.ThrowIfNull(view);

        // No preset selector in the URI needs nothing from the Web API at all: skip the
        // fetch entirely.
        if (FlowSearchHelper.GetTimeIntervalId(view.URI ?? string.Empty) is not { } timeIntervalId)
        {
            return;
        }

        // Unlike the post-search guard, a failing fetch propagates here.
        var logView = await getLogView().ConfigureAwait(false);
        // With timeIntervalId 3 and a Log View carrying any TimeIntervalConfig, this throws. A
        // null Log View or a null configuration returns without error.
        if (!SelectsPreset(timeIntervalId, logView?.TimeIntervalConfig))
        {
            return;
        }

        // No inner exception is attached because no search has been sent yet. The URI is passed
        // through SanitizeUri before it goes into the message.
        throw new FlowSearchRequestException(
            FlowSearchFailureReason.PresetTimeInterval,
            $"The configured Log View API URI selects the preset time interval {timeIntervalId} of a Log View with a time interval configuration, so the Web API would search that preset instead of the window the agent asks for: '{LogApiResponseException.SanitizeUri(view.URI)}'",
            null);
    }

    /// <summary>
    ///     On the agent the window is primary: a Log View whose time interval
    ///     configuration disallows detailed time search refuses every date window
    ///     search — reported client-side, naming the configuration, instead of
    ///     forwarding the Web API's refusal.
    /// </summary>
    /// <param name="getLogView">The shared Log View fetch (see
    /// <see cref="ThrowIfPresetSelectedAsync"/>).</param>
    /// <param name="view">The view whose configured URI is checked.</param>
    /// <param name="searchFailure">
    ///     The window search's own refusal, attached as the cause; this guard only adds
    ///     the verdict.
    /// </param>
    /// <exception cref="FlowSearchRequestException">
    ///     The search was refused and the configuration refuses the agent's window, with a
    ///     message naming the configuration.
    /// </exception>
    public static async Task ThrowIfWindowRefusedAsync(
        Func<Task<LogView?>> getLogView,
        IBaseView view,
        Exception searchFailure)
    {
        ArgumentNullException.ThrowIfNull(getLogView);
        ArgumentNullException.ThrowIfNull(view);
        ArgumentNullException.ThrowIfNull(searchFailure);

        // A preset-selecting URI is decided before the search is sent (the preflight
        // above), so this guard only adds the verdict for a URI without a preset selector.
        if (FlowSearchHelper.GetTimeIntervalId(view.URI ?? string.Empty) is not null)
        {
            // Returning without throwing leaves the caller to surface its own searchFailure
            // unchanged.
            return;
        }

        LogView? logView;
        try
        {
            // The fetch runs only for URIs without a preset ID, and only after a search has
            // already failed.
            logView = await getLogView().ConfigureAwait(false);
        }
        catch (Exception)
        {
            // The search's own refusal stands; a failed fetch only costs the
            // explanatory message.
            return;
        }

        var config = logView?.TimeIntervalConfig;
        // Passes null because the URI was just shown to carry no ID. The result then depends only
        // on the configuration: null, or AllowDetailedTimeSearch true, returns.
        if (!RefusesAgentWindow(null, config))
        {
            return;
        }

        // The config! assertion holds because RefusesAgentWindow returns true only for a non-null
        // configuration. The failure reason PresetTimeInterval is shared with the preflight, and
        // the search's refusal is kept as the inner exception.
        throw new FlowSearchRequestException(
            FlowSearchFailureReason.PresetTimeInterval,
            $"The Log View's time interval configuration '{config!.Name}' does not allow detailed time search, so the Web API refuses a search for the window the agent asks for: '{LogApiResponseException.SanitizeUri(view.URI)}'",
            searchFailure);
    }
}
