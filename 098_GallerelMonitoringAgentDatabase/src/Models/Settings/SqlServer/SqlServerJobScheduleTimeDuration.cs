/*
 * Extends the TimeDuration settings with a single boolean, SqlScheduleTimeBaseEvaluation.
 */
namespace Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer
{
    /// <summary>
    /// Class SqlServerScheduleTimeDuration.
    /// </summary>
    public class SqlServerJobScheduleTimeDuration : TimeDuration
    {
        public bool SqlScheduleTimeBaseEvaluation { get; set; }
    }
}
