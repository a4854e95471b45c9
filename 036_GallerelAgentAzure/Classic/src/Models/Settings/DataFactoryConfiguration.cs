/*
 * Data factory monitoring settings that add an on switch, a pipeline-runs switch and per-pipeline
 * overrides to the inherited execution, duration and tolerance settings.
 */
namespace Gallerel.Agent.Azure.Models.Settings
{
    using Gallerel.Agent.Azure.Models.DataFactory;
    using Gallerel.Agent.Azure.Models.Settings.Abstracts;
    using System.Collections.Generic;

    public class DataFactoryConfiguration : ExecutionAndDurationSettingsWithTolerance
    {
        public DataFactoryConfiguration()
        {
            SpecificPipelines = new List<SpecificDataFactoryConfiguration>();

            base.LookbackTimeSpan = LookbackTimeSpanEnum.P15M;
            // Unlike FunctionConfiguration, both switches default to true, so monitoring is on
            // unless turned off.
            this.Enabled = true;
            this.PipelineRunsMonitoringIsEnabled = true;
        }

        public bool Enabled { get; set; }
        public bool PipelineRunsMonitoringIsEnabled { get; set; }

        public List<SpecificDataFactoryConfiguration> SpecificPipelines { get; set; }
    }
}
