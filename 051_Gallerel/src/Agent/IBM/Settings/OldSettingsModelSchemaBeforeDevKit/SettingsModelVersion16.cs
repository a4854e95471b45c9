/*
 * Describes a settings tree whose root holds environment, debug, version and culture values plus a
 * list of queue managers. Each queue manager carries connection, SSL and credential values, its
 * own specific queues and exclude filters. Warning and error thresholds come from an inheritance
 * chain: counts in LimitVersion16, time spans added by TimeLimitVersion16, and evaluation type and
 * quotas added by QuotaTimeLimitVersion16, which queue managers and specific queues both extend.
 */
using System.Collections.Generic;

namespace Gallerel.Agent.IBM.Settings.OldSettingsModelSchemaBeforeDevKit
{
    public class ExcludeFilterVersion16
    {
        public string Filter { get; set; }
        /// <summary>
        /// Defaults to true, so a filter whose input never sets this flag is active.
        /// </summary>
        public bool Enabled { get; set; } = true;
    }

    public class LimitVersion16
    {
        public int WarningLimit { get; set; }
        public int ErrorLimit { get; set; }
    }

    public class ProtectedString
    {
        public string Protected { get; set; }
    }

    /// <summary>
    /// Inherits all count, time and quota thresholds, so each queue manager has its own limits
    /// beside its connection values.
    /// </summary>
    public class QueueManagerVersion16 : QuotaTimeLimitVersion16
    {
        public string Name { get; set; }
        public string Description { get; set; }        
        public string Server { get; set; }
        public string Manager { get; set; }
        public int Port { get; set; }
        public bool UseSSL { get; set; }
        public string SSLCipherSpec { get; set; }
        public string SSLKeyRepository { get; set; }
        public string SSLPeerNameProperty { get; set; }
        public string SSLCertificateLabel { get; set; }
        public bool AuthenticationEnabled { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// Kept as a raw JSON element, so any JSON shape is accepted; it stays null unless set.
        /// </summary>
        public System.Text.Json.JsonElement? Password { get; set; }
        public string Channel { get; set; }
        public int PollTimeout { get; set; }
        /// <summary>
        /// Both flags default to true, so an entry that omits them is enabled and filters system
        /// queues.
        /// </summary>
        public bool Enabled { get; set; } = true;
        public bool FilterSystemEnabled { get; set; } = true;
        /// <summary>
        /// Both lists start empty, so they can be iterated without a null check.
        /// </summary>
        public List<SpecificQueueVersion16> SpecificQueues { get; set; } = new List<SpecificQueueVersion16>();
        public List<ExcludeFilterVersion16> ExcludeFilters { get; set; } = new List<ExcludeFilterVersion16>();
    }

    public class QuotaTimeLimitVersion16 : TimeLimitVersion16
    {
        public EvaluationTypeVersion16 EvaluationType { get; set; }

        public int WarningQuota { get; set; }
        public int ErrorQuota { get; set; }
    }

    public class SettingsModelVersion16
    {
        public string Environment { get; set; }
        public bool Debug { get; set; }
        public string Version { get; set; }
        public string CultureInfo { get; set; }
        /// <summary>
        /// Has no initializer, unlike the per-manager lists, so it is null until assigned.
        /// </summary>
        public List<QueueManagerVersion16> QueueManagers { get; set; }
    }

    public class SpecificQueueVersion16 : QuotaTimeLimitVersion16
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class TimeLimitVersion16 : LimitVersion16
    {
        /// <summary>
        /// Unset spans stay TimeSpan.Zero.
        /// </summary>
        public System.TimeSpan WarningTimeSpan { get; set; }
        public System.TimeSpan ErrorTimeSpan { get; set; }
    }
}
