using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Api.v4.FlowSearch;

/// <summary>
/// Polyfill class of <see cref="Search"/><see cref="Filter"/>
/// Holds properties for some "atom" filter for Search.
/// One <see cref="Filter"/> is one filterexpression i.e. MessageTypeId=123.
/// A collection of <see cref="Filter"/> forms a <see cref="FilterGroup"/> and FilterGroup are added to a top level filter group...
/// </summary>
public partial class FlowSearchFilter
{
    /// <summary>
    /// Sort order
    /// </summary>
    public int Order { get; set; }

    /// <summary>
    /// Id of Filter used
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Type of Filter the Filter represents.
    /// </summary>
    public FilterType Type { get; set; }

    /// <summary>
    /// Operator used for this filter in Filter Group.
    /// </summary>
    public FlowSearchLogicalOperator Operator { get; set; }

    /// <summary>
    /// Mathemtical operator used compare Value with left side
    /// </summary>
    public int MathematicalOperatorId { get; set; }

    /// <summary>
    /// Logical operator used on the post filter groups.  <see cref="FilterGroup"/><see cref="PostGroupOperatorId"/>
    /// </summary>
    public int PostGroupOperatorId { get; set; }

    /// <summary>
    /// Compare value i.e. reference number with value, or start time, or received time (for last 24 hours, 02:30:00, 14):)
    /// </summary>
    public string Value { get; set; }
}
