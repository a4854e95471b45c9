namespace Gallerel.Agent.Azure.Settings.SqlManagedInstance
{
	/// <summary>
	/// SQL Managed Instance monitoring of a subscription (Subscriptions[].SqlManagedInstances), as the
	/// remote configuration form edits it and the SQL Managed Instance collector reads it.
	/// </summary>
	public class SqlManagedInstanceConfiguration
	{
		public bool Enabled { get; set; }
		public bool MonitorInstanceState { get; set; } = true;
		public bool MonitorDatabaseStatus { get; set; } = true;
		public bool MonitorResourceHealth { get; set; } = true;
		public string Description { get; set; } = string.Empty;

		/// <summary>Storage used, in percent of the reserved storage.</summary>
		public int WarningLimit { get; set; } = 80;
		public int ErrorLimit { get; set; } = 90;
		public int GrowthLookbackDays { get; set; } = 7;
		/// <summary>0 switches the days-until-full checks off.</summary>
		public int DaysUntilFullWarningLimit { get; set; }
		public int DaysUntilFullErrorLimit { get; set; }
		public int MetricTimeWindowMinutes { get; set; } = 15;
		/// <summary>0 switches the CPU and worker checks off.</summary>
		public int CpuWarningLimit { get; set; }
		public int CpuErrorLimit { get; set; }
		public int WorkersWarningLimit { get; set; }
		public int WorkersErrorLimit { get; set; }

		public List<SqlManagedInstanceExcludeFilter> ExcludeFilters { get; set; } = [];
		public List<SpecificSqlManagedInstanceSettings> SpecificInstances { get; set; } = [];
	}

	public class SqlManagedInstanceExcludeFilter
	{
		public bool Enabled { get; set; } = true;

		public string Filter { get; set; } = string.Empty;
	}

	/// <summary>
	/// Limits of one instance (by name, and by resource group when one is set) in place of the
	/// configuration-wide ones.
	/// </summary>
	public class SpecificSqlManagedInstanceSettings
	{
		public bool Enabled { get; set; } = true;
		public string? Name { get; set; }
		public string? ResourceGroupName { get; set; }
		public string Description { get; set; } = string.Empty;
		public int? WarningLimit { get; set; }
		public int? ErrorLimit { get; set; }
	}
}
