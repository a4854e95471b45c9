/*
 * Holds the filter for a workflow-runs statistics query: subscription, resource group, workflow
 * names joined into one string, and a derived start time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Agent.AzureLogicApps.DAL.TableTypes {
    public class WorkflowRunsStatisticsQueryParamsTableType
    {
        internal Guid SubscriptionId { get; set; }
        internal Guid ResourceGroupId { get; set; }
        internal string WorkflowNames { get { return string.Join(", ", this.Names.Select(a => a)); } }
        internal DateTime StartTime
        {
            get
            {
                // LastClearDateTimeUTC wins unless it is null or MinValue, its default. Otherwise
                // the start is now minus the look-behind, so 30 gives 30 minutes before the
                // current UTC time.
                return this.LastClearDateTimeUTC != null && this.LastClearDateTimeUTC != DateTime.MinValue
                    ? this.LastClearDateTimeUTC.Value
                    : DateTime.UtcNow.AddMinutes((-1) * this.LookBehindPeriodInMinutes);
            }
        }
        public int LookBehindPeriodInMinutes { get; set; }
        internal List<string> Names { get; set; } = new List<string>();
        internal DateTime? LastClearDateTimeUTC { get; set; } = DateTime.MinValue;
    }
}
