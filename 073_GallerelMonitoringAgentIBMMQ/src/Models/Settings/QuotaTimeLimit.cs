namespace Gallerel.MonitoringAgent.IBMMQ.Models.Settings
{
    /// <summary>
    /// The quotas are checked by EvaluateQuota to lie in 0-100, with WarningQuota no larger than
    /// ErrorQuota.
    /// </summary>
    public class QuotaTimeLimit : TimeLimit
    {
        public EvaluationType EvaluationType { get; set; }

        public int WarningQuota { get; set; }

        public int ErrorQuota { get; set; }
    }

    /// <summary>
    /// EvaluateQuota validates quotas only for these two values, so any member added here skips
    /// quota validation.
    /// </summary>
    public enum EvaluationType
    {
        ComesFirst,
        Percent
    }
}
