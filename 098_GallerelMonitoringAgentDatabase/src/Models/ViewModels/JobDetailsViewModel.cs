using Humanizer;

using Gallerel.Libraries.Common.Generic;
using Gallerel.MonitoringAgent.Database.Helpers;
using Gallerel.MonitoringAgent.Database.Models.SQLServer;

using Newtonsoft.Json;

using System;

namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
    /// <summary>
    /// Job Details ViewModel.
    /// </summary>
    public class JobDetailsViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JobDetailsViewModel"/> class.
        /// </summary>
        /// <param name="jobDetails">The job details.</param>
        /// <param name="now">Current Date and Time.</param>
        /// <param name="cultureInfo">The culture information.</param>
        public JobDetailsViewModel(JobDetails jobDetails, DateTime now, string cultureInfo)
        {
            // Map information from SQLServer JobDetails model object.
            this.JobId = jobDetails.JobId;
            // Name and Description are copied as they stand; no trimming or null replacement is
            // done here.
            this.Name = jobDetails.Name;
            this.Description = jobDetails.Description;

            this.IsEnabled = jobDetails.Enabled;
            this.IsRunning = jobDetails.IsRunning;

            // Start time and current run duration only mean something while the job runs, so an
            // idle job gets empty strings rather than nulls.
            if (this.IsRunning)
            {
                if (jobDetails.StartExecutionTime.HasValue)
                {
                    this.StartExecutionTime = jobDetails.StartExecutionTime.Value.ToFormattedDateTime(cultureInfo);
                }

                if (jobDetails.CurrentRunDuration.HasValue)
                {
                    // The run duration arrives as whole seconds and is shown with one unit of
                    // precision in the two-word format.
                    this.CurrentRunDuration = TimeSpan.FromSeconds(jobDetails.CurrentRunDuration.Value).ToReadableString(1, TimeSpans.DisplayFormat.TwoWords);
                }
            }
            else
            {
                this.StartExecutionTime = string.Empty;
                this.CurrentRunDuration = string.Empty;
            }

            this.Owner = jobDetails.Owner;
            this.Category = jobDetails.Category;

            // Created and modified are converted to UTC so that the "Z" suffix written by Created
            // and Modified is correct.
            this.CreatedDateTime = jobDetails.Created == DateTime.MinValue ? DateTime.MinValue : jobDetails.Created.ToUniversalTime();
            this.ModifiedDateTime = jobDetails.Modified == DateTime.MinValue ? DateTime.MinValue : jobDetails.Modified.ToUniversalTime();

            // All last-run fields are set only when a last run status exists; otherwise they stay
            // null. LastRunTime and LastRunDuration are read with .Value, so a status without both
            // of them throws here.
            if (jobDetails.LastRunStatus.HasValue)
            {
                this.LastRunStatus = jobDetails.LastRunStatus?.Humanize();
                this.LastRunStatusIcon = SqlJobHelper.GetRunStatusIcon(jobDetails.LastRunStatus.Value);
                // The stored run time is marked as local before humanizing so that it is compared
                // with now on the same clock, giving text such as "3 hours ago".
                this.LastRunDateTime = DateTime.SpecifyKind(jobDetails.LastRunTime.Value, DateTimeKind.Local).Humanize(dateToCompareAgainst: now);
                // The title holds the exact culture-formatted time that goes with the relative
                // text above.
                this.LastRunDateTimeTitle = new DateTimeOffset(jobDetails.LastRunTime.Value).ToFormattedDateTime(cultureInfo);
                // The short form counts down to seconds, while the title below expresses the whole
                // duration in seconds only; for example, 125 seconds is shown in the title as "125
                // seconds".
                this.LastRunDuration = TimeSpan.FromSeconds(jobDetails.LastRunDuration.Value).Humanize(minUnit: Humanizer.Localisation.TimeUnit.Second);
                this.LastRunDurationTitle = TimeSpan.FromSeconds(jobDetails.LastRunDuration.Value).Humanize(maxUnit: Humanizer.Localisation.TimeUnit.Second, minUnit: Humanizer.Localisation.TimeUnit.Second);
            }
        }

        /// <summary>
        /// Gets or sets the job identifier.
        /// </summary>
        /// <value>The job identifier.</value>
        [JsonProperty("jobId")]
        public Guid JobId { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// This is the raw flag; JSON receives it only through the Enabled and EnabledTitle text.
        /// </summary>
        [JsonIgnore]
        public bool IsEnabled { get; }

        /// <summary>
        /// Gets the enabled.
        /// </summary>
        /// <value>The enabled.</value>
        [JsonProperty("enabled")]
        public string Enabled
        {
            get
            {
                if (!this.IsEnabled) return "No"; else return "Yes";
            }
        }

        /// <summary>
        /// Gets the enabled title.
        /// </summary>
        /// <value>The enabled title.</value>
        [JsonProperty("enabledTitle")]
        public string EnabledTitle
        {
            get
            {
                if (!this.IsEnabled) return "Job is Disabled"; else return "Job is Enabled";
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is running.
        /// </summary>
        /// <value><c>true</c> if this instance is running; otherwise, <c>false</c>.</value>
        [JsonProperty("isRunning")]
        public bool IsRunning { get; set; }

        /// <summary>
        /// Gets or sets the start execution time.
        /// </summary>
        /// <value>The start execution time.</value>
        [JsonProperty("startExecutionTime")]
        public string StartExecutionTime { get; set; }

        /// <summary>
        /// Gets or sets the duration of the current run.
        /// </summary>
        /// <value>The duration of the current run.</value>
        [JsonProperty("currentRunDuration")]
        public string CurrentRunDuration { get; set; }

        /// <summary>
        /// Gets or sets the last run status icon.
        /// </summary>
        /// <value>The last run status icon.</value>
        [JsonProperty("lastRunStatusIcon")]
        public string LastRunStatusIcon { get; set; }

        /// <summary>
        /// Gets or sets the last run status.
        /// </summary>
        /// <value>The last run status.</value>
        [JsonProperty("lastRunStatus")]
        public string LastRunStatus { get; set; }

        /// <summary>
        /// Gets or sets the last run date time.
        /// </summary>
        /// <value>The last run date time.</value>
        [JsonProperty("lastRunDateTime")]
        public string LastRunDateTime { get; set; }

        /// <summary>
        /// Gets or sets the last run date time title.
        /// </summary>
        /// <value>The last run date time title.</value>
        [JsonProperty("lastRunDateTimeTitle")]
        public string LastRunDateTimeTitle { get; set; }

        /// <summary>
        /// Gets or sets the duration of the last run.
        /// </summary>
        /// <value>The duration of the last run.</value>
        [JsonProperty("lastRunDuration")]
        public string LastRunDuration { get; set; }

        /// <summary>
        /// Gets or sets the last run duration title.
        /// </summary>
        /// <value>The last run duration title.</value>
        [JsonProperty("lastRunDurationTitle")]
        public string LastRunDurationTitle { get; set; }

        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        /// <value>The category.</value>
        [JsonProperty("category")]
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets the owner.
        /// </summary>
        /// <value>The owner.</value>
        [JsonProperty("owner")]
        public string Owner { get; set; }

        /// <summary>
        /// Gets the created.
        /// </summary>
        /// <value>The created.</value>
        [JsonProperty("created")]
        public string Created
        {
            get
            {
                // DateTime.MinValue means that no creation time was set, and it is shown as an
                // empty string.
                if (this.CreatedDateTime == DateTime.MinValue)
                {
                    return ("");
                }
                else
                {
                    // The value is already UTC, so the literal "Z" in the format is accurate.
                    return this.CreatedDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffZ");
                }
            }
        }


        /// <summary>
        /// Gets the created UTC.
        /// </summary>
        /// <value>The created UTC.</value>
        [JsonProperty("createdUTC")]
        public string CreatedUTC
        {
            get
            {
                if (this.CreatedDateTime == DateTime.MinValue)
                {
                    return ("");
                }
                else
                {
                    // The text uses the default culture-dependent ToString format, unlike Created.
                    return $"UTC: {this.CreatedDateTime.ToString()}";
                }
            }
        }

        /// <summary>
        /// Gets or sets the created date time.
        /// </summary>
        /// <value>The created date time.</value>
        [JsonProperty("createdDateTime")]
        public DateTime CreatedDateTime { get; set; }

        /// <summary>
        /// Gets the modified.
        /// </summary>
        /// <value>The modified.</value>
        [JsonProperty("modified")]
        public string Modified
        {
            get
            {
                // DateTime.MinValue means that no modification time was set, and it is shown as an
                // empty string.
                if (this.ModifiedDateTime == DateTime.MinValue)
                {
                    return ("");
                }
                else
                {
                    return this.ModifiedDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffZ");
                }
            }
        }

        /// <summary>
        /// Gets the modified UTC.
        /// </summary>
        /// <value>The modified UTC.</value>
        [JsonProperty("modifiedUTC")]
        public string ModifiedUTC
        {
            get
            {
                if (this.ModifiedDateTime == DateTime.MinValue)
                {
                    return ("");
                }
                else
                {
                    return $"UTC: {this.ModifiedDateTime.ToString()}";
                }
            }
        }

        /// <summary>
        /// Gets or sets the modified date time.
        /// </summary>
        /// <value>The modified date time.</value>
        [JsonProperty("modifiedDateTime")]
        public DateTime ModifiedDateTime { get; set; }
    }
}
