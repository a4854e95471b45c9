namespace Gallerel.Agent.Azure.Settings.AppServices
{
	/// <summary>
	/// Settings for continuous WebJobs running on App Services.
	/// </summary>
	public class WebJobsContinuousSettings
	{
		/// <summary>
		/// Gets or sets the expected status of the WebJob (e.g., "Running").
		/// </summary>
		public string ExpectedStatus { get; set; } = "Running";

		/// <summary>
		/// Gets or sets whether this monitor is enabled.
		/// </summary>
		public bool Enabled { get; set; } = true;
	}
}
