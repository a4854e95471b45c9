/*
 * Common settings base for views, implementing IBaseView and IIdentifiedConfiguration. List
 * settings start empty, and each new instance gets a fresh ConfigurationId, which a value present
 * in the JSON replaces when read.
 */
using System.Text.Json.Serialization;

using Gallerel.Agent.NonEvents.Models.Settings.Interfaces;

namespace Gallerel.Agent.NonEvents.Models.Settings
{
    public abstract class BaseView : IBaseView, IIdentifiedConfiguration
    {
        public AuthenticationType AuthenticationType { get; set; }
        public Guid ConfigurationId { get; set; } = Guid.NewGuid();
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public int? IntervalInSeconds { get; set; }
        public Impersonation Impersonation { get; set; }
        public List<IgnoreDate> IgnoreDates { get; set; } = [];
        public OAuthSettings OAuthSettings { get; set; }
        /// <summary>
        /// JsonIgnore keeps LogViewId out of the JSON in both directions, so it must be set in
        /// code.
        /// </summary>
        [JsonIgnore]
        public string LogViewId { get; set; }
        public string Name { get; set; }
        public bool SchedulingEnabled { get; set; }
        public List<ScheduleInterval> SchedulingIntervals { get; set; } = [];
        public bool SuppressRestartAndSaveTrigger { get; set; }
        public string URI { get; set; }
    }
}
