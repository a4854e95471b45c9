using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config.Interfaces;

/// <summary>
/// Interface IResource
/// </summary>
/// <seealso cref="IMonitorItem" />
public interface IResource : IMonitorItem
{
    /// <summary>
    /// Gets or sets the Application.
    /// </summary>
    /// <value>The Application.</value>
    Application Application { get; set; }

    /// <summary>
    /// Gets or sets the auto healing.
    /// </summary>
    /// <value>The auto healing.</value>
    List<AutoHealing> AutoHealings { get; set; }

    /// <summary>
    /// Gets or sets the Category.
    /// </summary>
    /// <value>The Category.</value>
    Category Category { get; set; }

    /// <summary>
    /// Gets or sets the error code.
    /// </summary>
    /// <value>The error code.</value>
    int ErrorCode { get; set; }

    /// <summary>
    /// Gets or sets the expected error status.
    /// </summary>
    /// <value>The expected error status.</value>
    MonitorStatusCode? ExpectedErrorStatusCode { get; set; }

    /// <summary>
    /// Gets or sets the expected ok.
    /// </summary>
    /// <value>The expected ok.</value>
    MonitorStatusCode? ExpectedOkStatusCode { get; set; }

    /// <summary>
    /// Gets the expected state.
    /// </summary>
    /// <value>The expected state.</value>
    MonitorStatusCode ExpectedStatusCode { get; }

    /// <summary>
    /// Gets or sets the expected unavailable status.
    /// </summary>
    /// <value>The expected unavailable status.</value>
    MonitorStatusCode? ExpectedUnavailableStatusCode { get; set; }

    /// <summary>
    /// Gets or sets the expected warning status.
    /// </summary>
    /// <value>The expected warning status.</value>
    MonitorStatusCode? ExpectedWarningStatusCode { get; set; }

    /// <summary>
    /// Gets or sets the log.
    /// </summary>
    /// <value>The log.</value>
    string LogText { get; set; }

    /// <summary>
    /// Gets or sets the resource identifier.
    /// </summary>
    /// <value>The resource identifier.</value>
    int? ResourceId { get; set; }

    /// <summary>
    /// Gets or sets the monitor item.
    /// </summary>
    /// <value>The monitor item.</value>
    MonitorAgent MonitorAgent { get; set; }

    /// <summary>
    /// Gets or sets the status.
    /// </summary>
    /// <value>The status.</value>
    int Status { get; set; }

    /// <summary>
    /// Gets or sets the status code.
    /// </summary>
    /// <value>The status code.</value>
    MonitorStatusCode StatusCode { get; set; }

    /// <summary>
    /// Gets or sets the previous status.
    /// </summary>
    /// <value>The previous status.</value>
    MonitorStatusCode PreviousStatusCode { get; set; }

    /// <summary>
    /// Gets the using auto healing.
    /// </summary>
    /// <value>The using auto healing.</value>
    bool UsingAutoHealing { get; }

    /// <summary>
    /// Gets a value indicating whether [using expected state].
    /// </summary>
    /// <value><c>true</c> if [using expected state]; otherwise, <c>false</c>.</value>
    bool UsingExpectedState { get; }
}
