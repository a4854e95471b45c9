/*
 * Options for Windows service monitoring, with a Default factory.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class WindowsServicesOptions : BasicOptions
{
    #region Static and Public Methods

    /// <summary>
    /// Default gives an enabled set with a polling interval of 30, excludes disabled, manual and
    /// common Windows services, and holds one filter whose two patterns are empty strings. A plain
    /// new instance instead has a null filter list, false flags and a zero interval.
    /// </summary>
    public static WindowsServicesOptions Default()
    {
        var result = new WindowsServicesOptions
        {
            Enabled = true,
            PollingInterval = 30,
            IncludeDisabled = false,
            IncludeManual = false,
            WindowsServiceFilters =
            [
                new WindowsServiceFilter
                {
                    ServiceNameFilter = string.Empty,
                    DisplayNameFilter = string.Empty
                }
            ],
            ExcludeCommonWindowsServices = true
        };

        return result;
    }

    #endregion

    #region Public Properties

    public bool IncludeDisabled { get; set; }
    public bool IncludeManual { get; set; }
    public int PollingInterval { get; set; }
    public List<WindowsServiceFilter> WindowsServiceFilters { get; set; }
    public bool ExcludeCommonWindowsServices { get; set; }

    #endregion
}
