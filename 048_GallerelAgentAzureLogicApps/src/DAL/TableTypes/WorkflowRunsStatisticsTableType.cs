/*
 * Carries one row of per-workflow run statistics: subscription, resource group and workflow ids
 * and names, with execution count, maximum duration and maximum invocation count.
 */
using System;

namespace Gallerel.Agent.AzureLogicApps.DAL.TableTypes {
    public class WorkflowRunsStatisticsTableType
    {
        internal Guid SubscriptionId { get; set; }
        internal string ResourceGroupAzureId { get; set; }
        internal string ResourceGroupName { get; set; }
        internal string WorkflowAzureId { get; set; }
        internal string WorkflowName { get; set; }
        internal int ExecutionCount { get; set; }
        internal double MaxDuration { get; set; }
        internal int MaxInvocationCount { get; set; }
    }
}
