using Gallerel.Agent.Azure.Settings.Base;

namespace Gallerel.Agent.Azure.Settings.AppServices
{
	using System;

	/// <summary>
	/// Represents the settings for a triggered WebJob in an Azure App Service.
	/// This class includes configuration related to execution and duration settings.
	/// </summary>
	public class WebJobTriggeredSettings : ExecutionAndDurationSettings
	{
		/// <summary>
		/// Enables or disables the monitoring of the triggered WebJob in the Azure App Service.
		/// </summary>
		public bool Enabled { get; set; } = true;

		/// <summary>
		/// Gets or sets the expected time frame for the triggered WebJob to complete its execution.
		/// </summary>
		public TimeSpan ExpectedTimeFrame { get; set; }
	}
}
