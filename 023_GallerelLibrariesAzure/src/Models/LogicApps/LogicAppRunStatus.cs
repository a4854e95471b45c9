namespace Gallerel.Libraries.Azure.Models.LogicApps
{
	/// <summary>
	/// Contains actions statuses
	/// Ref: https://docs.microsoft.com/en-us/azure/logic-apps/logic-apps-workflow-actions-triggers#action-status-codes
	/// </summary>
	public class LogicAppRunStatus
    {
		/// <summary>
		/// Action finished successfully
		/// </summary>
		public const string SUCCEEDED = "Succeeded";

		/// <summary>
		/// Action failed
		/// </summary>
		public const string FAILED = "Failed";
    }
}
