/*
 * A named target address with a duration and warning and error thresholds held as doubles.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class PingOptions : NamedOptions
{
    #region Public Properties

    public string Address { get; set; }
    public int Duration { get; set; }
    public double WarningLimit { get; set; }
    public double ErrorLimit { get; set; }

    #endregion
}
