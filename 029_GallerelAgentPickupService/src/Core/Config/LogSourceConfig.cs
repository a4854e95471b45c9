#region

using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Gallerel.Agent.PickupService.Core.JsonConverter;

#endregion

namespace Gallerel.Agent.PickupService.Core.Config;

/// <summary>
/// Log source configuration base class
/// </summary>
public abstract class LogSourceConfig
{
    /// <summary>
    /// Gets or sets the identifier (GUID) for a source configuration. 
    /// </summary>
    public Guid SourceConfigId { get; set; }

    /// <summary>
    /// The negative orders place these base fields before derived-class fields in Newtonsoft
    /// output: -13 Enabled, -12 LogAPI, -11 UseConfigurationDatabase, -10 connection string.
    /// </summary>
    [JsonProperty(Order = -13)]
    public bool Enabled { get; set; }

    [JsonProperty(Order = -11)]
    public bool UseConfigurationDatabase { get; set; }

    [JsonProperty(Order = -12)]
    [JsonConverter(typeof(LogApiConverter))]
    public LogApi LogAPI { get; set; } = new();
    
    [JsonProperty(Order = -10)]
    public string ConfigurationDatabaseConnectionString { get; set; } = string.Empty;

    /// <summary>
    /// Order 100 makes ReplaceRules serialize after the derived-class fields, which have the
    /// default order.
    /// </summary>
    [JsonProperty(Order = 100)]
    public List<ReplaceRule> ReplaceRules { get; set; } = new();
}
