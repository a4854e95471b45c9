/*
 * Run history for one asynchronous operation of a workflow or processing step. DbWorkflowHistory
 * copies it into its stored form.
 */
using System;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models.Data
{
	public class WorkflowHistory
    {                
        /// <summary>
        /// Stored as DbWorkflowHistory.WorkflowHistoryId.
        /// </summary>
        public Guid AsyncOperationId { get; internal set; }
        public DateTime CreatedOn { get; set; }
        public DateTime? CompletedOn { get; set; }        
        public WorkflowOperationState? OperationState { get; set; }
        public WorkflowStatus Status { get; set; }
        public string RegardingEntityType { get; set; }
        public DateTime? StartedOn { get; set; }
        public string RegardingObjectName { get; set; }
        public Guid RegardingObjectId { get; set; }
        public string Message { get; set; }
        public string FriendlyMessage { get; internal set; }
        /// <summary>
        /// Either this id or ProcessingStepId links the run to its owner; both are nullable, so a
        /// run may lack one.
        /// </summary>
        public Guid? WorkflowId { get; internal set; }
        public Guid? ProcessingStepId { get; internal set; }
        public DateTime? ModifiedOn { get; internal set; }        
    }
}
