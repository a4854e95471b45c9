/*
 * Stored form of a processing step, copied field by field from a ProcessingStep, with its run
 * history attached as a navigation list.
 */
using System;
using System.Collections.Generic;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Database.Base;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Data;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models.Database
{
    public class DbProcessingStep : DbCreatedChangedItem
    {
        public DbProcessingStep()
        { }

        /// <summary>
        /// History and IsDeleted are not copied, so a new instance starts with a null History and
        /// IsDeleted false. Created, change and audit fields from DbCreatedChangedItem also stay at
        /// their defaults.
        /// </summary>
        public DbProcessingStep(ProcessingStep item)
        {
            this.ProcessingStepId = item.ProcessingStepId;
            this.Name = item.Name;
            this.Description = item.Description;            
            this.Enabled = item.Enabled;
            this.IsAsynchronous = item.IsAsynchronous;
            this.CreatedOn = item.Created;
            this.SolutionId = item.SolutionId;
            this.SolutionName = item.SolutionName;
            this.Version = item.Version;
        }

        public Guid ProcessingStepId { get; set; }
        public string Name { get; set; }
        public string Description { get; internal set; }
        public DateTimeOffset CreatedOn { get; internal set; }
        public bool Enabled { get; internal set; }
        public bool IsAsynchronous { get; internal set; }
        public Guid SolutionId { get; set; }
        public string SolutionName { get; set; }

        public string Version { get; internal set; }
        /// <summary>
        /// Only this assembly can set the flag; it defaults to false.
        /// </summary>
        public bool IsDeleted { get; internal set; }

        // Navigation property
        public List<DbWorkflowHistory> History { get; internal set; }
    }
}
