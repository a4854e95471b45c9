/*
 * Two small helpers. One writes "manual" into every workflow run record whose trigger name is
 * empty or whitespace, changing the records in place. The other turns underscores into spaces.
 */
using Gallerel.Agent.AzureLogicApps.Models.Database;
using System;
using System.Collections.Generic;

namespace Gallerel.Agent.AzureLogicApps.Extensions
{
    public static class HelperExtensions
    {
        public static void SetDefaultTriggerNameIfEmpty(this IEnumerable<DbWorkflowRun> dbWorkflowRuns)
        {
            /*
             * Need to specify a trigger name when the app is triggered manually
             */
            foreach (var dbWorkflowRun in dbWorkflowRuns)
            {
                if (string.IsNullOrWhiteSpace(dbWorkflowRun.TriggerName)) dbWorkflowRun.TriggerName = "manual";
            }
        }

        public static string ReplaceUnderscoreWithWhiteSpace(this string source)
        {
            // Null, empty or whitespace-only input is rejected before any replacement happens.
            if (string.IsNullOrWhiteSpace(source)) throw new ArgumentNullException(nameof(source));

            return source.Replace("_", " ");
        }
    }
}
