/*
 * Stored form of one WorkflowHistory run. Unlike the other stored models it does not inherit
 * created and changed fields. Its constructor renames ids and converts each DateTime to a
 * DateTimeOffset.
 */
using System;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Data;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models.Database
{
    public class DbWorkflowHistory
    {
        public DbWorkflowHistory()
        { }

        public DbWorkflowHistory(WorkflowHistory h)
        {
            // The async operation id becomes the row's own id; WorkflowId becomes
            // WorkflowActivationId, and ProcessingStepId becomes ProcessingStepId_Internal.
            this.WorkflowHistoryId = h.AsyncOperationId;
            this.WorkflowActivationId = h.WorkflowId;
            this.ProcessingStepId_Internal = h.ProcessingStepId;
            this.CreatedOn = h.CreatedOn;
            // Each nullable date converts through a lifted conversion, so null stays null, and a
            // set value gets its offset from its Kind as in DbWorkflow.
            this.ModifiedOn = h.ModifiedOn;
            this.StartedOn = h.StartedOn;
            this.CompletedOn = h.CompletedOn;
            this.FriendlyMessage = h.FriendlyMessage;
            this.Message = h.Message;
            this.OperationState = h.OperationState;
            this.Status = h.Status;            
            this.RegardingObjectId = h.RegardingObjectId;
            this.RegardingEntityType = h.RegardingEntityType;
            this.RegardingObjectName = h.RegardingObjectName;
        }

        public Guid WorkflowHistoryId { get; internal set; }
        public Guid? WorkflowActivationId { get; internal set; }
        public Guid? ProcessingStepId_Internal { get; internal set; }
        public DateTimeOffset CreatedOn { get; internal set; }
        public DateTimeOffset? ModifiedOn { get; internal set; }
        public DateTimeOffset? StartedOn { get; internal set; }
        public DateTimeOffset? CompletedOn { get; internal set; }
        public string FriendlyMessage { get; internal set; }
        public string Message { get; internal set; }
        public WorkflowOperationState? OperationState { get; internal set; }
        public WorkflowStatus Status { get; internal set; }
        public Guid RegardingObjectId { get; internal set; }
        public string RegardingEntityType { get; internal set; }
        public string RegardingObjectName { get; internal set; }

        /// <summary>
        /// Only this flag has a public setter. The constructor leaves it false, so code outside the
        /// assembly can mark a run while every copied field stays fixed.
        /// </summary>
        public bool IsCleared { get; set; }
    }
}
