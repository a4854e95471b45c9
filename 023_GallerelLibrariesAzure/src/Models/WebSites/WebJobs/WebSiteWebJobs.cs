using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.WebSites.WebJobs
{
    /// <summary>
    /// WebJob resource whose job details are read from "properties".
    /// </summary>
    public class WebJob : Gallerel.Libraries.Azure.Models.Base.AzureResource
    {
        /// <summary>
        /// The definition of the appservice webjobs.
        /// </summary>
        [JsonProperty("properties")]
        public WebJobProperties Properties { get; set; }
    }

    /// <summary>
    /// Property names keep the snake_case of the JSON keys they bind to.
    /// </summary>
    public class WebJobProperties
    {
        /// <summary>
        /// Gets or sets job name. Used as job identifier in ARM resource URI.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets job name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets job type.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets job status (Running, staring, stopping, disabled).
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets error message if it's in erroor status.
        /// </summary>
        [JsonProperty("error")]
        public string Error { get; set; }

        /// <summary>
        /// Gets or sets URL for documentation about webjob eystem.
        /// </summary>
        [JsonProperty("extra_info_url")]
        public string Extra_Info_Url { get; set; }

        /// <summary>
        /// Gets or sets the run command line of the webjob.
        /// </summary>
        [JsonProperty("run_command")]
        public string Run_Command { get; set; }

        /// <summary>
        /// Gets or sets the web job settings.
        /// </summary>
        [JsonProperty("settings")]
        public Dictionary<string, string> Settings { get; set; }

        /// <summary>
        /// Gets or sets the URL for this webjob.
        /// </summary>
        [JsonProperty("url")]
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets whether or not the webjob is using Amazarire SDK.
        /// </summary>
        [JsonProperty("using_sdk")]
        public bool Using_SDK { get; set; }

        /// <summary>
        /// Gets or sets the URL for the webjobs history.
        /// </summary>
        [JsonProperty("history_url")]
        public string History_Url { get; set; }

        /// <summary>
        /// Gets or sets the URL for the scheduler of the webjob.
        /// </summary>
        [JsonProperty("scheduler_logs_url")]
        public string Scheduler_Logs_Url { get; set; }

        /// <summary>
        /// Gets or sets entry for the latest run of the web job.
        /// </summary>
        [JsonProperty("latest_run")]
        public WebJobTriggeredJobRun Latest_Run { get; set; }

        /// <summary>
        /// Gets or sets the detailed status of the web job.
        /// </summary>
        [JsonProperty("detailed_status")]
        public string Detailed_Status { get; set; }

        /// <summary>
        /// Unlike its neighbours, this has no summary; it binds the "log_url" key.
        /// </summary>
        [JsonProperty("log_url")]
        public string Log_Url  { get; set; }
    }

    // for internal purposes
    internal class WebJobsHistory
    {
        /// <summary>
        /// Gets or sets List of runs of the web job.
        /// </summary>
        [JsonProperty("runs")]
        public List<WebJobTriggeredJobRun> Runs { get; set; }
    }

    /// <summary>
    /// Start_Time, End_Time and Duration are value types, so they keep their defaults when the keys
    /// are absent. A JSON null for any of them fails deserialization.
    /// </summary>
    public class WebJobTriggeredJobRun
    {
        /// <summary>
        /// Gets or sets job run identifier.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets job run name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets job run status (Success, Failed, Error).
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets job run start time
        /// </summary>
        [JsonProperty("start_time")]
        public DateTime Start_Time { get; set; }

        /// <summary>
        /// Gets or sets job run end time.
        /// </summary>
        [JsonProperty("end_time")]
        public DateTime End_Time { get; set; }

        /// <summary>
        /// Gets or sets job run duration.
        /// </summary>
        [JsonProperty("duration")]
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Gets or sets URL of the stand output stream log.
        /// </summary>
        [JsonProperty("output_url")]
        public string Output_Url { get; set; }

        /// <summary>
        /// Gets or sets URL for the error output stream log.
        /// </summary>
        [JsonProperty("error_url")]
        public string Error_Url { get; set; }

        /// <summary>
        /// Gets or sets URL for webjob.
        /// </summary>
        [JsonProperty("url")]
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets name of the job that this is a run of.
        /// </summary>
        [JsonProperty("job_name")]
        public string Job_Name { get; set; }

        /// <summary>
        /// Gets or sets the webjob trigger kind.
        /// </summary>
        [JsonProperty("trigger")]
        public string Trigger { get; set; }
    }
}
