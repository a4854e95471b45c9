using Gallerel.MonitoringAgent.Database.Models.SQLServer;

namespace Gallerel.MonitoringAgent.Database.Helpers
{
    /// <summary>
    /// Help display SQL Job Run and Step Run status.
    /// </summary>
    internal class SqlJobHelper
    {
        /// <summary>
        /// Return FontAwesome Icon matching JobStatus value.
        /// </summary>
        /// <returns>JobStatus FontAwesome Icon</returns>
        internal static string GetRunStatusIcon(JobStatus value)
        {
            // Any status not listed, including undefined enum values, falls to the redo icon and
            // is shown as retrying. The icons use fa-fw so they keep a fixed width and line up in
            // a column.
            return value switch
            {
                JobStatus.Failed => "far fa-fw fa-times-circle text-danger",//❌
                JobStatus.Succeeded => "far fa-fw fa-check-circle text-success",//✅
                JobStatus.InProgress => "far fa-fw fa-play-circle",//▶️
                JobStatus.Canceled => "far fa-fw fa-ban text-warning",//🚫
                _ => "far fa-fw fa-redo",//🔁
            };
        }
        /// <summary>
        /// Return hover-over Title for JobStatus value.
        /// </summary>
        /// <returns>JobStatus Title</returns>
        internal static string GetStepRunStatusTitle(JobStatus value)
        {
            // This uses the same fallback as the icon, so unknown states read "Step retrying".
            // Keep both switches in step when a JobStatus value is added.
            return value switch
            {
                JobStatus.Failed => "Step failed",//❌
                JobStatus.Succeeded => "Step finished successfully",//✅
                JobStatus.InProgress => "Step in progress",//▶️
                JobStatus.Canceled => "Step canceled",//☠️
                _ => "Step retrying",//♻️
            };
        }
    }
}
