/*
 * Models a web job and its run history as Newtonsoft.Json reads them. WebJobProperties carries
 * status, URLs and settings, and its latest run uses the Latest_Run type. The history wrapper
 * lists WebJobTriggeredJobRun entries, and each entry reuses Latest_Run for its properties. A
 * current run and a past run therefore share one shape.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.AppServices.WebJobs;

public class WebJobProperties
{
    /// <summary>
    /// The same Latest_Run type is used for each history entry's Properties, so changing it affects
    /// both.
    /// </summary>
    [JsonProperty("latest_run")]
    public Latest_Run Latest_Run { get; set; }

    [JsonProperty("history_url")]
    public string History_Url { get; set; }

    [JsonProperty("scheduler_logs_url")]
    public string Scheduler_Logs_Url { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; }

    [JsonProperty("detailed_status")]
    public string Detailed_Status { get; set; }

    [JsonProperty("log_url")]
    public string Log_Url { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("run_command")]
    public string Run_Command { get; set; }

    [JsonProperty("url")]
    public string Url { get; set; }

    [JsonProperty("extra_info_url")]
    public string Extra_Info_Url { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("error")]
    public string Error { get; set; }

    /// <summary>
    /// Non-nullable, so a missing "using_sdk" key reads as false.
    /// </summary>
    [JsonProperty("using_sdk")]
    public bool Using_SDK { get; set; }

    /// <summary>
    /// All values are strings; the JSON must carry setting values as strings to bind here.
    /// </summary>
    [JsonProperty("settings")]
    public Dictionary<string, string> Settings { get; set; }

}

///////////////////////////////////////////////////////////////////////
// History
///////////////////////////////////////////////////////////////////////
internal class WebJobsHistory
{    
    /// <summary>
    /// Maps the "runs" array; each run's details are nested under its Properties, not held on the
    /// entry itself.
    /// </summary>
    [JsonProperty("runs")]
    public List<WebJobTriggeredJobRun> Runs { get; set; }
}

/// <summary>
/// One history entry in resource form, with id, name, type and location on the outside and the run
/// data inside Properties.
/// </summary>
public class WebJobTriggeredJobRun
{
    [JsonProperty("id")]
    public string Id { get; set; }
    [JsonProperty("name")]
    public string Name { get; set; }
    [JsonProperty("type")]
    public string Type { get; set; }
    [JsonProperty("location")]
    public string Location { get; set; }
    [JsonProperty("properties")]
    public Latest_Run Properties { get; set; }
}

public class Latest_Run
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; }
    /// <summary>
    /// Non-nullable, so a run body without this key reads as DateTime.MinValue, and so does
    /// End_Time below.
    /// </summary>
    [JsonProperty("start_time")]
    public DateTime Start_Time { get; set; }
    [JsonProperty("end_time")]
    public DateTime End_Time { get; set; }
    /// <summary>
    /// Newtonsoft.Json reads a TimeSpan from its string form, such as "00:01:30.5" for ninety and a
    /// half seconds.
    /// </summary>
    [JsonProperty("duration")]
    public TimeSpan Duration { get; set; }
    [JsonProperty("output_url")]
    public string Output_Url { get; set; }
    [JsonProperty("error_url")]
    public string Error_Url { get; set; }
    [JsonProperty("url")]
    public string Url { get; set; }
    [JsonProperty("job_name")]
    public string Job_Name { get; set; }
    [JsonProperty("trigger")]
    public string Trigger { get; set; }
}
