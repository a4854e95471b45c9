/*
 * Abstract base for alarm plugins that return an AlarmDistribution from each run; apart from that
 * return type it has AlarmPlugin's members but no settings-folder helper.
 */
using Gallerel.Libraries.Plugins.Core.Alarms.Interfaces;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using System;
using System.Threading;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    public abstract class AlarmPluginDistribution : IAlarmPluginDistribution
    {
        protected Guid pluginGUID;
        public abstract Guid PluginGUID { get; }
        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract string Version { get; }
        public abstract string Settings { get; }
        public abstract string SettingsSchema { get; }
        public abstract bool UsingStylesheet { get; }
        public abstract LightStylesheet Stylesheet { get; }

        public int AlarmPluginId
        {
            get;
            set;
        }

        /// <summary>
        /// Both execute methods take the same alarm, stylesheet, settings and cancellation token as
        /// the void variant.
        /// </summary>
        public abstract AlarmDistribution ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, CancellationToken cancellationToken);
        public abstract AlarmDistribution ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, CancellationToken cancellationToken);
        public abstract string UpdateSettings(string settings);
    }
}
