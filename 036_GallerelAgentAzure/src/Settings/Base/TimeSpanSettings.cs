using System;

namespace Gallerel.Agent.Azure.Settings.Base
{
	/// <summary>
	/// Typed TimeSpan limits; both default to TimeSpan.Zero when not set.
	/// </summary>
	public class TimeSpanSettings
	{
		/// <summary>
		/// Gets or sets the maximum allowed time before warning.
		/// </summary>
		public TimeSpan WarningTimeSpan { get; set; }

		/// <summary>
		/// Gets or sets the maximum allowed time before error.
		/// </summary>
		public TimeSpan ErrorTimeSpan { get; set; }
	}
}
