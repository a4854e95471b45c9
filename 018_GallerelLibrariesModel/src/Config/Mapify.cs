/*
 * Stores a saved map search as a repository item: which map types and type-to-type relations to
 * include, the filter groups, the depth and the traversal flags, exposed through
 * ISearchMapRelationsParameters.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
#nullable disable

namespace Gallerel.Libraries.Model.Config;
[Serializable]
public class Mapify : RepositoryItem, ISearchMapRelationsParameters
{
    /// <summary>
    /// Starts active, with empty, non-null lists and a search depth of 3, so callers can add to the
    /// lists without null checks.
    /// </summary>
    public Mapify()
    {
        IsActive = true;
        CustomFields = new List<CustomField>();
        CustomMetaDatas = new List<CustomMetaData>();

        SelectedMapTypes = new List<MapType>();
        SelectedRelations = new List<(MapType, MapType)>();
        FilterGroups = new List<FilterGroup>();
        SearchDepth = 3;
    }

    public int? MapId { get; set; }

    public List<MapType> SelectedMapTypes { get; set; }
    public List<(MapType, MapType)> SelectedRelations { get; set; }
    public List<FilterGroup> FilterGroups { get; set; }
    public bool IncludeDeleted { get; set; }
    public bool IncludeRelated { get; set; }
    public bool OnlyWithRelations { get; set; }
    public int SearchDepth { get; set; }

    public bool AllowBackwardsTraversal { get; set; }
    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.Map;
    }

    public override int? GetItemId()
    {
        return MapId;
    }
}
