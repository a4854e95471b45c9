/*
 * Gives workflow runs whose TriggerName is null, empty or whitespace the default name "manual",
 * changing the run objects in place and leaving other names untouched.
 */
using Gallerel.Agent.AzureLogicApps.Models.Database;
using System.Collections.Generic;

namespace Gallerel.Agent.AzureLogicApps.Extensions
{
    public static class LogicAppsExtensions
    {
        public static void  SetDefaultTriggerNameIfEmpty(this IEnumerable<DbWorkflowRun> dbWorkflowRuns)
        {
            foreach (var dbWorkflowRun in dbWorkflowRuns)
            {
                if (string.IsNullOrWhiteSpace(dbWorkflowRun.TriggerName))
                {
                    dbWorkflowRun.TriggerName = "manual";
                }
            }
        }
    }
}
