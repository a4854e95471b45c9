/*
 * Gathers the resources and applications for a task in two lists. The constructor creates both
 * lists empty, so callers can add entries without null checks.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models
{
    using Gallerel.Libraries.Contracts.MonitoringAgent.Pull;

    public class TaskResourcesObject
    {
        public TaskResourcesObject()
        {
            TaskResourcesList = new List<Resource>();
            TaskApplicationList = new List<Application>();
        }

        public List<Resource> TaskResourcesList { get; set; }

        public List<Application> TaskApplicationList { get; set; }
    }
}
