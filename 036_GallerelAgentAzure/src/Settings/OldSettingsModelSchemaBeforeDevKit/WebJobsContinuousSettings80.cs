/*
 * Holds only an enable flag, which defaults to false.
 */
namespace Gallerel.Agent.Azure.Settings.OldSettingsModelSchemaBeforeDevKit
{
	public sealed class WebJobsContinuousSettings80
	{
		public bool Enabled { get; set; }
	}
}
