/*
 * Holds one filter string and an enable flag that defaults to false.
 */
namespace Gallerel.Agent.Azure.Settings.OldSettingsModelSchemaBeforeDevKit
{
	public sealed class ExcludeFilter80
	{
		public bool Enabled { get; set; }

		public string Filter { get; set; } = string.Empty;
	}
}
