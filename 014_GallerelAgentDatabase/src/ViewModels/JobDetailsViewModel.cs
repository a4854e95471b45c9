/*
 * Builds the display model for one job's detail page from a JobDetails record, serialized to JSON.
 * The constructor copies the identity and ownership fields and formats the current run only while
 * the job is running. It converts creation and modification times to UTC and, when a last run
 * status exists, fills the last-run status, icon, relative time and duration. The Created and
 * Modified strings are computed from the stored UTC values, with DateTime.MinValue meaning no
 * date.
 */
using System;
using System.Text.Json.Serialization;
using Humanizer;
using Gallerel.Agent.Database.DAL;

namespace Gallerel.Agent.Database.ViewModels;

public class JobDetailsViewModel
{
    #region Job Details (Side by side with step detail block)

    // (Left column)
    [JsonPropertyName("jobId")]
    public Guid JobId { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    // Used only for backend logic to get both the Enabled icon and Enabled text.
    [JsonIgnore]
    public bool IsEnabled { get; }

    [JsonPropertyName("enabled")]
    public string Enabled => IsEnabled ? "Yes" : "No";

    [JsonPropertyName("enabledTitle")]
    public string EnabledTitle => IsEnabled ? "Job is Enabled" : "Job is Disabled";

    // (Right column)
    [JsonPropertyName("isRunning")]
    public bool IsRunning { get; set; }

    /// <summary>
    /// Round-trip ("O") text of the start time. It is empty when the job is not running, and null
    /// when the job is running but the start time is missing.
    /// </summary>
    [JsonPropertyName("startExecutionTime")]
    public string StartExecutionTime { get; set; }

	/// <summary>
	/// Humanized elapsed time of the current run, e.g. 90 seconds gives "1 minute".
	/// </summary>
	[JsonPropertyName("currentRunDuration")]
    public string CurrentRunDuration { get; set; }
    #endregion

	#region Last Run Job Outcome

    // (Right column)
    [JsonPropertyName("lastRunStatusIcon")]
    public string? LastRunStatusIcon { get; set; }

    [JsonPropertyName("lastRunStatus")]
    public string? LastRunStatus { get; set; }

    [JsonPropertyName("lastRunDateTime")]
    public string? LastRunDateTime { get; set; }

    [JsonPropertyName("lastRunDateTimeTitle")]
    public string? LastRunDateTimeTitle { get; set; }

    [JsonPropertyName("lastRunDuration")]
    public string? LastRunDuration { get; set; }

    [JsonPropertyName("lastRunDurationTitle")]
    public string? LastRunDurationTitle { get; set; }
    #endregion

	#region Job Information
	// (Middle column)
    [JsonPropertyName("category")]
    public string? Category { get; set; }

    [JsonPropertyName("owner")]
    public string? Owner { get; set; }

    [JsonPropertyName("created")]
    public string? Created => CreatedDateTime == DateTime.MinValue ? "" : CreatedDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffZ");

    [JsonPropertyName("createdUTC")]
    public string? CreatedUTC => CreatedDateTime == DateTime.MinValue ? "" : $"UTC: {CreatedDateTime}";

    [JsonPropertyName("createdDateTime")]
    public DateTime CreatedDateTime { get; set; }

    [JsonPropertyName("modified")]
    public string? Modified => ModifiedDateTime == DateTime.MinValue ? "" : ModifiedDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffZ");

    [JsonPropertyName("modifiedUTC")]
    public string? ModifiedUTC => ModifiedDateTime == DateTime.MinValue ? "" : $"UTC: {ModifiedDateTime}";

    [JsonPropertyName("modifiedDateTime")]
    public DateTime ModifiedDateTime { get; set; }
    #endregion

	#region Constructor
	/// <summary>
	/// Constructor:
	/// </summary>
	/// <param name="jobDetails"></param>
	/// <param name="now"></param>
	public JobDetailsViewModel(JobDetails jobDetails, DateTime now)
	{
		JobId		= jobDetails.JobId;
		Name		= jobDetails.Name;
		Description = jobDetails.Description;

		// IsEnabled is getter-only, so this constructor is the only place it can be set.
		IsEnabled = jobDetails.Enabled;

		IsRunning = jobDetails.IsRunning;
		if (IsRunning == true)
		{
			if (jobDetails.StartExecutionTime.HasValue)
			{
				StartExecutionTime = jobDetails.StartExecutionTime.Value.ToString("O");
			}

			if (jobDetails.CurrentRunDuration.HasValue)
			{
				// The duration is cast to whole seconds before humanizing, so any fraction is
				// dropped.
				CurrentRunDuration = TimeSpan.FromSeconds((int)jobDetails.CurrentRunDuration.Value).Humanize();
			}
		}
		else
		{
			StartExecutionTime = string.Empty;
			CurrentRunDuration = string.Empty;
		}

        Owner			= jobDetails.Owner;
        Category		= jobDetails.Category;
		// ToUniversalTime treats unspecified-kind values as local time. MinValue is kept as the
		// no-date sentinel that blanks Created and Modified.
		CreatedDateTime = jobDetails.Created == DateTime.MinValue ? DateTime.MinValue : jobDetails.Created.ToUniversalTime();
		ModifiedDateTime = jobDetails.Modified == DateTime.MinValue ? DateTime.MinValue : jobDetails.Modified.ToUniversalTime();

		// Make sure we have a last run status.
        if (jobDetails.LastRunStatus != null)
        {
            // Precondition: whenever LastRunStatus is set, LastRunTime and LastRunDuration must
            // also have values, because .Value throws InvalidOperationException otherwise.
            LastRunStatus = ((JobRunStatus)jobDetails.LastRunStatus).Humanize(); // Text should use humanized text.
			LastRunStatusIcon = GetRunStatusIcon((int)jobDetails.LastRunStatus);

            //jobDetails.LastRunTime is local time in database; mark it as local time
            var localKind = DateTime.SpecifyKind(jobDetails.LastRunTime.Value, DateTimeKind.Local);
            // The text is relative to the supplied now, e.g. "2 hours ago".
            LastRunDateTime = localKind.Humanize(dateToCompareAgainst: now);
            // DateTimeOffset takes its offset from the value's Kind, using local time for
            // unspecified values, and "O" prints that offset in round-trip form.
            LastRunDateTimeTitle = new DateTimeOffset(jobDetails.LastRunTime.Value).ToString("O");

			// Special formatting as in old releease (Ugly - but works)
            // Convert lastRunDuration to "value in seconds"
            LastRunDuration = TimeSpan.FromSeconds(ConvertRunDurationToSeconds(jobDetails.LastRunDuration.Value)).Humanize();
			LastRunDurationTitle = TimeSpan.FromSeconds(ConvertRunDurationToSeconds(jobDetails.LastRunDuration.Value)).Humanize();
        }
	}

    /// <summary>
    /// Converts a run duration encoded as HHMMSS to seconds
    /// </summary>
    /// <param name="runDuration"></param>
    /// <returns></returns>
    private static int ConvertRunDurationToSeconds(int runDuration)
    {
        // runDuration packs hours, minutes and seconds into decimal digits. For example, 13005
        // gives 1 hour, 30 minutes and 5 seconds, which is 3600 + 1800 + 5 = 5405.
        var hours = runDuration / 10000;
        var minutes = (runDuration / 100) % 100;
        var seconds = runDuration % 100;

        return (hours * 3600) + (minutes * 60) + seconds;
    }

    /// <summary>
    /// Maps run status codes to icon classes; 4 and any other unlisted value fall through to the
    /// question icon.
    /// </summary>
    private static string GetRunStatusIcon(int runStatus) => runStatus switch
    {
        0 => "far fa-times-circle text-danger",   // Failed
        1 => "far fa-check-circle text-success",  // Succeeded
        2 => "far fa-redo text-warning",          // Retry
        3 => "far fa-stop-circle text-secondary", // Cancelled
        5 => "far fa-info-circle text-info",      // In progress
        _ => "far fa-question-circle text-muted"
    };

	#endregion
}
