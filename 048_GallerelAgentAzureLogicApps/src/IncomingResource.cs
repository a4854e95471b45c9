/*
 * A data holder for a resource name with its category and application names.
 */
namespace Gallerel.Agent.AzureLogicApps
{
	public class IncomingResource
	{
		public string resourceName { get; set; }
		public string categoryName { get; set; }
		public string applicationName { get; set; }
	}
}
