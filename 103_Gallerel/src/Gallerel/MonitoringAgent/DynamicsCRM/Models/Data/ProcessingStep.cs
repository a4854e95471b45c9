using System;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models.Data
{
    /// <summary>
    /// A plug-in processing step of a managed solution as read from CRM; DbProcessingStep copies
    /// it for storage.
    /// </summary>
    public class ProcessingStep
    {
        public Guid ProcessingStepId { get; set; }
        public Guid SolutionId { get; set; }
        public string SolutionName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime Created { get; set; }
        public bool Enabled { get; set; }
        public bool IsAsynchronous { get; set; }
        public string Version { get; set; }
    }
}
