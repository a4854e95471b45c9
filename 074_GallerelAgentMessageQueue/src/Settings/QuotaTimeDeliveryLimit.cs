/*
 * Adds delivery-count thresholds with their own evaluation type, which Newtonsoft writes as the
 * enum name.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.MessageQueue.Settings;

public class QuotaTimeDeliveryLimit : QuotaTimeLimit
{
    public int WarningDeliveryCount { get; set; }

    public int ErrorDeliveryCount { get; set; }

    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public EvaluationType DeliveryCountEvaluationType { get; set; }
}
