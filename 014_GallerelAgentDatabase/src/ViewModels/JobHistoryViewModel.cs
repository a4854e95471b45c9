/*
 * Turns one job history row into display strings for a history table, serialized to JSON. The
 * constructor maps the numeric run status to humanized text, an icon class and a title. It then
 * converts the run time to UTC and formats the duration twice: as compact text and as humanized
 * text.
 */
using System;
using System.Text.Json.Serialization;
using Humanizer;
using Gallerel.Agent.Database.DAL;

namespace Gallerel.Agent.Database.ViewModels;

public class JobHistoryViewModel
{
    [JsonPropertyName("runDate")]
    public string? RunDate => RunDateTime == DateTime.MinValue ? "" : RunDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffZ");

    [JsonPropertyName("runDateUTC")]
	public string? RunDateUTC => RunDateTime == DateTime.MinValue ? "" : $"UTC: {RunDateTime}";

	[JsonPropertyName("runDateTime")]
    public DateTime RunDateTime { get; set; }

    [JsonPropertyName("runTime")]
    public string? RunTime { get; set; }

    [JsonPropertyName("runDateTimeTitle")]
    public string? RunDateTimeTitle { get; set; }

    [JsonPropertyName("runStatus")]
    public string? RunStatus { get; set; }

    [JsonPropertyName("runStatusIcon")]
    public string? RunStatusIcon { get; }

    [JsonPropertyName("runStatusTitle")]
    public string? RunStatusTitle { get; }

    [JsonPropertyName("runDuration")]
    public string? RunDuration { get; }

    [JsonPropertyName("runDurationTitle")]
    public string? RunDurationTitle { get; }

    [JsonPropertyName("stepId")]
    public int StepId { get; set; }

    [JsonPropertyName("stepName")]
    public string? StepName { get; set; }

    [JsonPropertyName("server")]
    public string? Server { get; set; }

    [JsonPropertyName("message")]
    public string? Message { get; set; }

    /// <summary>
    /// Constructor:
    /// </summary>
    /// <param name="j"></param>
    public JobHistoryViewModel(JobHistory j)
    {
        StepId = j.StepNumber;
        StepName = j.StepName;
        RunStatus = ((JobRunStatus)j.RunStatus).Humanize();
        // Status codes 0 to 3 have their own icon and title; any other code, including 5, gets the
        // question icon and "Unknown status".
        RunStatusIcon = GetRunStatusIcon(j.RunStatus);
        RunStatusTitle = GetStepRunStatusTitle(j.RunStatus);

        // MinValue is kept as the no-date sentinel that blanks RunDate and RunDateUTC. Other
        // values are converted with ToUniversalTime, which treats unspecified kind as local time.
        RunDateTime = j.RunDateTime == DateTime.MinValue ? DateTime.MinValue : j.RunDateTime.ToUniversalTime();

        // The short form goes in the table cell; the humanized long form becomes the title.
        RunDuration = FormatDuration(j.RunDurationTime, true);

        RunDurationTitle = FormatDuration(j.RunDurationTime, false);

        Server = j.Server;

        Message = j.Message;
    }

    private static string GetRunStatusIcon(int runStatus) =>
        runStatus switch
        {
            0 => "far fa-times-circle text-danger",  // Failed
			1 => "far fa-check-circle text-success", // Succeeded
			2 => "far fa-redo text-warning",          // Retry
			3 => "far fa-stop-circle text-secondary", // Cancelled
			_ => "far fa-question-circle text-muted"  // Fallback
        };

	private static string GetStepRunStatusTitle(int runStatus) =>
        runStatus switch
        {
            0 => "Step failed",     // Failed
			1 => "Step succeeded",  // Succeeded
			2 => "Step retry",      // Retry
			3 => "Step canceled",   // Cancelled
			_ => "Unknown status"   // Fallback
        };

    /// <summary>
    /// The short form truncates to tenths of a second and then picks units by size: 3725.97 s
    /// becomes 3725.9 s and prints "1h 2m", 75.36 s gives "1m 15s", and 4.37 s gives "4.3s". The
    /// long form is Humanizer's text, such as "1 hour".
    /// </summary>
    private static string FormatDuration(TimeSpan duration, bool isShort)
    {
        if (isShort)
        {
			// Round the duration to 1 decimal place
			var roundedSeconds = Math.Floor(duration.TotalSeconds * 10) / 10; // Round down to 1 decimal place
			var roundedDuration = TimeSpan.FromSeconds(roundedSeconds);

			if (roundedDuration.TotalHours >= 1)
			{
				// If 1 hour or more, show in hours and minutes
				return $"{(int)roundedDuration.TotalHours}h {roundedDuration.Minutes}m";
			}
			else if (roundedDuration.TotalMinutes >= 1)
			{
				// If 1 minute or more, show in minutes and seconds
				return $"{(int)roundedDuration.TotalMinutes}m {roundedDuration.Seconds}s";
			}
			else
			{
				// Otherwise, show seconds with 1 decimal place
				return $"{roundedDuration.TotalSeconds:F1}s";
			}
		}
        else
        {
            return duration.Humanize();
        }
    }
}
