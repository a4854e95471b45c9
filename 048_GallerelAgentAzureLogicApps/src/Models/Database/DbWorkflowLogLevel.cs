/*
 * Pairs a workflow's Guid id with two WorkflowRunLogLevel flag values, one for the workflow and
 * one for its resource group.
 */
using System;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Interfaces;

namespace Gallerel.Agent.AzureLogicApps.Models.Database
{
    public class DbWorkflowLogLevel
    {
        public Guid WorkflowId { get; set; }
        public WorkflowRunLogLevel WorkflowLogLevel { get; set; }
        public WorkflowRunLogLevel ResourceGroupLogLevel { get; set; }
    }
}
