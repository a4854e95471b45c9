/*
 * Describes a comparison operator offered for search fields. It is tied to a data type through
 * SearchFieldDataTypeId, ordered by DisplayOrder and carries an IsPostGroup flag.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
#nullable disable

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class MathematicalOperator : ConfigCreatedChangedItem
{
    public int MathematicalOperatorId { get; set; }

    public string DisplayName { get; set; }

    /// <summary>
    /// https://www.w3schools.com/sql/sql_operators.asp
    /// </summary>
    public string Operator { get; set; }

    public string Description { get; set; }

    public int SearchFieldDataTypeId { get; set; }

    public int DisplayOrder { get; set; }

    public bool IsPostGroup { get; set; }

    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.MathematicalOperator;
    }

    /// <summary>
    /// Returns the plain int id, which is 0 if it was never set.
    /// </summary>
    public override int? GetItemId()
    {
        return MathematicalOperatorId;
    }
}
