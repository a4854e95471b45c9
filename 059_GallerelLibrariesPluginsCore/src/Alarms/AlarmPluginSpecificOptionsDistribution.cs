/*
 * Abstract base that joins both variants: plugins take per-call specific options and return an
 * AlarmDistribution from each run, and every member is abstract.
 */
using Gallerel.Libraries.Plugins.Core.Alarms.Interfaces;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using System;
using System.Threading;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    public abstract class AlarmPluginSpecificOptionsDistribution : IAlarmPluginSpecificOptionsDistribution
    {
        public abstract int AlarmPluginId { get; set; }
        public abstract string Description { get; }
        public abstract string Name { get; }
        public abstract Guid PluginGUID { get; }
        public abstract string Settings { get; }
        public abstract string SettingsSchema { get; }
        public abstract string SpecificOptions { get; }
        public abstract string SpecificOptionsSchema { get; }
        public abstract LightStylesheet Stylesheet { get; }
        public abstract bool UsingSpecificOptions { get; }
        public abstract bool UsingStylesheet { get; }
        public abstract string Version { get; }

        /// <summary>
        /// Same parameters as the specific-options plugin, but each run returns an
        /// AlarmDistribution instead of void.
        /// </summary>
        public abstract AlarmDistribution ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, string specificOptions, CancellationToken cancellationToken);
        public abstract AlarmDistribution ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, string specificOptions, CancellationToken cancellationToken);
        public abstract string UpdateSettings(string settings);
        /// <summary>
        /// Counterpart of UpdateSettings for the specific-options string.
        /// </summary>
        public abstract string UpdateSpecificOptions(string specificOptions);
    }
}
