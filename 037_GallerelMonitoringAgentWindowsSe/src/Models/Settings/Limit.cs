/*
 * Base pair of error and warning thresholds held as 64-bit integers.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class Limit
{
    #region Public Properties

    public long ErrorLimit { get; set; }
    public long WarningLimit { get; set; }

    #endregion
}
