using System;

namespace Gallerel.Agent.Azure.Settings.Limits
{
	/// <summary>
	/// Warning and error thresholds as TimeSpan values; both default to TimeSpan.Zero.
	/// </summary>
	public class TimeLimit
	{
		/// <summary>
		/// Gets or sets the warning threshold.
		/// </summary>
		public TimeSpan Warning { get; set; }

		/// <summary>
		/// Gets or sets the error threshold.
		/// </summary>
		public TimeSpan Error { get; set; }
	}
}
