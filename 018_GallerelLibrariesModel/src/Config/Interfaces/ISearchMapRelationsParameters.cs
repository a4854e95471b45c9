using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config.Interfaces;

/// <summary>
/// ISearchMapRelationsParameters
/// </summary>
public interface ISearchMapRelationsParameters
{
    /// <summary>
    /// Gets or sets the selected entity types.
    /// Controls which types of entities are included in the search results.
    /// </summary>
    /// <value>The selected entity types.</value>
    List<MapType> SelectedMapTypes { get; set; }

    /// <summary>
    /// Gets or sets the selected relationship pairs.
    /// Controls which relationship types are traversed during the search.
    /// </summary>
    /// <value>The selected relationships. Empty list means all relationships are traversed.</value>
    List<(MapType fromType, MapType toType)> SelectedRelations { get; set; }

    /// <summary>
    /// Gets or sets the Map Filter collection.
    /// Filters are combined with OR logic within a group, and AND logic between groups.
    /// Examples:
    /// - Single filter: Name Contains BusinessData
    /// - OR list: Name Contains APP1 OR Name Contains APP2 OR Name Contains APP3
    /// - AND combination: (Name Contains APP1 OR Name Contains APP2) AND (Type = Mapify.Integration OR Type = Mapify.Service)
    /// </summary>
    /// <value>The filter groups or null if no filters are applied</value>
    List<FilterGroup> FilterGroups { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to include soft-deleted entities in the search results.
    /// When false, only non-deleted entities (isDeleted = false) are included.
    /// </summary>
    /// <value><c>true</c> to include deleted entities; <c>false</c> to exclude them (default).</value>
    bool IncludeDeleted { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to return entities without any relationships (orphans).
    /// When false, only entities that have at least one relationship to another entity are returned.
    /// </summary>
    /// <value><c>true</c> to include orphan entities with no relationships; <c>false</c> to exclude them (default).</value>
    bool IncludeRelated { get; set; }

    /// <summary>
    /// When true, returns only entities that have at least one relationship in the IntegrationMap.
    /// Completely orphaned entities (no relationships) are excluded from results.
    /// This differs from IncludeRelated in that normal search results would include orphans,
    /// but with this flag set to true, orphans are filtered out entirely.
    /// </summary>
    bool OnlyWithRelations { get; set; }

    /// <summary>
    /// Gets or sets the relationship traversal depth for the search.
    /// Depth 1 returns direct relationships only, depth 2 includes relationships of related entities, etc.
    /// </summary>
    /// <value>The search depth (default is 1).</value>
    int SearchDepth { get; set; }

    /// <summary>
    /// Controls which relationship types are followed during depth traversal.
    /// </summary>
    /// <value>
    /// <list type="bullet">
    /// <item>false: Directional mode (DEFAULT) - only follow downstream relationships where primary entity is the "source"</item>
    /// <item>true: Bidirectional mode - follow all relationships regardless of direction</item>
    /// </list>
    /// </value>
    bool AllowBackwardsTraversal { get; set; }
}
