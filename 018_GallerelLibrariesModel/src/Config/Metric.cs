using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

#nullable disable

/// <summary>
/// A metric is a collection of metric values for a specific message type.
/// Can be used for calculations of messages, message types and log points.
/// Example: Message count for a specific message type.
/// </summary>
[Serializable]
public class Metric : ConfigCreatedChangedItem
{
    #region Databse Properties

    /// <summary>
    /// Gets or sets the metric identifier.
    /// </summary>
    public int? MetricId { get; set; }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    [Required]
    [StringLength(256)]
    public string Name { get; set; }

    /// <summary>
    /// When using 'AboveOrBelow' the end time interval is allways the start of tomorrow.
    /// The so called delta value is the number of days back from now.
    /// This is indpendant from the 'number of intervals back' property.
    /// </summary>
    public MetricIntervalTypes MetricIntervalTypes { get; set; }

    /// <summary>
    /// Gets or sets the type of the metric data.
    /// </summary>
    public MetricDataTypes MetricDataType { get; set; }

    /// <summary>
    /// In a concurrent memory cache use a Key value pair as key => KeyValuePair&lt;MetricIntervalTypes, startDateTime&gt; and MetricValue os value.
    /// </summary>
    /// <value>
    /// The metric values.
    /// </value>
    public ConcurrentDictionary<KeyValuePair<MetricIntervalTypes, DateTime>, MetricValue> MetricValues { get; set; }

    #endregion Databse Properties

    #region Method Implementations

    /// <summary>
    /// Item type used by the config base; GetItemId stays null until the metric is saved.
    /// </summary>
    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.Metric;
    }

    public override int? GetItemId()
    {
        return MetricId;
    }

    #endregion Method Implementations
}
