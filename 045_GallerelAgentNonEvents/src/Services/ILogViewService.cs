using Gallerel.Agent.NonEvents.Models.Settings.Interfaces;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Loads Gallerel LogView data used by NonEvents views and editors.
/// </summary>
public interface ILogViewService
{
    /// <summary>
    /// Gets the Gallerel LogView configured for the specified setting.
    /// </summary>
    /// <param name="baseView">The setting containing the Gallerel LogView ID and impersonation settings.</param>
    /// <param name="cancellationToken">The cancellation token to observe.</param>
    /// <returns>The matching Gallerel LogView, or null if it is not found.</returns>
    Task<LogView> GetLogView(IBaseView baseView, CancellationToken cancellationToken = default);

    /// <summary>
    /// Determines if the specified setting uses lazy loading for group-by results.
    /// </summary>
    /// <param name="baseView">The setting used to reach the Gallerel FlowSearch Web API.</param>
    /// <param name="flowSearchUri">The FlowSearch URI containing __viewid.__search for look-up.</param>
    /// <param name="cancellationToken">The cancellation token to observe.</param>
    /// <returns>True when LazyLoading is enabled for the selected view; otherwise, false.</returns>
    Task<bool> IsGroupByLazyLoadingAsync(IBaseView baseView, string flowSearchUri, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets LogView fields for the specified type, filtered by display flag.
    /// </summary>
    /// <param name="baseView">The setting containing the Gallerel LogView ID and impersonation settings.</param>
    /// <param name="cancellationToken">The cancellation token to observe.</param>
    /// <returns>A list of display fields, the list is empty if nothing is found.</returns>
    Task<List<DisplayField>> GetLogViewFields(IBaseView baseView, CancellationToken cancellationToken = default);
}
