using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Api.v4.LogDatabaseReport;

/// <summary>
/// CountedMessage REST API object.
/// </summary>
public class LogDatabaseReportEventCount
{
	/// <summary>
	/// The MessagType for the object.
	/// </summary>
	public MessageType MessageType { get; set; }

	/// <summary>
	/// Number of events of that type in the Log Database.
	/// </summary>
	public long Count { get; set; }

	/// <summary>
	/// Average processing time of all events.
	/// </summary>
	public long AverageProcessingTime { get; set; }

	/// <summary>
	/// Date and time for the first event in the range.
	/// </summary>
	public System.DateTimeOffset FirstEvent { get; set; }

	/// <summary>
	/// Date and time for the last event in the range.
	/// </summary>
	public System.DateTimeOffset LastEvent { get; set; }

	/// <summary>
	/// Min. size of the Message in bytes.
	/// </summary>
	public long MinSize { get; set; }

	/// <summary>
	/// Max. size of the Message in bytes.
	/// </summary>
	public long MaxSize { get; set; }

	/// <summary>
	/// Average. size of the Message in bytes.
	/// </summary>
	public long AverageSize { get; set; }

	/// <summary>
	/// Total size of the Messages in bytes.
	/// </summary>
	public long TotalSize { get; set; }

	/// <summary>
	/// Number of messages in the Log database stored with MessageType: Reindexing.
	/// </summary>
	public long ReindexingCount { get; set; }

	/// <summary>
	/// Number of messages in the Log database stored with MessageType: Unprocessed.
	/// </summary>
	public long UnprocessedCount { get; set; }

	/// <summary>
	/// Number of messages in the Log database stored with MessageType: Counted.
	/// </summary>
	public long CountedCount { get; set; }

	/// <summary>
	/// Number of messages in the Log database stored with MessageType: Processed.
	/// </summary>
	public long ProcessedCount { get; set; }

	/// <summary>
	/// Number of messages in the Log database stored with MessageType: CompletedWithWarnings.
	/// </summary>
	public long CompletedWithWarningsCount { get; set; }

	/// <summary>
	/// Number of messages in the Log database stored with MessageType: Failed.
	/// </summary>
	public long FailedCount { get; set; }
}
