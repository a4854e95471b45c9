/*
 * Links an end point to a message type as a configuration item with its metrics. Count, FirstSeen
 * and LastSeen sit in a non-database region, and the overrides report LogPointId and the LogPoint
 * item type.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;
#nullable disable

[Serializable]
public class LogPoint : ConfigCreatedChangedItem
{
    public int? LogPointId { get; set; }
    public EndPoint EndPoint { get; set; }
    public MessageType MessageType { get; set; }

    public List<Metric> Metrics { get; set; }

    #region Non-Database Fields

    public long Count { get; set; }

    public DateTime? FirstSeen { get; set; }

    public DateTime? LastSeen { get; set; }

    #endregion Non-Database Fields

    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.LogPoint;
    }

    public override int? GetItemId()
    {
        return LogPointId;
    }
}
