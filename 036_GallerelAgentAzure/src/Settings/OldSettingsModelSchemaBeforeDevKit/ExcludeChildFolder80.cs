/*
 * Holds one child folder name, which is empty by default rather than null.
 */
namespace Gallerel.Agent.Azure.Settings.OldSettingsModelSchemaBeforeDevKit
{
	public sealed class ExcludeChildFolder80
	{
		public string Name { get; set; } = string.Empty;
	}
}
