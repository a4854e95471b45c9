/*
 * Plain record of one job step: its number, its name, and the status and time of its last run,
 * both nullable so they can stay unset.
 */
namespace Gallerel.MonitoringAgent.Database.Models.SQLServer
{
    using System;
    using Gallerel.MonitoringAgent.Database.Helpers;

    public class JobStep
    {
        public int StepNumber { get; set; }

        public string Name { get; set; }

        public JobStatus? LastRunStatus { get; set; }

        public DateTime? LastRunTime { get; set; }

    }
}
