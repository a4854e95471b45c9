/*
 * Carries a polled message's id, lock and body, plus the dead-letter queue and location used when
 * processing fails.
 */
namespace Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Models;

public class AnypointMqMessageType
{
    public string MessageId { get; set; }
    public string LockId { get; set; }
    public string Body { get; set; }

    public string Dlq { get; set; }
    public string OrganizationId { get; set; }
    public string RegionID { get; set; }

    public bool IsEuPanel { get; internal set; }
}
