using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Api.v4.LogDatabaseReport;

/// <summary>
/// LogDatabase Report REST API object.
/// </summary>
public class LogDatabaseReport
{
	/// <summary>
	/// LogDatabase Report.
	/// </summary>
	public List<LogDatabaseReportBackup> Backups { get; set; }

	/// <summary>
	/// LogDatabase Report.
	/// </summary>
	public LogDatabaseReportInformation Information { get; set; }

	/// <summary>
	/// LogDatabase Report.
	/// </summary>
	public LogDatabaseReportServer Server { get; set; }

	/// <summary>
	/// LogDatabase Report.
	/// </summary>
	public List<LogDatabaseReportIndex> Indexes { get; set; }

	/// <summary>
	/// Statistics of the LogDatabase.
	/// </summary>
	public List<LogDatabaseReportEventCount> EventCount { get; set; }
}
