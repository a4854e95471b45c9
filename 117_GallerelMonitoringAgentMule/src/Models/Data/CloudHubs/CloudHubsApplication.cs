using System;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.Mule.Models.Data.CloudHubs
{
    /// <summary>
    /// A CloudHub application (GET applications); its name is the Domain, LastUpdateTime is Unix
    /// milliseconds (UTC).
    /// </summary>
    public class CloudHubsApplication
    {
        public string Domain { get; set; }

        public string FullDomain { get; set; }

        public string Status { get; set; }

        public string Region { get; set; }

        public CloudHubWorkers Workers { get; set; }

        public long LastUpdateTime { get; set; }

        public DateTimeOffset LastUpdateDateTimeOffset => DateTimeOffset.FromUnixTimeMilliseconds(LastUpdateTime);

        public string FormattedLocalLastUpdateTime { get; set; }

        public string FormattedUTCLastUpdateTime { get; set; }
    }

    public class CloudHubWorkers
    {
        public int Amount { get; set; }

        public CloudHubWorkerType Type { get; set; }
    }

    public class CloudHubWorkerType
    {
        public string Name { get; set; }

        public double Weight { get; set; }
    }

    /// <summary>
    /// One log record of a CloudHub application (GET applications/{domain}/logs).
    /// </summary>
    public class CloudHubLogs
    {
        public string RecordId { get; set; }

        public string DeploymentId { get; set; }

        public string InstanceId { get; set; }

        [JsonProperty("event")]
        public Event Events { get; set; }
    }

    /// <summary>
    /// The logged event; TimeStamp is Unix milliseconds (UTC).
    /// </summary>
    public class Event
    {
        public string LoggerName { get; set; }

        public string ThreadName { get; set; }

        public long TimeStamp { get; set; }

        public string Message { get; set; }

        public string Priority { get; set; }

        public DateTimeOffset DateTimeOffsetStamp => DateTimeOffset.FromUnixTimeMilliseconds(TimeStamp);

        public string FormattedLocalTimeStamp { get; set; }

        public string FormattedUTCTimeStamp { get; set; }
    }
}
