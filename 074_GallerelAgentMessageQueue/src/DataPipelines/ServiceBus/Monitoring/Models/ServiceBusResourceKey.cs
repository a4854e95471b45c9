/*
 * Identifies a monitored Service Bus entity by kind, configuration and up to three name parts. The
 * record gives value equality over all five fields.
 */
namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models
{
    /// <summary>
    /// Uniquely identifies a Service Bus resource key.
    /// </summary>
    public sealed record ServiceBusResourceKey(
        ServiceBusResourceKind Kind,
        Guid ConfigurationId,
        string Part1,
        string Part2,
        string? Part3 = null)
    {
        /// <summary>
        /// The output omits ConfigurationId, so keys from different configurations can print the
        /// same. Part3 appears only when it is non-null.
        /// </summary>
        public override string ToString()
        {
            if (Part3 != null)
            {
                return $"{Kind}: [{Part1} / {Part2} / {Part3}]";
            }

            return $"{Kind}: [{Part1} / {Part2}]";
        }
    }
}
