namespace Gallerel.MonitoringAgent.DynamicsCRM.Models
{
    /// <summary>
    /// Category ids of the agent's resources. Workflow to BusinessProcessFlow follow each other:
    /// WorkflowHelper adds the CRM workflow category (0 to 4) to Workflow.
    /// </summary>
    public static class DynamicsCRMCategories
    {
        public const int DynamicsCRMInstance = 1;
        public const int ResourcesInUse = 2;
        public const int Audit = 3;
        public const int Workflow = 4;
        public const int Dialog = 5;
        public const int BusinessRule = 6;
        public const int Action = 7;
        public const int BusinessProcessFlow = 8;
        public const int ProcessingStep = 9;
    }
}
