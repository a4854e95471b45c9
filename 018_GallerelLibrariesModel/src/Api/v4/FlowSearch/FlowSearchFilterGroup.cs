using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Api.v4.FlowSearch;

/// <summary>
/// Polyfill class for FilterGroup <see cref="Search"/><see cref="FilterGroup"/>
/// A Filter group is used to group one or more filters. The Aggregate operator describe the operator used in each FilterGroup.  <see cref="Filter"/><see cref="FilterGroup"/>
/// You may place FilterGroups within FilterGroups. 
/// </summary>
public partial class FlowSearchFilterGroup
{
    /// <summary>
    /// Position of this group among its siblings.
    /// </summary>
    public int Order { get; set; }

    /// <summary>
    /// Nested groups make the filter a tree of any depth. Null or empty means the group holds only
    /// Filters.
    /// </summary>
    public List<FlowSearchFilterGroup> FilterGroups { get; set; }
    /// <summary>
    /// Representation to logical operator describing how the filter group is combined.
    /// </summary>
    public FlowSearchLogicalOperator Operator { get; set; }
    /// <summary>
    /// One or more filters
    /// </summary>
    public List<FlowSearchFilter> Filters { get; set; }
}
