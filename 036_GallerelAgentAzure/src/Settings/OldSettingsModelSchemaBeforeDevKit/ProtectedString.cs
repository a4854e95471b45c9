/*
 * Wraps one string in a Protected property, which is empty by default.
 */
namespace Gallerel.Agent.Azure.Settings.OldSettingsModelSchemaBeforeDevKit
{
	public sealed class ProtectedString
	{
		public string Protected { get; set; } = string.Empty;
	}
}
