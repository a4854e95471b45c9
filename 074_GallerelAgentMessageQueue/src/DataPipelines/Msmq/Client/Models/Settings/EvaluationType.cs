namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models.Settings
{
    /// <summary>
    /// The EvaluationType can be configured to alert on internal thresholds (BACKLOG) and/or age (DWELL).
    /// </summary>
    public enum EvaluationType
    {
        /// <summary>
        /// Do this if you don't want to evaluate anything.
        /// </summary>
        None,
        /// <summary>
        /// Fixed Limit, example: 200 Messages.
        /// </summary>
        Fixed,
        /// <summary>
        /// Percent of MaxQueueSize, example: 80 % of MaxQueueSize.
        /// </summary>
        Percent
        ,
        /// <summary>
        /// WarningLimit has to be lower than the Error Limit, to enable EvaluationType.ComesFirst.
        /// </summary>
        ComesFirst
    }
}
