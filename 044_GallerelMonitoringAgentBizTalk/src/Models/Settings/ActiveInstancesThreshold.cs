using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Settings
{
    /// <summary>
    ///     This class contains threshold settings for active instances in the BizTalk host.
    /// </summary>
    public class ActiveInstancesThreshold : InstancesThresholdBase
    {
        /// <summary>
        /// Gets or sets specific instances thresholds.
        /// </summary>
        public List<SpecificInstancesThreshold> SpecificActiveInstancesThreshold { get; set; }

        /// <summary>
        /// Gets the default settings.
        /// </summary>
        [JsonIgnore]
        public static ActiveInstancesThreshold DefaultSettings
        {
            // A new object is built on every read, so a caller can change the result without
            // affecting later defaults.
            get
            {
                // The error limits are double the warning limits: 2000 against 1000 instances, and
                // 40 against 20 minutes.
                return new ActiveInstancesThreshold
                {
                    Enabled = true,
                    WarningThreshold = 1000,
                    ErrorThreshold = 2000,
                    ErrorTimeSpan = TimeSpan.FromMinutes(40),
                    WarningTimeSpan = TimeSpan.FromMinutes(20),
                };
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ActiveInstancesThreshold" /> class.
        /// </summary>
        public ActiveInstancesThreshold() : base()
        {
            // The list starts empty rather than null, so it can be enumerated or added to without
            // a null check.
            this.SpecificActiveInstancesThreshold = new List<SpecificInstancesThreshold>();
        }
    }
}
