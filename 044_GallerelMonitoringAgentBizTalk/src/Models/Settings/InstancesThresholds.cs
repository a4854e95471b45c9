/*
 * Holds the instance-state thresholds. Each one is a warning and error count paired with a warning
 * and error time span. SpecificInstancesThreshold adds an application name, and
 * InstancesThresholdBase adds an Enabled switch to make the group-wide value for a state. Each
 * state class (suspended, dehydrated, retrying, scheduled, ready-to-run) holds its per-application
 * entries in a list that starts empty, and has a static DefaultSettings kept out of the JSON. For
 * suspended instances, each application entry can carry per-service limits of its own and a
 * UseGlobalThresholds switch. Suspended instances have stricter defaults than the other states.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings.Base;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Settings
{
    /// <summary>
    /// The limits of one instance state for one application.
    /// </summary>
    public class SpecificInstancesThreshold : CountAndTimeSpanThreshold
    {
        /// <summary>
        /// The application the limits apply to. The group-wide subclass inherits this field and
        /// Description as well.
        /// </summary>
        public string ApplicationName { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// The group-wide limits of one instance state, switched on or off; an application without
    /// its own limits uses them in its place.
    /// </summary>
    public class InstancesThresholdBase : SpecificInstancesThreshold
    {
        /// <summary>
        /// Switches the check of this instance state on or off for the group.
        /// </summary>
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// The suspended-instance limits of one application, with its per-service limits.
    /// </summary>
    public class SpecificSuspendedInstancesThreshold : SpecificInstancesThreshold
    {
        public bool UseGlobalThresholds { get; set; }

        /// <summary>
        /// Starts empty, so an application without per-service entries has only its own
        /// application-level limits.
        /// </summary>
        public List<SpecificSuspendedInstancesByServiceThreshold> SpecificServicesThreshold { get; set; } = new List<SpecificSuspendedInstancesByServiceThreshold>();
    }

    /// <summary>
    /// The suspended-instance limits of one port or orchestration of an application.
    /// </summary>
    public class SpecificSuspendedInstancesByServiceThreshold : CountAndTimeSpanThreshold
    {
        /// <summary>
        /// The name of the port or orchestration the limits apply to. PortType tells which kind it
        /// is.
        /// </summary>
        public string PortName { get; set; }

        public SuspendedInstansesPortType PortType { get; set; }
    }

    public class SuspendedInstancesThreshold : InstancesThresholdBase
    {
        public List<SpecificSuspendedInstancesThreshold> SpecificSuspendedInstancesThreshold { get; set; } = new List<SpecificSuspendedInstancesThreshold>();

        /// <summary>
        /// Suspended defaults: one instance warns and ten err. The time spans are zero, so any age
        /// counts.
        /// </summary>
        [JsonIgnore]
        public static SuspendedInstancesThreshold DefaultSettings => new SuspendedInstancesThreshold { Enabled = true, WarningThreshold = 1, ErrorThreshold = 10, WarningTimeSpan = TimeSpan.Zero, ErrorTimeSpan = TimeSpan.Zero };
    }

    public class DehydratedInstancesThreshold : InstancesThresholdBase
    {
        public List<SpecificInstancesThreshold> SpecificDehydratedInstancesThreshold { get; set; } = new List<SpecificInstancesThreshold>();

        /// <summary>
        /// For dehydrated, retrying, scheduled and ready-to-run instances the defaults are the
        /// same: 1000 to warn and 2000 to err. The time spans are 20 and 40 minutes.
        /// </summary>
        [JsonIgnore]
        public static DehydratedInstancesThreshold DefaultSettings => new DehydratedInstancesThreshold { Enabled = true, WarningThreshold = 1000, ErrorThreshold = 2000, WarningTimeSpan = TimeSpan.FromMinutes(20), ErrorTimeSpan = TimeSpan.FromMinutes(40) };
    }

    public class RetryingInstancesThreshold : InstancesThresholdBase
    {
        public List<SpecificInstancesThreshold> SpecificRetryingInstancesThreshold { get; set; } = new List<SpecificInstancesThreshold>();

        [JsonIgnore]
        public static RetryingInstancesThreshold DefaultSettings => new RetryingInstancesThreshold { Enabled = true, WarningThreshold = 1000, ErrorThreshold = 2000, WarningTimeSpan = TimeSpan.FromMinutes(20), ErrorTimeSpan = TimeSpan.FromMinutes(40) };
    }

    public class ScheduledInstancesThreshold : InstancesThresholdBase
    {
        public List<SpecificInstancesThreshold> SpecificScheduledInstancesThreshold { get; set; } = new List<SpecificInstancesThreshold>();

        [JsonIgnore]
        public static ScheduledInstancesThreshold DefaultSettings => new ScheduledInstancesThreshold { Enabled = true, WarningThreshold = 1000, ErrorThreshold = 2000, WarningTimeSpan = TimeSpan.FromMinutes(20), ErrorTimeSpan = TimeSpan.FromMinutes(40) };
    }

    public class ReadyToRunInstancesThreshold : InstancesThresholdBase
    {
        public List<SpecificInstancesThreshold> SpecificReadyToRunInstancesThreshold { get; set; } = new List<SpecificInstancesThreshold>();

        [JsonIgnore]
        public static ReadyToRunInstancesThreshold DefaultSettings => new ReadyToRunInstancesThreshold { Enabled = true, WarningThreshold = 1000, ErrorThreshold = 2000, WarningTimeSpan = TimeSpan.FromMinutes(20), ErrorTimeSpan = TimeSpan.FromMinutes(40) };
    }
}
