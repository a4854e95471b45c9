namespace Gallerel.Agent.Azure.Settings.AppServices
{
	using System.Collections.Generic;

	/// <summary>
	/// Settings for triggered WebJobs running on App Services.
	/// </summary>
	public class WebJobsTriggeredSettings
	{
		/// <summary>
		/// Gets or sets whether all WebJobs are enabled globally.
		/// </summary>
		public bool Enabled { get; set; } = true;
		
		/// <summary>
		/// Gets or sets the warning timespan.
		/// </summary>
		public string WarningTimeSpan { get; set; } = "1.00:00:00";

		/// <summary>
		/// Gets or sets the error timespan.
		/// </summary>
		public string ErrorTimeSpan { get; set; } = "2.00:00:00";

		/// <summary>
		/// Gets or sets the global duration warning threshold in seconds.
		/// </summary>
		public int DurationWarning { get; set; } = -1;

		/// <summary>
		/// Gets or sets the global duration error threshold in seconds.
		/// </summary>
		public int DurationError { get; set; } = -1;

		/// <summary>
		/// Gets or sets the list of specific triggered WebJobs to monitor.
		/// </summary>
		public List<WebJobsTriggeredSpecificSettings> SpecificWebJobs { get; set; } = new List<WebJobsTriggeredSpecificSettings>();
	}
}
