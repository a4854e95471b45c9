/*
 * Extends the quota limits with an on/off switch, a description, an evaluation type and a
 * duration.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public abstract class ConfigurableQuotaLimit : QuotaLimit
{
    #region Public Properties

    public bool Enabled { get; set; }
    public string Description { get; set; }
    public FreeEvaluationType EvaluationType { get; set; }
    public int Duration { get; set; }

    #endregion
}
