namespace Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Models
{
    /// <summary>
    /// Describes a queued message as it travels through the pipeline. The error handler reads Dlq
    /// as the target queue name, plus the organization, region and EU flag needed to post the body.
    /// </summary>
    public class AnypointMqMessageType
    {
        public string MessageId { get; set; }

        public string LockId { get; set; }

        public string Body { get; set; }                  // raw text / xml / json

        public string Dlq { get; set; }

        public string OrganizationId { get; set; }

        public string RegionID{ get; set; }

        /// <summary>
        /// The internal setter means only code in the same assembly can set this flag.
        /// </summary>
        public bool IsEuPanel { get; internal set; }
    }
}
