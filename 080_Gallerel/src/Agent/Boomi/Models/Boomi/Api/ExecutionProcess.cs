using System;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.Boomi.Models.Boomi.Api;

/// <summary>
/// The file name differs from the class name, so search for ExecutionProcess when looking for this
/// type.
/// </summary>
public class ExecutionProcess
{
    [JsonPropertyName("@type")]
    public string Type { get; set; }

    /// <summary>
    /// Atom ID which the process will be executed in.
    /// </summary>
    [JsonPropertyName("atomId")]
    public Guid AtomId { get; set; }

    /// <summary>
    /// Process ID needed to be started/executed.
    /// </summary>
    [JsonPropertyName("processId")]
    public Guid ProcessId { get; set; }

    /// <summary>
    /// Dynamic Process Properties.
    /// </summary>
    [JsonPropertyName("DynamicProcessProperties")]
    public DynamicProcessProperties DynamicProcessProperties { get; set; }
    
    /// <summary>
    /// Process properies.
    /// </summary>
    [JsonPropertyName("ProcessProperties")]
    public ProcessProperties ProcessProperties { get; set; }
}
