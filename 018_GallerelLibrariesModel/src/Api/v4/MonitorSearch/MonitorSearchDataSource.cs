using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Api.v4.MonitorSearch;

/// <summary>
/// DataSource with non-information based filters.
/// </summary>
public class MonitorSearchDataSource
{
	/// <summary>
	/// Resources to include in search, set to NULL if NOT applicable.
	/// </summary>
	public List<int> ResourceIds { get; set; }

	/// <summary>
	/// MonitorAgent to include in search, set to NULL if NOT applicable.
	/// </summary>
	public List<int> MonitorAgentIds { get; set; }

	/// <summary>
	/// Category to include in search, set to NULL if NOT applicable.
	/// </summary>
	public List<int> CategoryIds { get; set; }

	/// <summary>
	/// Applications to include in search, set to NULL if NOT applicable.
	/// </summary>
	public List<int> ApplicationIds { get; set; }
}
