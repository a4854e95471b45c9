/*
 * Holds the BizTalk group health-check settings: count thresholds for orphaned instances,
 * reference-count problems and throttling, grace-time thresholds for spool and tracking data, and
 * switches for assemblies, SQL Agent jobs and SSO. Only Assemblies and the SQL Agent overrides
 * list have initialisers. Every other section is null until it is set or read from the file. The
 * static DefaultSettings properties are kept out of the JSON. Each returns a new object on every
 * read, so a caller can change one default without touching another.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings.Base;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Settings
{
    /// <summary>
    /// The limits and switches of the BizTalk group health check.
    /// </summary>
    public class HealthCheckConfiguration
    {
        /// <summary>
        /// The one section that is never null on a new object, though it starts with Enabled at its
        /// default of false, not the default value shown below.
        /// </summary>
        public Assemblies Assemblies { get; set; } = new Assemblies();

        public CountThreshold OrphanedInstances { get; set; }

        public CountThreshold MessagesWithNegativeRefCount { get; set; }

        public CountThreshold MessagesWithoutRefCount { get; set; }

        public CountThreshold ThrottlingLimit { get; set; }

        public CountWithGraceTimeThreshold Spool { get; set; }

        public CountWithGraceTimeThreshold TrackingData { get; set; }

        public SqlAgentJobsSettings SqlAgentJobs { get; set; }

        public SsoSettings Sso { get; set; }

        [JsonIgnore]
        public static Assemblies DefaultSettingsAssemblies => new Assemblies { Enabled = true };

        /// <summary>
        /// Shared default for the orphaned-instance and reference-count checks. A count of 1
        /// reaches the warning level and a count of 10 reaches the error level.
        /// </summary>
        [JsonIgnore]
        public static CountThreshold DefaultSettingsCountThreshold => new CountThreshold { WarningThreshold = 1, ErrorThreshold = 10 };

        /// <summary>
        /// The throttling default uses a warning level of 5 and an error level of 15.
        /// </summary>
        [JsonIgnore]
        public static CountThreshold DefaultSettingsThrottlingLimit => new CountThreshold { WarningThreshold = 5, ErrorThreshold = 15 };

        /// <summary>
        /// Spool and tracking data share the same defaults: 500000 to warn, 1000000 to err, and
        /// zero grace time, so a count over the limit counts at once.
        /// </summary>
        [JsonIgnore]
        public static CountWithGraceTimeThreshold DefaultSettingsSpool => new CountWithGraceTimeThreshold { WarningThreshold = 500000, ErrorThreshold = 1000000, WarningGraceTime = TimeSpan.Zero, ErrorGraceTime = TimeSpan.Zero };

        [JsonIgnore]
        public static CountWithGraceTimeThreshold DefaultSettingsTrackingData => new CountWithGraceTimeThreshold { WarningThreshold = 500000, ErrorThreshold = 1000000, WarningGraceTime = TimeSpan.Zero, ErrorGraceTime = TimeSpan.Zero };

        [JsonIgnore]
        public static SqlAgentJobsSettings DefaultSettingsSqlAgentJobs => new SqlAgentJobsSettings { Enabled = true };

        /// <summary>
        /// SSO checking is off by default, while the assemblies and SQL Agent job checks are on.
        /// </summary>
        [JsonIgnore]
        public static SsoSettings DefaultSettingsSso => new SsoSettings { Enabled = false };
    }

    /// <summary>
    /// The BizTalk SQL Agent jobs check and its per-job overrides.
    /// </summary>
    public class SqlAgentJobsSettings
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// Starts empty, so a settings object with no overrides treats every job by the general
        /// rule.
        /// </summary>
        public List<SqlAgentJobOverride> Overrides { get; set; } = new List<SqlAgentJobOverride>();
    }

    /// <summary>
    /// Jobs whose name matches Filter are ignored, or expected in ExpectedEnabled state.
    /// </summary>
    public class SqlAgentJobOverride
    {
        public string Filter { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The canonical name of the built-in job this override refers to.
        /// </summary>
        public string BuiltInJobCanonicalName { get; set; }

        public bool Enabled { get; set; }

        public bool Ignore { get; set; }

        /// <summary>
        /// Only when this is true does ExpectedEnabled state the job's expected on/off state.
        /// </summary>
        public bool OverrideExpectedState { get; set; }

        public bool ExpectedEnabled { get; set; }
    }

    public class SsoSettings
    {
        public bool Enabled { get; set; }
    }
}
