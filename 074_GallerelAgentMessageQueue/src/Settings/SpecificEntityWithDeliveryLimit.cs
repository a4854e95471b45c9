/*
 * Specific entity with delivery-count thresholds. Description and ServiceBusName are required, and
 * Newtonsoft ignores Exists.
 */
using Newtonsoft.Json;

namespace Gallerel.Agent.MessageQueue.Settings;

public class SpecificEntityWithDeliveryLimit : QuotaTimeDeliveryLimit
{
    public required string Description { get; set; }
    public required string ServiceBusName { get; set; }

    [JsonIgnore] public bool Exists { get; set; }
}
