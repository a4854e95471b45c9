using System.Collections.Generic;
using Gallerel.Libraries.Model.Log;

namespace Gallerel.Libraries.Model.Api.v4.NotificationSearch;

/// <summary>
/// DataSource with non-information based filters.
/// </summary>
public class NotificationSearchDataSource
{
	/// <summary>
	/// Monitor Views to include in search, set to NULL if NOT applicable.
	/// </summary>
	public List<int> MonitorViewIds { get; set; }

	/// <summary>
	/// Alarms to include in search, set to NULL if NOT applicable.
	/// </summary>
	public List<int> AlarmIds { get; set; }

	/// <summary>
	/// StatusCodes to include in search, set to NULL if NOT applicable.
	/// </summary>
	public List<NotificationStatusCode> StatusCodes { get; set; }
}
