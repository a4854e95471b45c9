using System.Collections.Generic;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;

/// <summary>
/// Resubmit Options
/// </summary>
public class ResubmitOptions
{
    /// <summary>
    /// Encoding
    /// </summary>
    [Newtonsoft.Json.JsonProperty("encoding")]
    public string Encoding { get; set; }

    /// <summary>
    /// Identifiers
    /// </summary>
    [Newtonsoft.Json.JsonProperty("identifiers")]
    public List<long> Identifiers { get; set; }

    /// <summary>
    /// NumberOfItems
    /// </summary>
    [Newtonsoft.Json.JsonProperty("numberOfItems")]
    public int NumberOfItems { get; set; }

    /// <summary>
    /// Shown page
    /// </summary>
    [Newtonsoft.Json.JsonProperty("page")]
    public int Page { get; set; }

    /// <summary>
    /// DeadLetterSource
    /// </summary>
    [Newtonsoft.Json.JsonProperty("deadLetterSource")]
    public string DeadLetterSource { get; set; }


    /// <summary>
    /// Gets or sets the Tab.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("tab")]
    public string Tab { get; set; }

    /// <summary>
    /// Gets or sets the DeleteMessageOnResubmit.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("deleteMessageOnResubmit")]
    public bool DeleteMessageOnResubmit { get; set; }

    /// <summary>
    /// Gets or sets the Send To DeadLetter.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("sendToDeadLetter")]
    public bool SendToDeadLetter { get; set; }

    /// <summary>
    /// Gets or sets the purge
    /// </summary>
    [Newtonsoft.Json.JsonProperty("purgeBySessionID")]
    public bool PurgeBySessionID { get; set; }

    /// <summary>
    /// Boolean indicating if we should use the session id savead
    /// </summary>
    [Newtonsoft.Json.JsonProperty("useSession")]
    public bool UseSession { get; set; }

    /// <summary>
    /// Session identifiers
    /// </summary>
    [Newtonsoft.Json.JsonProperty("withSessionIdentifiers")]
    public List<WithSessionData> WithSessionIdentifiers { get; set; }
}
