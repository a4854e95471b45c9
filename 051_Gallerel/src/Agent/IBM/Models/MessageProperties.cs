using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.Agent.IBM.Models;

/// <summary>
/// Represents message properties for IBM Web Sphere MQ test message creation.
/// </summary>
public class MessageProperties
{
    /// <summary>
    /// Gets or sets the list of identifiers for nat test messages.
    /// </summary>
    [JsonProperty("identifiers")]
    public List<string>? Identifiers { get; set; }
    
    /// <summary>
    /// Gets or sets the encoding of the message.
    /// </summary>
    [JsonProperty("encoding")]
    public string? Encoding { get; set; }
    
    /// <summary>
    /// Gets or sets the formatter name for the message.
    /// </summary>
    [JsonProperty("formatterName")]
    public string? FormatterName { get; set; }
    
    /// <summary>
    /// Gets or sets the tab content for the message.
    /// </summary>
    [JsonProperty("tab")]
    public string? Tab { get; set; }
}
