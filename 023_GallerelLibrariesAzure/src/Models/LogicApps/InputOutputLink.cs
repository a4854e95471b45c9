/*
 * Describes a link to an action's inputs or outputs content; the mappers copy only its uri.
 */
namespace Gallerel.Libraries.Azure.Models.LogicApps
{
	internal class InputOutputLink
	{
		public string uri { get; set; }
		public string contentVersion { get; set; }
		public long contentSize { get; set; }
		public ContentHash contentHash { get; set; }
	}
}
