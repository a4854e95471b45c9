/*
 * Adds integer error and warning quotas to the inherited limits.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class QuotaLimit : Limit
{
    #region Public Properties

    public int ErrorQuota { get; set; }
    public int WarningQuota { get; set; }

    #endregion
}
