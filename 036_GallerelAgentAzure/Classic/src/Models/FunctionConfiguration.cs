/*
 * Function monitoring settings that add an on switch, exclude filters and per-function overrides
 * to the inherited execution and duration thresholds.
 */
namespace Gallerel.Agent.Azure.Models
{
    using Gallerel.Agent.Azure.Base.Models.Settings;
    using Gallerel.Agent.Azure.Models.Settings;
    using Gallerel.Agent.Azure.Models.Settings.Abstracts;
    using System.Collections.Generic;

    public class FunctionConfiguration : ExecutionAndDurationSettings
    {
        public FunctionConfiguration()
        {
            // The lists start empty rather than null, so callers can add and iterate without null
            // checks.
            this.ExcludeFilters = new List<ExcludeFilter>();
            this.SpecificFunctions = new List<SpecificFunctionSetting>();
            base.LookbackTimeSpan = LookbackTimeSpanEnum.P15M;
        }

        /// <summary>
        /// Defaults to false, so this stays off until configured.
        /// </summary>
        public bool Enabled { get; set; }
        public bool AzureMonitoringIsEnabled { get; set; }
        public List<ExcludeFilter> ExcludeFilters { get; set; }
        public List<SpecificFunctionSetting> SpecificFunctions { get; set; }
    }
}
