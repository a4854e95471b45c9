/*
 * Workflow a run belongs to; it is kept only in the run's raw JSON.
 */
namespace Gallerel.Libraries.Azure.Models.LogicApps
{
	internal class LogicAppRunPropertiesWorkflowApiResult
	{
		public string id { get; set; }

		public string name { get; set; }

		public string type { get; set; }
	}
}
