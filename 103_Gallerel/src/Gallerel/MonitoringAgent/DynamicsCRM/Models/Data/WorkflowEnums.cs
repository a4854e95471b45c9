namespace Gallerel.MonitoringAgent.DynamicsCRM.Models.Data
{
    /// <summary>
    /// The CRM workflow category; the value is also stored and added to DynamicsCRMCategories.Workflow.
    /// </summary>
    public enum WorkflowCategory
    {
        Workflow = 0,
        Dialog = 1,
        BusinessRule = 2,
        Action = 3,
        BusinessProcessFlow = 4
    }

    /// <summary>
    /// State code of a CRM system job (asyncoperation).
    /// </summary>
    public enum WorkflowOperationState
    {
        Ready = 0,
        Suspended = 1,
        Locked = 2,
        Completed = 3
    }

    /// <summary>
    /// Status reason of a CRM system job (asyncoperation).
    /// </summary>
    public enum WorkflowStatus
    {
        WaitingForResources = 0,
        Waiting = 10,
        InProgress = 20,
        Pausing = 21,
        Canceling = 22,
        Succeeded = 30,
        Failed = 31,
        Canceled = 32
    }
}
