using Gallerel.Agent.Azure.Models.Settings.Abstracts;
using System;

namespace Gallerel.Agent.Azure.Models.DataFactory
{
    /// <summary>
    /// Thresholds of one Data Factory pipeline; UseGlobalThresholds takes the subscription's.
    /// </summary>
    public class SpecificDataFactoryConfiguration : ExecutionAndDurationSettingsWithTolerance
    {
        public string DataFactoryName { get; set; }
        public string Name { get; set; }
        public string ResourceGroupName { get; set; }
        public string Description { get; set; }
        public bool UseGlobalThresholds { get; set; } = true;

        /// <summary>
        /// Failed runs that started before this time are not counted.
        /// </summary>
        public DateTime? ClearDateTimeUTC { get; set; }
    }
}
