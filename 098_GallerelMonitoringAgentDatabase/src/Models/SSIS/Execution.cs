/*
 * Records one execution: its id, the type and id of the object run, the package name, created,
 * start and end times with offsets, its status and ProjectVersionLsn.
 */
using System;

namespace Gallerel.MonitoringAgent.Database.Models.SSIS
{
    public class Execution
    {
        public long ExecutionId { get; set; }
        public ObjectType ObjectType { get; set; }
        public long ObjectId { get; set; }
        public string PackageName { get; set; }
        public DateTimeOffset CreatedTime { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public ExecutionStatus Status { get; set; }
        public long ProjectVersionLsn { get; set; }
    }
}
