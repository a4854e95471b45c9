using System;

namespace Gallerel.Libraries.Model.Api.v4.NotificationSearch;

/// <summary>
/// Notification Search request object.
/// </summary>
public class NotificationSearchJson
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
	public NotificationSearchDataSource DataSource { get; set; }

	/// <summary>
	/// The total number of items to retrieve from the database.
	/// </summary>
	public int NumberOfItems { get; set; }

	/// <summary>
	/// The page to get, 0 = all.
	/// </summary>
	public int Page { get; set; }
}
