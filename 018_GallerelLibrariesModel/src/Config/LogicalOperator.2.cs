/*
 * Describes a logical operator for filters, with its display name, operator text and display
 * order.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;
#nullable disable

[Serializable]
public class LogicalOperator : ConfigCreatedChangedItem
{
    public int LogicalOperatorId { get; set; }
    public string DisplayName { get; set; }
    public string Operator { get; set; }
    public string Description { get; set; }
    public int DisplayOrder { get; set; }

    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.LogicalOperator;
    }

    /// <summary>
    /// The id is a plain int, so the result always has a value, and that value is 0 if the id was
    /// never set.
    /// </summary>
    public override int? GetItemId()
    {
        return this.LogicalOperatorId;
    }
}
