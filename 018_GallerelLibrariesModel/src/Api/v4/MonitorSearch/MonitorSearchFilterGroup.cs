using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Api.v4.MonitorSearch;

/// <summary>
/// A Search FilterGroup.
/// </summary>
public class MonitorSearchFilterGroup
{
	/// <summary>
	/// The order of the SearchFilterGroup.
	/// </summary>
	public int Order { get; set; }

	/// <summary>
	/// the filter group logical operator.
	/// </summary>
	public MonitorSearchLogicalOperator Operator { get; set; }

	/// <summary>
	/// The child filter groups.
	/// </summary>
	public List<MonitorSearchFilterGroup> FilterGroups { get; set; }

	/// <summary>
	/// Filters in this group.
	/// </summary>
	public List<MonitorSearchFilter> Filters { get; set; }
}
