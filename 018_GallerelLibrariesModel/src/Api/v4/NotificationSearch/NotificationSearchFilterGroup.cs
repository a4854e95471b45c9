using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Api.v4.NotificationSearch;

/// <summary>
/// A Search FilterGroup.
/// </summary>
public class NotificationSearchFilterGroup
{
	/// <summary>
	/// The order of the SearchFilterGroup.
	/// </summary>
	public int Order { get; set; }

	/// <summary>
	/// the filter group logical operator.
	/// </summary>
	public NotificationSearchLogicalOperator Operator { get; set; }

	/// <summary>
	/// The child filter groups.
	/// </summary>
	public List<NotificationSearchFilterGroup> FilterGroups { get; set; }

	/// <summary>
	/// Filters in this group.
	/// </summary>
	public List<NotificationSearchFilter> Filters { get; set; }
}
