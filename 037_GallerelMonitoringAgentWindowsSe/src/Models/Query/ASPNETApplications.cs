using ORMi;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Query;

/// <summary>
/// Performance counters for one web application, read from the management interface.
/// </summary>
[WMIClass("Win32_PerfFormattedData_ASPNET_ASPNETApplications")]
public class ASPNETApplications : WMIInstance
{
    #region Properties

    /// <summary>
    ///     Gets or sets the application name.
    /// </summary>
    /// <value>The application name.</value>
    [WMIProperty("Name")]
    public string Name { get; set; }

    /// <summary>
    ///     Gets or sets the number of requests per second.
    /// </summary>
    /// <value>
    ///     The number of requests per second.
    /// </value>
    [WMIProperty("RequestsPerSec")]
    public int RequestsPerSec { get; set; }

    /// <summary>
    ///     Gets or sets the number of requests in the application queue.
    /// </summary>
    /// <value>
    ///     The number of requests in the application queue.
    /// </value>
    [WMIProperty("RequestsInApplicationQueue")]
    public int RequestsInApplicationQueue { get; set; }

    /// <summary>
    ///     Gets or sets the number of errors unhandled during execution.
    /// </summary>
    /// <value>
    ///     The number of errors unhandled during execution.
    /// </value>
    [WMIProperty("ErrorsUnhandledDuringExecution")]
    public int ErrorsUnhandledDuringExecution { get; set; }

    /// <summary>
    ///     Gets or sets the total number of errors per second.
    /// </summary>
    /// <value>
    ///     The total number of errors per second.
    /// </value>
    [WMIProperty("ErrorsTotalPerSec")]
    public int ErrorsTotalPerSec { get; set; }

    #endregion
}
