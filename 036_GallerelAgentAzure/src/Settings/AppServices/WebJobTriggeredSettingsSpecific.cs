/*
 * Names one triggered WebJob on top of all the inherited triggered-WebJob thresholds.
 */
using Gallerel.Agent.Azure.Settings.AppServices;

namespace Gallerel.Agent.Azure.Settings.AppServices
{
	public class WebJobTriggeredSettingsSpecific : WebJobTriggeredSettings
	{
		public string WebJobName { get; set; } = string.Empty;
	}
}
