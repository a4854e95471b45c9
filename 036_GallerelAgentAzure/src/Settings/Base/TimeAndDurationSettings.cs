using System;

namespace Gallerel.Agent.Azure.Settings.Base
{
	/// <summary>
	/// The TimeWarning/TimeError pair and the DurationWarning/DurationError pair all default to
	/// TimeSpan.Zero when unset.
	/// </summary>
	public class TimeAndDurationSettings
	{
		/// <summary>
		/// Gets or sets the maximum allowed time before warning.
		/// </summary>
		public TimeSpan TimeWarning { get; set; }

		/// <summary>
		/// Gets or sets the maximum allowed time before error.
		/// </summary>
		public TimeSpan TimeError { get; set; }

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
