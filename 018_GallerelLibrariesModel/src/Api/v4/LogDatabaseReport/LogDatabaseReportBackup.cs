using System;

namespace Gallerel.Libraries.Model.Api.v4.LogDatabaseReport;

/// <summary>
/// Status of the log database.
/// </summary>
public class LogDatabaseReportBackup
{
	/// <summary>
	/// Generated identifier.
	/// </summary>
	public Guid LogDatabaseReportBackupId { get; set; }

	/// <summary>
	/// Type of backup.
	/// </summary>
	public string Type { get; set; }

	/// <summary>
	/// The datetime
	/// </summary>
	public DateTime Datetime { get; set; }

	/// <summary>
	/// Size in bytes of Database backup file.
	/// </summary>
	public long Size { get; set; }

	/// <summary>
	/// Gets or sets the LastFully Backup if log backup.
	/// </summary>
	public Guid? LastFull_LogDatabaseReportBackupId { get; set; }
}
