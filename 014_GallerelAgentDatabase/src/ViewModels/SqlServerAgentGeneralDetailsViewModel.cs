namespace Gallerel.Agent.Database.ViewModels;

/// <summary>
/// Represents the general details of a SQL Server agent.
/// </summary>
public class SqlServerAgentGeneralDetailsViewModel
{
	/// <summary>
	/// Gets or sets the name of the SQL Server agent.
	/// </summary>
	public string Name { get; set; } = string.Empty;

	/// <summary>
	/// Gets or sets the service status value indicating the current state of the agent.
	/// </summary>
	public string ServiceState { get; set; } = string.Empty;

	/// <summary>
	/// Gets or sets a value indicating whether the agent is currently running.
	/// </summary>
	public bool IsRunning { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether the SQL Server service should automatically restart after failure.
	/// </summary>
	public bool AutoRestartSqlServer { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether the SQL Server Agent service should automatically restart after failure.
	/// </summary>
	public bool AutoRestartSqlAgent { get; set; }

	/// <summary>
	/// Gets or sets the file name of the error log.
	/// </summary>
	public string ErrorLogFileName { get; set; } = string.Empty;

	/// <summary>
	/// Gets or sets a value indicating whether the error log should include execution trace messages.
	/// </summary>
	public bool ErrorLogIncludeExecutionTraceMessages { get; set; }
}
