/*
 * Stored snapshot of one Logic App run. The mapping constructor copies the run's identifiers,
 * status and times field by field. EndTime is nullable, so a run still in progress is stored
 * without an end.
 */
using System;

using Gallerel.Libraries.Azure.Models.LogicApps;

namespace Gallerel.Agent.LogicApps.Models.Storage.Runs
{
    public class LogicAppRunStorage
    {
        public LogicAppRunStorage()
        {
        }

        public LogicAppRunStorage(LogicAppRun logicAppRun)
        {
            this.CorrelationId = logicAppRun.correlationId;
            this.Id = logicAppRun.id;
            this.StartTime = logicAppRun.startTime;
            this.EndTime = logicAppRun.endTime;
            this.Status = logicAppRun.status;
            this.Name = logicAppRun.name;
        }

        public string Id { get; set; }

        public string CorrelationId { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public string Status { get; set; }

        public string Name { get; set; }
    }

}
