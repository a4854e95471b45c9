/*
 * Per-function threshold override, located by name, site and resource group, with an optional
 * clear time exposed as two strings.
 */
namespace Gallerel.Agent.Azure.Models
{
    using Gallerel.Agent.Azure.Models.Settings.Abstracts;
    using Newtonsoft.Json;
    using System;

    public class SpecificFunctionSetting : ExecutionAndDurationSettings
    {
        public SpecificFunctionSetting()
        {
            // New instances start with this set to true.
            this.UseGlobalThresholds = true;
        }

        public bool UseGlobalThresholds { get; set; }
        public string Name { get; set; }
        public DateTime? ClearDateTimeUTC { get; set; }

        /// <summary>
        /// Not serialized. Null yields an empty string; otherwise ToString("u") gives the universal
        /// sortable pattern ending in Z.
        /// </summary>
        [JsonIgnore]
        public string ClearDateTime
        {
            get
            {
                return this.ClearDateTimeUTC is null
                   ? string.Empty
                   : this.ClearDateTimeUTC?.ToString("u");
            }
        }

        /// <summary>
        /// Not serialized. Interpolation uses default culture formatting, and null yields an empty
        /// string.
        /// </summary>
        [JsonIgnore]
        public string ClearDateTimeUTCString { get => $"{this.ClearDateTimeUTC}"; }
        public string WebSite { get; set; }
        public string ResourceGroupName { get; set; }
    }
}
