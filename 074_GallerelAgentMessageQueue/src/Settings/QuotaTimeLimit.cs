/*
 * Common threshold set: fixed limits, time spans and quotas, with an evaluation type and an
 * auto-forward level.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.MessageQueue.Settings;

public class QuotaTimeLimit
{
    public int WarningLimit { get; set; }

    public int ErrorLimit { get; set; }

    /// <summary>
    /// StringEnumConverter applies only to Newtonsoft, which then writes the enum name instead of
    /// its number. System.Text.Json follows its own options.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public EvaluationType EvaluationType { get; set; }

    public TimeSpan WarningTimeSpan { get; set; }

    public TimeSpan ErrorTimeSpan { get; set; }

    public int WarningQuota { get; set; }

    public int ErrorQuota { get; set; }

    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public AutoForwardEvaluation AutoForwardLevel { get; set; } = AutoForwardEvaluation.Warning;
}
