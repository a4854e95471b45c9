using System.Collections.Generic;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;

/// <summary>
/// Message identifiers grouped by session
/// </summary>
public class WithSessionData
{
    /// <summary>
    /// Session identifier
    /// </summary>
    [Newtonsoft.Json.JsonProperty("sessionId")]
    public string SessionId { get; set; }

    /// <summary>
    /// Identifiers
    /// </summary>
    [Newtonsoft.Json.JsonProperty("identifiers")]
    public List<long> Identifiers { get; set; }
}
