using System;

namespace Gallerel.Agent.Azure.Base.Models.Settings
{
    /// <summary>
    /// Warning and error limits that the settings classes below build on; nothing here checks that
    /// one is above or below the other.
    /// </summary>
    public class Limit
    {
        /// <summary>
        /// Limit for Warning State.
        /// </summary>
        public Int32 WarningLimit { get; set; }

        /// <summary>
        /// Limit for Error State.
        /// </summary>
        public Int32 ErrorLimit { get; set; }
    }

    /// <summary>
    /// Adds quota values and an evaluation type to the time and count limits.
    /// </summary>
    public class QuotaTimeLimit : TimeLimit
    {
        public EvaluationType EvaluationType { get; set; }
        public int WarningQuota { get; set; }
        public int ErrorQuota { get; set; }
    }

    /// <summary>
    /// Adds time span limits next to the count limits inherited from Limit.
    /// </summary>
    public class TimeLimit : Limit
    {
        #region Time Threshold Limits

        /// <summary>
        /// TimeSpan Limit for Warning State.
        /// </summary>
        public TimeSpan WarningTimeSpan { get; set; }

        /// <summary>
        /// TimeSpan Limit for Error State.
        /// </summary>
        public TimeSpan ErrorTimeSpan { get; set; }

        #endregion
    }
}
