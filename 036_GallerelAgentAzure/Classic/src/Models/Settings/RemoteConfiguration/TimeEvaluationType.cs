namespace Gallerel.Agent.Azure.Models.Settings.RemoteConfiguration
{

    /// <summary>
    /// Enums for Remote Setting for Modified or Created Time Interval on Event Subscriptions Table and AI Queries.
    /// </summary>
    public enum TimeEvaluationType
    {
        /// <summary>
        /// Wait until messages has eventtime.Created is older than x minutes.
        /// </summary>
        Created = 1,

        /// <summary>
        /// Wait until messages has eventtime.Modified older than x minutes.
        /// </summary>
        Modified = 2
    }
}
