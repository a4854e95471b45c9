namespace Gallerel.Agent.MessageQueue.Models;

/// <summary>
/// The Edit action's form for one ActiveMQ or Anypoint MQ queue; every value comes as text and is
/// parsed when it is saved.
/// </summary>
public class SpecificQueueRequest
{
    public string Description { get; set; } = string.Empty;
    public string EvaluationType { get; set; } = string.Empty;
    public string WarningLimit { get; set; } = string.Empty;
    public string ErrorLimit { get; set; } = string.Empty;
    public string WarningTimeSpan { get; set; } = string.Empty;
    public string ErrorTimeSpan { get; set; } = string.Empty;
}

/// <summary>
/// The Edit action's form for an MSMQ computer or queue: the queue and journal thresholds as text.
/// </summary>
public class MsmqSaveSpecificRequest
{
    public string Description { get; set; } = string.Empty;
    public string WarningTimeSpan { get; set; } = string.Empty;
    public string ErrorTimeSpan { get; set; } = string.Empty;
    public MsmqThresholdRequest? MessageQueue { get; set; }
    public MsmqThresholdRequest? Journal { get; set; }

    public class MsmqThresholdRequest
    {
        public string EvaluationType { get; set; } = string.Empty;
        public string WarningLimit { get; set; } = string.Empty;
        public string ErrorLimit { get; set; } = string.Empty;
        public string WarningQuota { get; set; } = string.Empty;
        public string ErrorQuota { get; set; } = string.Empty;
    }
}

/// <summary>
/// The PostMessage action's body for an ActiveMQ queue.
/// </summary>
public class PostMessageRequest
{
    public string QueueName { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string? CorrelationId { get; set; }
    public bool ForcePersistence { get; set; }
    public List<RepairMessageRequest.RequestHeader> Context { get; set; } = [];

    /// <summary>
    /// The message text to send.
    /// </summary>
    public string GetString => Message;
}

/// <summary>
/// The PostMessage action's body for an MSMQ queue.
/// </summary>
public class MsmqPostMessageRequest
{
    public string? Label { get; set; }
    public string? Message { get; set; }
    public bool IsTransactional { get; set; }
    public string? FormatterName { get; set; }
    public string? Encoding { get; set; }
}

/// <summary>
/// A message as the repair and resubmit actions carry it: body, correlation id and headers.
/// </summary>
public class RepairMessageRequest
{
    public string MessageId { get; set; } = string.Empty;
    public byte[] Message { get; set; } = [];
    public string? CorrelationId { get; set; }
    public bool ForcePersistence { get; set; }
    public string? SessionId { get; set; }
    public List<RequestHeader> Context { get; set; } = [];

    public class RequestHeader
    {
        public string Name { get; set; } = string.Empty;
        public string? Value { get; set; }
    }
}

/// <summary>
/// The messages a delete action removes, with the queue tab (MSMQ) they are listed on.
/// </summary>
public class DeleteMessageRequest
{
    public string[] Identifiers { get; set; } = [];
    public string? Tab { get; set; }
}

/// <summary>
/// The messages a repair action opens.
/// </summary>
public class MessageToManageProperties
{
    public List<string> Identifiers { get; set; } = [];
}

/// <summary>
/// The resource groups of one Azure subscription that are to be monitored.
/// </summary>
public class MonitoredResourceGroups
{
    public string SubscriptionId { get; set; } = string.Empty;
    public List<string> ResourceGroupNames { get; set; } = [];
}

/// <summary>
/// The Service Bus messages a repair action opens: sequence numbers, tab and body encoding.
/// </summary>
public class EditMessageProperties
{
    [Newtonsoft.Json.JsonProperty("identifiers")]
    public List<long> Identifiers { get; set; } = [];

    [Newtonsoft.Json.JsonProperty("encoding")]
    public string Encoding { get; set; }

    [Newtonsoft.Json.JsonProperty("tab")]
    public string Tab { get; set; }
}

/// <summary>
/// The DownloadMessages action's body, for payloads too long for the query string.
/// </summary>
public class DownloadMessagesRequest
{
    public string? Identifier { get; set; }
}

/// <summary>
/// Which messages a download takes and how their bodies are encoded.
/// </summary>
public class DownloadProperties
{
    [Newtonsoft.Json.JsonProperty("identifier")]
    public string Identifier { get; set; }

    [Newtonsoft.Json.JsonProperty("encoding")]
    public string Encoding { get; set; }

    [Newtonsoft.Json.JsonProperty("formatterName")]
    public string FormatterName { get; set; }

    [Newtonsoft.Json.JsonProperty("tab")]
    public string Tab { get; set; }

    [Newtonsoft.Json.JsonProperty("identifiers")]
    public List<string> Identifiers { get; set; } = [];

    [Newtonsoft.Json.JsonProperty("useSession")]
    public bool UseSession { get; set; }

    [Newtonsoft.Json.JsonProperty("withSessionIdentifiers")]
    public List<DataPipelines.ServiceBus.Monitoring.Models.WithSessionData> WithSessionIdentifiers { get; set; } = [];

}
