using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    /// <summary>
    /// Represents the information about a SQL Agent job.
    /// </summary>
    internal class SqlAgentJobInfo
    {
        /// <summary>
        /// Gets or sets the name of the SQL Agent job.
        /// </summary>
        public string JobName { get; set; }
        
        /// <summary>
        /// Gets or sets the server name where the job is located.
        /// </summary>
        public string ServerName { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether the job is enabled.
        /// </summary>
        public bool IsEnabled { get; set; }
        
        /// <summary>
        /// Gets or sets the status of the last job run (0=Failed, 1=Succeeded, 2=Retry, 3=Canceled, 4=In progress).
        /// </summary>
        public int? LastRunStatus { get; set; }
        
        /// <summary>
        /// Gets or sets the date of the last job run in yyyyMMdd format (sysjobhistory.run_date).
        /// </summary>
        public int? LastRunDate { get; set; }
        
        /// <summary>
        /// Gets or sets the time of the last job run in HHmmss format (sysjobhistory.run_time).
        /// </summary>
        public int? LastRunTime { get; set; }
        
        /// <summary>
        /// Gets or sets the duration of the last job run in HHmmss format (sysjobhistory.run_duration).
        /// </summary>
        public int? LastRunDuration { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether the job is currently running.
        /// </summary>
        public bool IsCurrentlyRunning { get; set; }
        
        /// <summary>
        /// Gets a value indicating whether the last job run failed.
        /// </summary>
        public bool HasFailed => LastRunStatus.HasValue && LastRunStatus.Value == 0;
        
        /// <summary>
        /// Gets a value indicating whether the job has never been run.
        /// </summary>
        public bool HasNeverRun => !LastRunStatus.HasValue;
        
        /// <summary>
        /// Gets the friendly text representation of the last run status.
        /// </summary>
        public string LastRunStatusText
        {
            get
            {
                if (!LastRunStatus.HasValue)
                {
                    return "Never run";
                }

                // Codes follow the msdb run_status values; any other value reads "Unknown".
                return LastRunStatus.Value switch
                {
                    0 => "Failed",
                    1 => "Succeeded",
                    2 => "Retry",
                    3 => "Canceled",
                    4 => "In progress",
                    _ => "Unknown"
                };
            }
        }
        
        /// <summary>
        /// Gets the date of the last run in yyyy-MM-dd format, or "N/A" if never run.
        /// </summary>
        public string LastRunDateFormatted
        {
            get
            {
                if (!LastRunDate.HasValue)
                {
                    return "N/A";
                }

                // Splits a yyyyMMdd integer, e.g. 20240315 gives year 2024, month 3, day 15, shown
                // as "2024-03-15".
                var date = LastRunDate.Value;
                var year = date / 10000;
                var month = (date / 100) % 100;
                var day = date % 100;
                return $"{year:D4}-{month:D2}-{day:D2}";
            }
        }
        
        /// <summary>
        /// Gets the time of the last run in HH:mm:ss format, or "N/A" if never run.
        /// </summary>
        public string LastRunTimeFormatted
        {
            get
            {
                if (!LastRunTime.HasValue)
                {
                    return "N/A";
                }

                // Splits an HHmmss integer, e.g. 93005 gives 09:30:05; leading zeros are lost in
                // the integer so padding restores them.
                var time = LastRunTime.Value;
                var hours = time / 10000;
                var minutes = (time / 100) % 100;
                var seconds = time % 100;
                return $"{hours:D2}:{minutes:D2}:{seconds:D2}";
            }
        }
        
        /// <summary>
        /// Gets the duration of the last run in HH:mm:ss format, or "N/A" if never run.
        /// </summary>
        public string LastRunDurationFormatted
        {
            get
            {
                if (!LastRunDuration.HasValue)
                {
                    return "N/A";
                }

                // Same split as the time, e.g. 12530 gives 01:25:30; 100 hours or more print three
                // hour digits.
                var duration = LastRunDuration.Value;
                var hours = duration / 10000;
                var minutes = (duration / 100) % 100;
                var seconds = duration % 100;
                return $"{hours:D2}:{minutes:D2}:{seconds:D2}";
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether this is a known Gallerel job.
        /// </summary>
        public bool IsKnownJob { get; set; }
        
        /// <summary>
        /// Gets or sets the monitoring behavior for this job.
        /// </summary>
        public MonitoringBehavior? Behavior { get; set; }
        
        /// <summary>
        /// Gets the text representation of the monitoring behavior.
        /// </summary>
        public string BehaviorText { get; set; } = "Generic";
        
        /// <summary>
        /// Gets or sets the deviation description if job doesn't meet expectations.
        /// </summary>
        public string DeviationText { get; set; } = string.Empty;
        
        /// <summary>
        /// Gets or sets the expected enabled state.
        /// </summary>
        public bool? ExpectedEnabled { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether the health state should be ignored.
        /// </summary>
        public bool IsIgnored { get; set; }

        /// <summary>
        /// Explicit check health result.
        /// </summary>
        public SqlAgentJobHealth Health { get; set; }
        
        /// <summary>
        /// Gets or sets the expected state description.
        /// </summary>
        public string ExpectedStateText { get; set; } = "Any";
        
        /// <summary>
        /// Gets or sets the default schedule (for built-in maintenance jobs).
        /// </summary>
        public string DefaultSchedule { get; set; } = string.Empty;
        
        /// <summary>
        /// Gets or sets a description of what the job does.
        /// </summary>
        public string WhatItDoes { get; set; } = string.Empty;
        
        /// <summary>
        /// Gets or sets the expected duration.
        /// </summary>
        public string ExpectedDuration { get; set; } = string.Empty;
        
        /// <summary>
        /// Gets or sets what to monitor for this job.
        /// </summary>
        public string WhatToMonitor { get; set; } = string.Empty;
        
        /// <summary>
        /// Gets or sets the product version where the job was introduced.
        /// </summary>
        public string IntroducedInProduct { get; set; } = string.Empty;
        
        /// <summary>
        /// Gets or sets the SQL-provided job description from msdb.
        /// </summary>
        public string SqlDescription { get; set; } = string.Empty;
        
        /// <summary>
        /// Gets or sets the configuration-provided job description from BuiltInJobNames settings.
        /// </summary>
        public string ConfigurationDescription { get; set; } = string.Empty;
        
        /// <summary>
        /// Gets or sets the configured Built-in job name pattern from settings (used for documentation links).
        /// </summary>
        public string ConfiguredBuiltInJobName { get; set; } = string.Empty;
        
        /// <summary>
        /// Gets a value indicating whether an SQL description is available.
        /// </summary>
        public bool HasSqlDescription => !string.IsNullOrWhiteSpace(SqlDescription);
        
        /// <summary>
        /// Gets a value indicating whether a configuration description is available.
        /// </summary>
        public bool HasConfigurationDescription => !string.IsNullOrWhiteSpace(ConfigurationDescription);
        
        /// <summary>
        /// Gets a value indicating whether a configured Built-in job name is available.
        /// </summary>
        public bool HasConfiguredBuiltInJobName => !string.IsNullOrWhiteSpace(ConfiguredBuiltInJobName);
        
        /// <summary>
        /// Gets a value indicating whether this job has any deviation from expectations.
        /// </summary>
        public bool HasDeviation => Health != SqlAgentJobHealth.Ok && Health != SqlAgentJobHealth.Info && !string.IsNullOrEmpty(DeviationText);
        /// <summary>
        /// Error and warning drive severity ranking; Info ranks above Ok.
        /// </summary>
        public bool IsError => Health == SqlAgentJobHealth.Error;
        public bool IsWarning => Health == SqlAgentJobHealth.Warning;

        /// <summary>
        /// Sorts jobs by severity first (Error, Warning, Info, Ok), then by job name ascending.
        /// </summary>
        public static List<SqlAgentJobInfo> SortBySeverityThenName(IEnumerable<SqlAgentJobInfo> jobs)
        {
            // A null sequence yields an empty list rather than throwing.
            if (jobs == null)
            {
                return new List<SqlAgentJobInfo>();
            }

            // Higher rank first, so errors lead; equal ranks sort by name ignoring case.
            return jobs
                .OrderByDescending(j => GetSeverityRank(j))
                .ThenBy(j => j.JobName, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Gets the numeric severity rank where higher values indicate higher severity.
        /// </summary>
        private static int GetSeverityRank(SqlAgentJobInfo job)
        {
            // Null jobs rank like Ok instead of throwing.
            if (job == null)
            {
                return 0;
            }

            if (job.IsError)
            {
                return 3;
            }

            if (job.IsWarning)
            {
                return 2;
            }

            return job.Health == SqlAgentJobHealth.Info ? 1 : 0;
        }
    }
}
