namespace Gallerel.Agent.Database.ViewModels;
/// <summary>
/// Covers a SSIS package execution
/// </summary>
public class SSISOverviewViewModel
{
	/// <summary>
	/// Gets or sets the execution ID.
	/// </summary>
	public long ExecutionId { get; set; }

	/// <summary>
	/// Gets or sets the Executable ID.
	/// </summary>
	public long ExecutableId { get; set; }

	/// <summary>
	/// Gets or sets the name of the package.
	/// </summary>
	public string PackageName { get; set; }

	/// <summary>
	/// Gets or sets the execution path of the executable.
	/// </summary>
	public string ExecutionPath { get; set; }

	/// <summary>
	/// Gets or sets the ExecutableName of the executable.
	/// </summary>
	public string ExecutableName { get; set; }

	/// <summary>
	/// Gets or sets the execution duration.
	/// </summary>
	public double ExecutionDuration { get; set; }

	/// <summary>
	/// Gets or sets the execution result.
	/// </summary>
	public int ExecutionResult { get; set; }

	/// <summary>
	/// Gets or sets the start time.
	/// </summary>
	public DateTimeOffset StartTime { get; set; }

	/// <summary>
	/// Gets the status icon based on the execution result.
	/// </summary>
	public string StatusIcon
	{
		get
		{
			// Result 0 shows a success icon and 1 a failure icon; any other result shows no icon.
			switch (ExecutionResult)
			{
				case 0:
					return "far fa-fw fa-check text-success";
				case 1:
					return "far fa-fw fa-times-circle text-danger";
			}

			return "";
		}
	}
} 
