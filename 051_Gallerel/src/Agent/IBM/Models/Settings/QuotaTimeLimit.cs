/*
 * Adds an evaluation type and warning and error quotas on top of TimeLimit's durations.
 */
namespace Gallerel.Agent.IBM.Models.Settings;

public class QuotaTimeLimit : TimeLimit
{
    public EvaluationType EvaluationType { get; set; }
    public int WarningQuota { get; set; }
    public int ErrorQuota { get; set; }
}
