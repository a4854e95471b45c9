namespace Gallerel.Agent.Azure.Settings.CosmosDB
{
	using System.Collections.Generic;

	/// <summary>
	/// CosmosDB monitoring settings. The flags for container creation, throughput update and
	/// container deletion all default to false, so those changes stay off unless switched on. The
	/// throughput bounds are nullable RU/s values, where null means the bound was not supplied,
	/// which is distinct from 0. Manual and autoscale bounds are kept as separate pairs. Queries
	/// and MonitoringScripts start as empty lists.
	/// </summary>
	public class CosmosDBConfiguration
	{
		/// <summary>
		/// Gets or sets whether CosmosDB monitoring is enabled.
		/// </summary>
		public bool Enabled { get; set; } = true;

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		public string Name { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		public string Description { get; set; } = string.Empty;
		
		/// <summary>
		/// Gets or sets the CosmosDB connection string.
		/// </summary>
		public string ConnectionString { get; set; } = string.Empty;
		
		/// <summary>
		/// Gets or sets whether container creation is enabled.
		/// </summary>
		public bool EnableContainerCreation { get; set; } = false;
		
		/// <summary>
		/// Gets or sets whether throughput update is enabled.
		/// </summary>
		public bool EnableThroughputUpdate { get; set; } = false;
		
		/// <summary>
		/// Gets or sets whether container deletion is enabled.
		/// </summary>
		public bool EnableContainerDeletion { get; set; } = false;
		
		/// <summary>
		/// Gets or sets the minimum RU/s for manual throughput.
		/// </summary>
		public int? ManualMinThroughput { get; set; }
		
		/// <summary>
		/// Gets or sets the maximum RU/s for manual throughput.
		/// </summary>
		public int? ManualMaxThroughput { get; set; }
		
		/// <summary>
		/// Gets or sets the minimum RU/s for autoscaled throughput.
		/// </summary>
		public int? AutoscaleMinThroughput { get; set; }
		
		/// <summary>
		/// Gets or sets the maximum RU/s for autoscaled throughput.
		/// </summary>
		public int? AutoscaleMaxThroughput { get; set; }

		/// <summary>
		/// Gets or sets the queries to execute.
		/// </summary>
		public List<CosmosDBQuery> Queries { get; set; } = new List<CosmosDBQuery>();
		
		/// <summary>
		/// Gets or sets the monitoring scripts.
		/// </summary>
		public List<CosmosDBMonitoringScript> MonitoringScripts { get; set; } = new List<CosmosDBMonitoringScript>();
	}
}
