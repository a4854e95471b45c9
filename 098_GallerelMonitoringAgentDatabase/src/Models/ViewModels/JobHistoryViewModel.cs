using Humanizer;

using Gallerel.Libraries.Common.Generic;
using Gallerel.MonitoringAgent.Database.Helpers;
using Gallerel.MonitoringAgent.Database.Models.SQLServer;

using Newtonsoft.Json;

using System;

namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
    /// <summary>
    /// Job History ViewModel.
    /// </summary>
    public class JobHistoryViewModel
    {
        /// <summary>
        /// Gets the run date UTC.
        /// </summary>
        /// <value>The run date UTC.</value>
        [JsonProperty("runDate")]
        public string RunDate
        {
            get
            {
                // DateTime.MinValue means that no run time was recorded, and it is shown as an
                // empty string.
                if (this.RunDateTime == DateTime.MinValue)
                {
                    return ("");
                }
                else
                {
                    // The value is already UTC because of the constructor, so the "Z" suffix is
                    // valid.
                    return this.RunDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffZ");
                }
            }
        }

        /// <summary>
        /// Gets the run date UTC.
        /// </summary>
        /// <value>The run date UTC.</value>
        [JsonProperty("runDateUTC")]
        public string RunDateUTC
        {
            get
            {
                if (this.RunDateTime == DateTime.MinValue)
                {
                    return ("");
                }
                else
                {
                    return $"UTC: {this.RunDateTime.ToString()}";
                }
            }
        }

        /// <summary>
        /// Gets or sets the run date time.
        /// </summary>
        /// <value>The run date time.</value>
        [JsonProperty("runDateTime")]
        public DateTime RunDateTime { get; set; }

        /// <summary>
        /// Gets or sets the run time.
        /// </summary>
        /// <value>The run time.</value>
        [JsonProperty("runTime")]
        public string RunTime { get; set; }

        /// <summary>
        /// Gets or sets the run date time title.
        /// </summary>
        /// <value>The run date time title.</value>
        [JsonProperty("runDateTimeTitle")]
        public string RunDateTimeTitle { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value> Status .</value>
        [JsonProperty("runStatus")]
        public string RunStatus { get; set; }

        /// <summary>
        /// Gets the status icon.
        /// </summary>
        /// <value>The status icon.</value>
        [JsonProperty("runStatusIcon")]
        public string RunStatusIcon { get; }

        /// <summary>
        /// Gets the status title.
        /// </summary>
        /// <value> Status Title .</value>
        [JsonProperty("runStatusTitle")]
        public string RunStatusTitle { get; }

        /// <summary>
        /// Gets the run duration.
        /// </summary>
        /// <value>The duration.</value>
        [JsonProperty("runDuration")]
        public string RunDuration { get; }

        /// <summary>
        /// Gets the duration title.
        /// </summary>
        /// <value>The duration title.</value>
        [JsonProperty("runDurationTitle")]
        public string RunDurationTitle { get; }

        /// <summary>
        /// Gets or sets the step identifier.
        /// </summary>
        /// <value>The step identifier.</value>
        [JsonProperty("stepId")]
        public int StepId { get; set; }

        /// <summary>
        /// Gets or sets the name of the step.
        /// </summary>
        /// <value>The name of the step.</value>
        [JsonProperty("stepName")]
        public string StepName { get; set; }

        /// <summary>
        /// Gets or sets the server.
        /// </summary>
        /// <value>The server.</value>
        [JsonProperty("server")]
        public string Server { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="JobHistoryViewModel"/> class.
        /// </summary>
        /// <param name="j">The j.</param>
        public JobHistoryViewModel(JobHistory j, DateTime now, string cultureInfo)
        {
            // Step number 0 marks the job outcome row that JobHistoryGroupViewModel picks out.
            this.StepId = j.StepNumber;
            this.StepName = j.StepName;
            this.RunStatus = j.RunStatus.Humanize();
            this.RunStatusIcon = SqlJobHelper.GetRunStatusIcon(j.RunStatus);
            this.RunStatusTitle = SqlJobHelper.GetStepRunStatusTitle(j.RunStatus);
            this.RunDateTime = j.RunDateTime == DateTime.MinValue ? DateTime.MinValue : j.RunDateTime.ToUniversalTime();
            // The short duration is floored to one unit before it is formatted, and the title
            // keeps one decimal of precision in two words.
            this.RunDuration = j.RunDurationTime.Floor(1).ToReadableString(0, TimeSpans.DisplayFormat.Days);
            this.RunDurationTitle = j.RunDurationTime.ToReadableString(1, TimeSpans.DisplayFormat.TwoWords);
            this.Server = j.Server;
            this.Message = j.Message;
        }
    }
}
