/*
 * Describes a searchable resource field: Name doubles as a database column name, DisplayName
 * labels the column, and SearchFieldDataType plus the allowed MathematicalOperators define how
 * conditions on the field are built.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class ResourceDetail : ConfigActiveDeletedItem
{
    public ResourceDetail()
    {
    }

    public int ResourceDetailId { get; set; }

    /// <summary>
    /// OBS! Name is also used as Database column name.
    /// </summary>
    [Required]
    public string Name { get; set; }

    /// <summary>
    /// DisplayName is used as column name in ASP. 
    /// </summary>
    [Required]
    public string DisplayName { get; set; }

    public string Description { get; set; }

    public SearchFieldDataType SearchFieldDataType { get; set; }

    /// <summary>
    /// Mathematical operators that can be used against this ResourceDetail.
    /// A simple condition such as Resource.Statuscodes greater than 2.
    /// </summary>
    public List<MathematicalOperator> MathematicalOperators { get; set; }

    public KnownSearchFieldDataTypes GetKnownSearchFieldDataType()
    {
        // Exact, case-sensitive match on Name: StatusCode and ErrorCode are integers, and every
        // other name, listed or not, falls back to Text.
        return this.Name switch
        {
            "StatusCode" or "ErrorCode" => KnownSearchFieldDataTypes.Integer,
            "Name" or "LogText" or "Description" => KnownSearchFieldDataTypes.Text,
            _ => KnownSearchFieldDataTypes.Text
        };
    }

    public override int? GetItemId()
    {
        return ResourceDetailId;
    }

    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.ResourceDetail;
    }
}
