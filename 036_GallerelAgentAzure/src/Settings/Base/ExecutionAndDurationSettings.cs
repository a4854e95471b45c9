using System;

namespace Gallerel.Agent.Azure.Settings.Base
{
	/// <summary>
	/// WebJobTriggeredSettings derives from this class. Counts default to 0 and durations to
	/// TimeSpan.Zero, so unset limits read as zero, not as absent.
	/// </summary>
	public class ExecutionAndDurationSettings
	{
		/// <summary>
		/// Gets or sets the maximum allowed execution count before warning.
		/// </summary>
		public int ExecutionCountWarning { get; set; } = 0;

		/// <summary>
		/// Gets or sets the maximum allowed execution count before error.
		/// </summary>
		public int ExecutionCountError { get; set; } = 0;

		/// <summary>
		/// Gets or sets the duration threshold considered concerning when exceeded (warning).
		/// </summary>
		public TimeSpan DurationWarning { get; set; }

		/// <summary>
		/// Gets or sets the duration threshold considered critical when exceeded (error).
		/// </summary>
		public TimeSpan DurationError { get; set; }
	}
}
