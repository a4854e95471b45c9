/*
 * Holds one expected exit code as text rather than as a number.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class ExitCode
{
    #region Public Properties

    public string Value { get; set; }

    #endregion
}
