namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings
{
    /// <summary>
    /// Evaluation Type.
    /// </summary>
    public enum EvaluationType
    {
        /// <summary>
        /// No Evaluation at all.
        /// </summary>
        None = 0,

        /// <summary>
        /// Fixed number of messages.
        /// </summary>
        Fixed = 1,

        /// <summary>
        /// Percent of messages based on Service Bus Queue Maximum Size.
        /// </summary>
        Percent = 2,

        /// <summary>
        /// Fixed number for Messages and Time spans. Comes first trips the alarm.
        /// </summary>
        ComesFirst = 3,

        ErrorChecking = 4,

        ErrorWarningChecking = 5,

        Absolute = 6,

        CheckAny = 7,

        MessagesInQueue = 8,

        FixedThreshold = 9,

        Size = 10,

        Quota = 11,

        Count = 12,

        Age = 13,

        WhicheverComesFirst = 14,

        Always = 15,

        Timespan = 16,

        CountOrTimespan = 17,

        Report = 18,

        Relative = 19,

        AbsoluteRelativeToStartupTime = 20,

        EvaluateQuota = 21,

        EvaluateTimeout = 22,

        EvaluateTimeoutAndQuota = 23,

        NoEvaluation = 24,
    }
}
