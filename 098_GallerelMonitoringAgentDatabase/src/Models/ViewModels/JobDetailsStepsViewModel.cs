/*
 * Builds the JSON view of one job step from its stored row. The constructor copies the number,
 * name and retry settings and maps the type code to a readable label. It describes the success and
 * failure actions, looking up go-to targets in the full step list. Last-run fields are filled only
 * when the step has a last-run status; otherwise the status and time show '-' and the icon and
 * titles stay null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Humanizer;
using Newtonsoft.Json;
using Gallerel.Libraries.Common.Generic;
using Gallerel.MonitoringAgent.Database.Helpers;
using Gallerel.MonitoringAgent.Database.Models.SQLServer;

namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
    public class JobDetailsStepsViewModel
    {
        /// <summary>
        /// Id is the UTF-8 bytes of the step name, so two steps with the same name get equal ids;
        /// Json.NET writes byte arrays as Base64 text.
        /// </summary>
        [JsonProperty("id")]
        public byte[] Id { get; set; }

        [JsonProperty("number")]
        public int Number { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("onSuccess")]
        public string OnSuccess { get; set; }

        [JsonProperty("onFailure")]
        public string OnFailure { get; set; }

        [JsonProperty("retryAttempts")]
        public int RetryAttempts { get; set; }

        [JsonProperty("retryInterval")]
        public int RetryInterval { get; set; }

        [JsonProperty("lastRunStatusIcon")]
        public string LastRunStatusIcon { get; set; }

        [JsonProperty("lastRunStatus")]
        public string LastRunStatus { get; set; }

        [JsonProperty("lastRunStatusTitle")]
        public string LastRunStatusTitle { get; set; }

        [JsonProperty("lastRunDateTime")]
        public string LastRunDateTime { get; set; }

        [JsonProperty("lastRunDateTimeTitle")]
        public string LastRunDateTimeTitle { get; set; }

        /// <summary>
        /// Unknown type codes pass through unchanged. The string switch is case-sensitive, so a
        /// code matches only with the exact spelling listed.
        /// </summary>
        private string GetStepType(JobStepDb j)
        {
            switch (j.Type)
            {
                case "ActiveScripting":
                    return "ActiveX Script";
                case "CmdExec":
                    return "Operating system (CmdExec)";
                case "PowerShell":
                    return "PowerShell";
                case "Distribution":
                    return "Replication Distributor";
                case "Merge":
                    return "Replication Merge";
                case "QueueReader":
                    return "Replication Queue Reader";
                case "Snapshot":
                    return "Replication Snapshot";
                case "LogReader":
                    return "Replication Transaction-Log Reader";
                case "ANALYSISCOMMAND":
                    return "SQL Server Analysis Services Command";
                case "ANALYSISQUERY":
                    return "SQL Server Analysis Services Query";
                case "SSIS":
                    return "SQL Server Integration Services Package";
                case "TSQL":
                    return "Transact-SQL script (T-SQL)";
                default:
                    return j.Type;
            }
        }

        /// <summary>
        /// For GoToStep, Single needs exactly one step in allSteps with the target number; none or
        /// several throws InvalidOperationException. allSteps must therefore hold the job's full
        /// set of steps with unique numbers. A target 3 named Cleanup gives 'Go to Step #3
        /// Cleanup'.
        /// </summary>
        private string GetStepAction(JobStepAction action, int goToNumber, List<JobStepDb> allSteps)
        {
            switch (action)
            {
                case JobStepAction.QuitWithSuccess:
                    return "Quit the job reporting success";
                case JobStepAction.QuitWithFailure:
                    return "Quit the job reporting failure";
                case JobStepAction.GoToNext:
                    return "Go to the next step";
                case JobStepAction.GoToStep:
                    var goToStep = allSteps.Single(s => s.Number == goToNumber);
                    return $"Go to Step #{goToStep.Number} {goToStep.Name}";
                default:
                    return "N/A";
            }
        }

        public JobDetailsStepsViewModel(JobStepDb j, List<JobStepDb> allSteps, DateTime now, string cultureInfo)
        {
            this.Id = Encoding.UTF8.GetBytes(j.Name);

            this.Number = j.Number;
            this.Name = j.Name;
            this.Type = this.GetStepType(j);
            this.OnSuccess = GetStepAction(j.OnSuccessAction, j.OnSuccessGoToNumber, allSteps);
            this.OnFailure = GetStepAction(j.OnFailureAction, j.OnFailureGoToNumber, allSteps);

            // JobStepDb.LastRunDateTime returns a value whenever LastRunStatus has one, so .Value
            // below always has a parsed time. The parse itself can still throw on malformed date
            // or time integers.
            if (j.LastRunStatus.HasValue)
            {
                this.LastRunStatus = j.LastRunStatus?.Humanize();
                this.LastRunStatusIcon = SqlJobHelper.GetRunStatusIcon(j.LastRunStatus.Value);
                this.LastRunStatusTitle = SqlJobHelper.GetStepRunStatusTitle(j.LastRunStatus.Value);
                // ParseExact yields an Unspecified kind, which is marked Local here before being
                // humanized against now.
                var lastRunDateTimeOffset = DateTime.SpecifyKind(j.LastRunDateTime.Value, DateTimeKind.Local);
                this.LastRunDateTime = lastRunDateTimeOffset.Humanize(dateToCompareAgainst: now) ;
                this.LastRunDateTimeTitle = new DateTimeOffset(j.LastRunDateTime.Value).ToFormattedDateTime(cultureInfo);
            }
            else
            {
                this.LastRunStatus = "-";
                this.LastRunDateTime = "-";
            }

            this.RetryAttempts = j.RetryAttempts;
            this.RetryInterval = j.RetryInterval;
        }
    }
}
