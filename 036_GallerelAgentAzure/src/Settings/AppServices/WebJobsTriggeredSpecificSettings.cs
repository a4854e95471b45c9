using Gallerel.Agent.Azure.Settings.Enums;

namespace Gallerel.Agent.Azure.Settings.AppServices
{
	/// <summary>
	/// Specific settings for a triggered WebJob running on an App Service.
	/// </summary>
	public class WebJobsTriggeredSpecificSettings
	{
		/// <summary>
		/// Gets or sets the name of the WebJob.
		/// </summary>
		public string Name { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the resource group name.
		/// </summary>
		public string ResourceGroupName { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the name of the web site (App Service).
		/// </summary>
		public string WebSite { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the warning timespan.
		/// </summary>
		public string WarningTimeSpan { get; set; } = "0.00:05:00";
		
		/// <summary>
		/// Gets or sets the error timespan.
		/// </summary>
		public string ErrorTimeSpan { get; set; } = "0.00:10:00";
		
		/// <summary>
		/// Gets or sets the duration warning threshold in milliseconds.
		/// </summary>
		public int DurationWarning { get; set; } = -1;

		/// <summary>
		/// Gets or sets the duration error threshold in milliseconds.
		/// </summary>
		public int DurationError { get; set; } = -1;
	}
}
