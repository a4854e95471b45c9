using System;
using System.Collections.Generic;

using Gallerel.Agent.AzureLogicApps.Models.Settings.Abstract;

namespace Gallerel.Agent.AzureLogicApps.Models.Settings
{
    /// <summary>
    /// The subscription's workflow thresholds: the global ones, the name filters of workflows not
    /// monitored, and the thresholds set for single workflows.
    /// </summary>
    public class WorkflowConfiguration : ExecutionAndDurationSettings
    {
        public bool Enabled { get; set; }
        public List<WorkflowConfiguration.ExcludeFilter> ExcludeFilters { get; set; } = new List<ExcludeFilter>();
        public List<SpecificWorkflowSetting> SpecificWorkflowSettings { get; set; } = new List<SpecificWorkflowSetting>();

        /// <summary>
        /// A regular expression; workflows whose name matches it are not monitored.
        /// </summary>
        public class ExcludeFilter
        {
            public string Filter { get; set; }
        }
    }

    /// <summary>
    /// The thresholds of one workflow, found by resource group, web site (Standard) and short name.
    /// </summary>
    public class SpecificWorkflowSetting : ExecutionAndDurationSettings
    {
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string WebSite { get; set; }
        public string ResourceGroupName { get; set; }
        public bool UseGlobalThresholds { get; set; }
        public DateTime? ClearDateTimeUTC { get; set; }
    }
}
