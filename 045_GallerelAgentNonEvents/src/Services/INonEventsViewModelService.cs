using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Requests;
using Gallerel.Agent.NonEvents.Models.ViewModels;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Interface for building NonEvents ViewModels.
/// </summary>
public interface INonEventsViewModelService
{
    /// <summary>
    /// Builds a RunTimeStatsViewModel for displaying Agent runtime statistics.
    /// </summary>
    /// <param name="resourceName">Name of the Agent instance.</param>
    /// <param name="statistics">The duration statistics for the Agent.</param>
    /// <returns>A fully populated ViewModel ready for View rendering.</returns>
    RunTimeStatsViewModel BuildAgentRunTimeStats(string resourceName, DurationStatistics statistics);

    /// <summary>
    /// Builds a FullIntervalViewModel for displaying Full Interval details.
    /// </summary>
    /// <param name="resourceName">Agents Name e.g "MyAgent"</param>
    /// <param name="cancellationToken">The cancellation token to observe.</param>
    /// <returns>A fully populated ViewModel ready for View rendering.</returns>
    Task<FullIntervalViewModel> BuildFullIntervalDetailsAsync(string resourceName, bool showNames = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// Builds a FullIntervalEditViewModel for displaying Full Interval edit form.
    /// </summary>
    /// <param name="resourceName">Agents Name e.g "MyAgent"</param>
    /// <param name="cancellationToken">The cancellation token to observe.</param>
    /// <returns>A fully populated ViewModel ready for View rendering.</returns>
    Task<FullIntervalEditViewModel> BuildFullIntervalEditAsync(string resourceName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Builds the log view link parameters for Full Interval configurations.
    /// </summary>
    /// <param name="resourceName">Agents Name e.g "MyAgent"</param>
    /// <returns>The Log View search URL and the Log View id.</returns>
    (string LogViewSearchUrl, string LogViewId) BuildFullIntervalLogViewLink(string resourceName);

    /// <summary>
    /// Builds a PartialIntervalViewModel for displaying Partial Interval details.
    /// </summary>
    /// <param name="resourceName">Agents Name e.g "MyAgent"</param>
    /// <param name="applicationName"> Applications Name e.g "MyApplication"</param>
    /// <param name="cancellationToken">The cancellation token to observe.</param>
    /// <returns>A fully populated ViewModel ready for View rendering.</returns>
    Task<PartialIntervalViewModel> BuildPartialIntervalDetailsAsync(string resourceName, string applicationName, bool showNames = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// Builds a PartialIntervalEditViewModel for displaying Partial Interval edit form.
    /// </summary>
    /// <param name="resourceName">Agents Name e.g "MyAgent"</param>
    /// <param name="applicationName">Applications Name e.g "MyApplication"</param>
    /// <param name="cancellationToken">The cancellation token to observe.</param>
    /// <returns>A fully populated ViewModel ready for View rendering.</returns>
    Task<PartialIntervalEditViewModel> BuildPartialIntervalEditAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Builds the log view link parameters for Partial Interval configurations.
    /// </summary>
    /// <param name="resourceName">Agents Name e.g "MyAgent"</param>
    /// <param name="applicationName">Applications Name e.g "MyApplication"</param>
    /// <returns>The Log View search URL and the Log View id.</returns>
    (string LogViewSearchUrl, string LogViewId) BuildPartialIntervalLogViewLink(string resourceName, string applicationName);

    /// <summary>
    /// Builds a MonthlyIntervalViewModel for displaying Monthly Interval details.
    /// </summary>
    /// <param name="resourceName">Agents Name e.g "MyAgent".</param>
    /// <param name="applicationName">Applications Name e.g "MyApplication".</param>
    /// <param name="cancellationToken">The cancellation token to observe.</param>
    /// <returns>A fully populated ViewModel ready for View rendering.</returns>
    Task<MonthlyIntervalViewModel> BuildMonthlyIntervalDetailsAsync(string resourceName, string applicationName, bool showNames = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// Builds a MonthlyIntervalEditViewModel for displaying Monthly Interval edit form.
    /// </summary>
    /// <param name="resourceName">Agents Name e.g "MyAgent".</param>
    /// <param name="applicationName">Applications Name e.g "MyApplication".</param>
    /// <param name="cancellationToken">The cancellation token to observe.</param>
    /// <returns>A fully populated ViewModel ready for View rendering.</returns>
    Task<MonthlyIntervalEditViewModel> BuildMonthlyIntervalEditAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Builds the log view link parameters for Monthly Interval configurations.
    /// </summary>
    /// <param name="resourceName">Agents Name e.g "MyAgent".</param>
    /// <param name="applicationName">Applications Name e.g "MyApplication".</param>
    /// <returns>The Log View search URL and the Log View id.</returns>
    (string LogViewSearchUrl, string LogViewId) BuildMonthlyIntervalLogViewLink(string resourceName, string applicationName);

    string BuildMonthlyIntervalNextPeriod(string resourceName, string applicationName);

    /// <summary>
    /// Builds an EventGroupListViewModel for displaying AckNak details.
    /// </summary>
    /// <param name="resourceName">Agents Name e.g "MyAgent"</param>
    /// <param name="cancellationToken">The cancellation token to observe.</param>
    /// <returns>A fully populated ViewModel ready for View rendering.</returns>
    Task<EventGroupListResult> BuildAckNakDetailsAsync(string resourceName, bool showNames = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// Builds an EventGroupListViewModel for displaying AckNak missing events.
    /// </summary>
    /// <param name="resourceName">Agents Name e.g "MyAgent"</param>
    /// <param name="cancellationToken">The cancellation token to observe.</param>
    /// <returns>A fully populated ViewModel ready for View rendering.</returns>
    Task<EventGroupListResult> BuildAckNakMissingAsync(string resourceName, AckNakPageRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Builds an EventGroupListViewModel for displaying delayed AckNak events.
    /// </summary>
    /// <param name="resourceName">Agents Name e.g "MyAgent"</param>
    /// <param name="cancellationToken">The cancellation token to observe.</param>
    /// <returns>A fully populated ViewModel ready for View rendering.</returns>
    Task<EventGroupListResult> BuildAckNakDelayedAsync(string resourceName, AckNakPageRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Builds an AckNakDiagnosticsViewModel for the read-only diagnostics
    /// page.
    /// </summary>
    /// <param name="resourceName">The configuration name.</param>
    /// <param name="request">The diagnostics filter form input.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The built ViewModel (the controller renders the diagnostics
    /// template with it), or null when the monitor is not found (404).</returns>
    Task<AckNakDiagnosticsViewModel> BuildAckNakDiagnosticsAsync(string resourceName, AckNakDiagnosticsRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Builds the log view link for AckNak configurations.
    /// </summary>
    /// <param name="resourceName">Agents Name e.g "MyAgent"</param>
    /// <returns>The Log View search URL and the Log View id.</returns>
    (string LogViewSearchUrl, string LogViewId) BuildAckNakLogViewLink(string resourceName);
}
