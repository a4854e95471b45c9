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
    }
}
