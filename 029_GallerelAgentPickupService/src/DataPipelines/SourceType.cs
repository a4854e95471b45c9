/*
 * Kinds of log source, used as HandledType keys by per-source handlers; the values are explicitly
 * numbered 0 to 10.
 */
namespace Gallerel.Agent.PickupService.DataPipelines;

public enum SourceType
{
    File = 0,
    EventHub = 1,
    Amqp = 2,
    BlobContainer = 3,
    Sql = 4,
    ActiveMq = 5,
    PostgreSql = 6,
    ServiceBusQueue = 7,
    AnypointMq = 8,
    AIDiagnostics = 9,
    VirtualSources = 10,
}
