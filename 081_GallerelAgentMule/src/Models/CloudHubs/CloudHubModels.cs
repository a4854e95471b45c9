namespace Gallerel.Agent.Mule.Models.CloudHubs;

/// <summary>
/// A CloudHub application (CloudHub 1.0: GET applications) or CloudHub 2.0 deployment, named by its
/// Domain; VersionId is the id the start and stop calls address (the deployment id on CloudHub
/// 2.0, whose log calls also need the SpecificationId). LastUpdateTime is Unix milliseconds.
/// </summary>
public class CloudHubsApplication
{
    public string? Domain { get; set; }

    public string? FullDomain { get; set; }

    public string? Status { get; set; }

    public string? Region { get; set; }

    public string? VersionId { get; set; }

    public string? SpecificationId { get; set; }

    public CloudHubWorkers? Workers { get; set; }

    public long LastUpdateTime { get; set; }

    public DateTimeOffset LastUpdateDateTimeOffset => DateTimeOffset.FromUnixTimeMilliseconds(LastUpdateTime);

    public string? FormattedLocalLastUpdateTime { get; set; }

    public string? FormattedUTCLastUpdateTime { get; set; }
}

public class CloudHubWorkers
{
    public int Amount { get; set; }

    public CloudHubWorkerType? Type { get; set; }
}

public class CloudHubWorkerType
{
    public string? Name { get; set; }

    public double Weight { get; set; }
}

/// <summary>
/// One log record of a CloudHub 1.0 application (GET applications/{domain}/logs).
/// </summary>
public class CloudHubLogs
{
    public string? RecordId { get; set; }

    public string? DeploymentId { get; set; }

    public string? InstanceId { get; set; }

    [Newtonsoft.Json.JsonProperty("event")]
    public Event? Events { get; set; }
}

/// <summary>
/// A logged event; TimeStamp is Unix milliseconds (UTC) as text.
/// </summary>
public class Event
{
    public string? LoggerName { get; set; }

    public string? ThreadName { get; set; }

    public string? TimeStamp { get; set; }

    public string? Message { get; set; }

    public string? Priority { get; set; }

    public DateTimeOffset DateTimeOffsetStamp => long.TryParse(TimeStamp, out var milliseconds) ? DateTimeOffset.FromUnixTimeMilliseconds(milliseconds) : default;

    public string? FormattedLocalTimeStamp { get; set; }

    public string? FormattedUTCTimeStamp { get; set; }
}

/// <summary>
/// One log record of a CloudHub 2.0 deployment's specification.
/// </summary>
public class CloudHub2LogEntry
{
    public long Timestamp { get; set; }

    public string? Message { get; set; }

    public string? LogLevel { get; set; }

    public CloudHub2LogContext? Context { get; set; }
}

public class CloudHub2LogContext
{
    public string? Logger { get; set; }

    public string? Class { get; set; }
}
