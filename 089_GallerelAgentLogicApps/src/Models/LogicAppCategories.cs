namespace Gallerel.Agent.LogicApps.Models
{
	/// <summary>
	/// Published source and category ids is hardcoded in configuration for services/agents.
	/// All services/agents owns their IDs.
	/// </summary>
	public class LogicAppCategories
	{
		/// <summary>
		/// The ids are fixed because they are published in service configuration; changing one
		/// breaks that mapping.
		/// </summary>
		public static int LogicApp { get => 1; }

		public static int LogicAppRuns { get => 2; }

		public static int LogicAppConnectors { get => 3; }

		public static int AzureSubscription { get => 4; }
	}


}
