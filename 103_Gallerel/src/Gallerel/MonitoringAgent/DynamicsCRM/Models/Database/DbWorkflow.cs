/*
 * Stored form of a Workflow, with its run history attached and a deleted flag.
 */
using System;
using System.Collections.Generic;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Database.Base;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Data;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models.Database
{
    public class DbWorkflow : DbCreatedChangedItem
    {
        public DbWorkflow()
        { }

        /// <summary>
        /// Category is cast from its enum to its int value. Created converts from DateTime to
        /// DateTimeOffset: a UTC value gets offset zero, while a Local or Unspecified value takes
        /// the machine's local offset. History and IsDeleted are not copied, so they start null and
        /// false.
        /// </summary>
        public DbWorkflow(Workflow item)
        {
            this.WorkflowId = item.Id;
            this.Name = item.Name;
            this.Description = item.Description;
            this.State = item.State;
            this.Category = (int) item.Category;
            this.CreatedOn = item.Created;
            this.ActiveWorkflowId = item.ActiveWorkflowId;
        }

        public Guid WorkflowId { get; set; }
        public string Name { get; set; }
        public int State { get; set; }
        public int Category { get; set; }
        public DateTimeOffset CreatedOn { get; internal set; }
        public string Description { get; internal set; }
        public Guid? ActiveWorkflowId { get; set; }
        /// <summary>
        /// Filled only inside this assembly; the copying constructor leaves it null.
        /// </summary>
        public List<DbWorkflowHistory> History { get; internal set; }
        public bool IsDeleted { get; internal set; }
    }
}
