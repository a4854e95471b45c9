/*
 * Describes a field a map search can filter on, with its declared data type and allowed operators,
 * and maps the field's name to a fixed search data type.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
#nullable disable

namespace Gallerel.Libraries.Model.Config;
public class MapifyField : ConfigActiveDeletedItem
{
    public int MapifyFieldId { get; set; }

    public string Name { get; set; }

    public string DisplayName { get; set; }

    public string Description { get; set; }

    public SearchFieldDataType SearchFieldDataType { get; set; }

    public IList<MathematicalOperator> MathematicalOperators { get; set; }

    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.MapifyField;
    }

    /// <summary>
    /// The id is a plain int, so 0 is returned when it was never set.
    /// </summary>
    public override int? GetItemId()
    {
        return MapifyFieldId;
    }

    /// <summary>
    /// Get a strongly typed KnownSearchFieldDataType
    /// </summary>
    /// <returns>KnownSearchFieldDataType</returns>
    public KnownSearchFieldDataTypes GetKnownSearchFieldDataType()
    {

        // Matches on Name alone, ignoring SearchFieldDataType, and is case-sensitive: 'Created'
        // gives DateTimeWithOffset and 'Type' gives Integer, while 'created', a null name or any
        // unlisted name falls to Text.
        return this.Name switch
        {
            "CreatedBy" => KnownSearchFieldDataTypes.Text,
            "ChangedBy" => KnownSearchFieldDataTypes.Text,
            "Name" => KnownSearchFieldDataTypes.Text,
            "Description" => KnownSearchFieldDataTypes.Text,
            "ExactMatch" => KnownSearchFieldDataTypes.Text,
            "Type" => KnownSearchFieldDataTypes.Integer,

            "Created" => KnownSearchFieldDataTypes.DateTimeWithOffset,
            "Changed" => KnownSearchFieldDataTypes.DateTimeWithOffset,

            _ => KnownSearchFieldDataTypes.Text,
        };
    }

}
