/*
 * Per-queue thresholds with an Enabled flag that defaults to false, so a queue entry is off unless
 * the file or an edit switches it on. The limits, time spans, quotas and evaluation type come from
 * QuotaTimeLimit.
 */
using Gallerel.Agent.Azure.Base.Models.Settings;

namespace Gallerel.Agent.Azure.Models
{
    /// <summary>
    /// Thresholds of one storage queue, in place of the account's queue settings.
    /// </summary>
    public class SpecificQueueSettings : QuotaTimeLimit
    {
        public bool Enabled { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Overwrites every field, own and inherited, with the values of other. other must not be
        /// null.
        /// </summary>
        internal void Update(SpecificQueueSettings other)
        {
            Enabled = other.Enabled;
            Name = other.Name;
            Description = other.Description;
            WarningLimit = other.WarningLimit;
            ErrorLimit = other.ErrorLimit;
            WarningTimeSpan = other.WarningTimeSpan;
            ErrorTimeSpan = other.ErrorTimeSpan;
            WarningQuota = other.WarningQuota;
            ErrorQuota = other.ErrorQuota;
            EvaluationType = other.EvaluationType;
        }
    }
}
