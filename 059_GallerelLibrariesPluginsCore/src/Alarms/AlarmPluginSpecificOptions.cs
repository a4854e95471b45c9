/*
 * Abstract base for alarm plugins that take a second configuration string, the specific options,
 * alongside the plugin-wide settings. Every member is abstract, AlarmPluginId included, so
 * subclasses decide how the id is stored.
 */
using Gallerel.Libraries.Plugins.Core.Alarms.Interfaces;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using System;
using System.Threading;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    public abstract class AlarmPluginSpecificOptions : IAlarmPluginSpecificOptions
    {
        public abstract int AlarmPluginId { get; set; }
        public abstract string Description { get; }
        public abstract string Name { get; }
        public abstract Guid PluginGUID { get; }
        public abstract string Settings { get; }
        public abstract string SettingsSchema { get; }
        /// <summary>
        /// The options string and its schema form a pair like Settings and SettingsSchema, and
        /// UsingSpecificOptions reports whether the plugin uses them.
        /// </summary>
        public abstract string SpecificOptions { get; }
        public abstract string SpecificOptionsSchema { get; }
        public abstract LightStylesheet Stylesheet { get; }
        public abstract bool UsingSpecificOptions { get; }
        public abstract bool UsingStylesheet { get; }
        public abstract string Version { get; }

        /// <summary>
        /// Specific options come in with each call next to the settings, so the same instance can
        /// run with different options per call.
        /// </summary>
        public abstract void ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, string specificOptions, CancellationToken cancellationToken);
        public abstract void ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, string specificOptions, CancellationToken cancellationToken);
        public abstract string UpdateSettings(string settings);
        /// <summary>
        /// Update settings for specific options
        /// </summary>
        /// <param name="specificOptions">The new default settings for this plug-in, specific to a Endpoint consumer or Monitor view </param>
        /// <returns>The specific options settings JSON</returns>
        public abstract string UpdateSpecificOptions(string specificOptions);
    }
}
