namespace Gallerel.Libraries.Model.Log;

/// <summary>
/// States of ProcessingState for <c>LogAgent</c> and <c>LogAgentValue</c>
/// </summary>
public enum ProcessingState
{
	/// <summary>
	/// Reindexing
	/// </summary>
	Reindexing = -1,

	/// <summary>
	/// Unprocessed.
	/// </summary>
	Unprocessed,

	/// <summary>
	/// Processed.
	/// </summary>
	Processed,

	/// <summary>
	/// Completed With Warnings.
	/// </summary>
	CompletedWithWarnings,

	/// <summary>
	/// Failed.
	/// </summary>
	Failed,

	/// <summary>
	/// Counted.
	/// </summary>
	Counted
}
