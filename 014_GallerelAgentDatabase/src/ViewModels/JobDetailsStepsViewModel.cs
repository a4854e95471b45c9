using Humanizer;
using Gallerel.Agent.Database.DAL;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.Database.ViewModels;

/// <summary>
/// View model for job details steps.
/// </summary>
public class JobDetailsStepsViewModel{
	
	/// <summary>
	/// Gets or sets the unique identifier for the job details step view model.
	/// </summary>
	[JsonPropertyName("id")]
	public byte[] Id { get; set; }
	
	/// <summary>
	/// Gets or sets the step number in the sequence of job steps
	/// </summary>
	[JsonPropertyName("number")]
	public int Number { get; set; }
	
	/// <summary>
	/// Gets or sets the name associated with the job step
	/// </summary>
	[JsonPropertyName("name")]
	public string Name { get; set; }
	
	/// <summary>
	/// Gets or sets the display name of the step type.
	/// </summary>
	[JsonPropertyName("type")]
	public string Type { get; set; }
	
	/// <summary>
	/// Gets or sets the label or description for successful completion actions.
	/// </summary>
	[JsonPropertyName("onSuccess")]
	public string OnSuccess { get; set; }
	
	/// <summary>
	/// Gets or sets the label or description for the action taken when the step fails.
	/// </summary>
	[JsonPropertyName("onFailure")]
	public string OnFailure { get; set; }

	/// <summary>
	/// Gets or sets the number of retry attempts for a job step. You could increase number of retries if step fails due to temporary network issues.
	/// </summary>
	[JsonPropertyName("retryAttempts")]
	public int RetryAttempts { get; set; }

	/// <summary>
	/// Gets or sets the retry interval, in seconds, for a job step. The server waits for the retry interval between each retry attempt.
	/// </summary>
	[JsonPropertyName("retryInterval")]
	public int RetryInterval { get; set; }

	/// <summary>
	/// Gets or sets the label used to indicate the status of the last run.
	/// </summary>
	[JsonPropertyName("lastRunStatusIcon")]
	public string LastRunStatusIcon { get; set; }

	/// <summary>
	/// Gets or sets the last run status.
	/// </summary>
	[JsonPropertyName("lastRunStatus")]
	public string LastRunStatus { get; set; }

	/// <summary>
	/// Gets or sets the last run status title.
	/// </summary>
	[JsonPropertyName("lastRunStatusTitle")]
	public string LastRunStatusTitle { get; set; }

	/// <summary>
	/// Gets or sets the date and time of the last job run.
	/// </summary>
	[JsonPropertyName("lastRunDateTime")]
	public string LastRunDateTime { get; set; }

	/// <summary>
	/// Gets or sets the last run date time title.
	/// </summary>
	[JsonPropertyName("lastRunDateTimeTitle")]
	public string LastRunDateTimeTitle { get; set; }
	
	/// <summary>
	/// Job details steps view model constructor, used to create a view model based on job data.
	/// </summary>
	/// <param name="j">Job DB object</param>
	/// <param name="allSteps">All steps for this job.</param>
	/// <param name="now">Current DateTime value</param>
	public JobDetailsStepsViewModel(JobStepDb j, List<JobStepDb> allSteps, DateTime now)
	{
		// The identifier is the UTF-8 bytes of the step name, so two steps with the same name get
		// equal identifiers.
		this.Id = System.Text.Encoding.UTF8.GetBytes(j.Name);
		Number = j.Number;
		Name = j.Name;
		Type = GetStepType(j.Type);
		// Both actions resolve against the full step list, so allSteps must hold every step of the
		// job and not just this one.
		OnSuccess = GetStepAction((JobStepAction)j.OnSuccessAction, j.OnSuccessGoToNumber, allSteps);
		OnFailure = GetStepAction((JobStepAction)j.OnFailureAction, j.OnFailureGoToNumber, allSteps);
		RetryAttempts = j.RetryAttempts;
		RetryInterval = j.RetryInterval;

		// The last-run fields are filled only when a status exists; otherwise the status and date
		// show a dash and the icon and titles stay null.
		if (j.LastRunStatus.HasValue)
		{
			LastRunStatus = ((JobRunStatus)j.LastRunStatus.Value).Humanize();
			LastRunStatusIcon = GetRunStatusIcon(j.LastRunStatus.Value);
			LastRunStatusTitle = GetStepRunStatusTitle(j.LastRunStatus.Value);

			// LastRunDateTime is assumed non-null whenever LastRunStatus has a value, and the
			// stored time is treated as local before it is humanized against now.
			LastRunDateTime = DateTime.SpecifyKind(j.LastRunDateTime!.Value, DateTimeKind.Local).Humanize(dateToCompareAgainst: now);
			// The title is the round-trip "O" form, so it carries the local offset, for example
			// 2024-03-01T10:00:00.0000000+01:00.
			LastRunDateTimeTitle = new DateTimeOffset(j.LastRunDateTime.Value).ToString("O");
		}
		else
		{
			LastRunStatus = "-";
			LastRunDateTime = "-";
		}
	}

	/// <summary>
	/// Unrecognised type codes pass through unchanged, so a new step type still shows its raw code.
	/// </summary>
	private static string GetStepType(string type)
	{
		return type switch
		{
			"ActiveScripting" => "ActiveX Script",
			"CmdExec" => "Operating system (CmdExec)",
			"PowerShell" => "PowerShell",
			"Distribution" => "Replication Distributor",
			"Merge" => "Replication Merge",
			"QueueReader" => "Replication Queue Reader",
			"Snapshot" => "Replication Snapshot",
			"LogReader" => "Replication Transaction-Log Reader",
			"ANALYSISCOMMAND" => "SQL Server Analysis Services Command",
			"ANALYSISQUERY" => "SQL Server Analysis Services Query",
			"SSIS" => "SQL Server Integration Services Package",
			"TSQL" => "Transact-SQL script (T-SQL)",
			_ => type,
		};
	}

	/// <summary>
	/// For GoToStep, Single throws when no step or more than one step has goToNumber, so the target
	/// number must match exactly one step.
	/// </summary>
	private static string GetStepAction(JobStepAction action, int goToNumber, List<JobStepDb> allSteps)
	{
		return action switch
		{
			JobStepAction.QuitWithSuccess => "Quit the job reporting success",
			JobStepAction.QuitWithFailure => "Quit the job reporting failure",
			JobStepAction.GoToNext => "Go to the next step",
			JobStepAction.GoToStep => $"Go to Step #{allSteps.Single(s => s.Number == goToNumber).Number} {allSteps.Single(s => s.Number == goToNumber).Name}",
			_ => "N/A"
		};
	}

	/// <summary>
	/// Status codes 0 to 3 map to the icons below; any other code, including a negative one, gets
	/// the question icon.
	/// </summary>
	private static string GetRunStatusIcon(int runStatus)
	{
		return runStatus switch
		{
			0 => "far fa-times-circle text-danger",  // N'Failed', 
			1 => "far fa-check-circle text-success", // N'Succeded'
			2 => "far fa-redo text-warning",         // N'Retry', 
			3 => "far fa-stop-circle text-secondary", // N'Canceled in progress', 
			_ => "far fa-question-circle text-muted", // N'Unknown'
		};
	}

	/// <summary>
	/// Uses the same codes as GetRunStatusIcon, so keep the two switches in step when adding a
	/// status.
	/// </summary>
	private static string GetStepRunStatusTitle(int runStatus)
	{
		return runStatus switch
		{
			0 => "Step failed",
			1 => "Step succeeded",
			2 => "Step retry",
			3 => "Step canceled",
			_ => "Unknown status"
		};
	}

}
