using System;

namespace Gallerel.Agent.Azure.Settings.Limits
{
	public class QuotaTimeLimit
	{
		/// <summary>
		/// Integer quota stored next to the TimeSpan limits below; it defaults to zero.
		/// </summary>
		public int QuotaThreshold { get; set; }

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
