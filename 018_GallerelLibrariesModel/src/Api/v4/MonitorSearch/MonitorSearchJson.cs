using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Api.v4.MonitorSearch;

/// <summary>
/// Monitor Search request object.
/// </summary>
public class MonitorSearchJson
{
	/// <summary>
	/// DateTime from.
	/// </summary>
	public DateTimeOffset? From { get; set; }

	/// <summary>
	/// Datetime to, if Null then now.
	/// </summary>
	public DateTimeOffset? To { get; set; }

	/// <summary>
	/// DataSource with non-information based filters.
	/// </summary>
	public MonitorSearchDataSource DataSource { get; set; }

	/// <summary>
	/// Filter groups with filters in this search.
	/// </summary>
	public List<MonitorSearchFilterGroup> FilterGroups { get; set; }

	/// <summary>
	/// The total number of items to retrieve from the database.
	/// </summary>
	public int NumberOfItems { get; set; }

	/// <summary>
	/// The page to get, 0 = all.
	/// </summary>
	public int Page { get; set; }
}
