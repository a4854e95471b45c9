/*
 * Abstract base for alarm plugins whose subclasses supply identity, settings and stylesheet
 * metadata and carry out the alarm in ExecuteAlarm or ExecuteTestAlarm. The base adds a settable
 * plugin id and a helper that finds a Settings folder next to the assembly that defines a given
 * type.
 */
using Gallerel.Libraries.Plugins.Core.Alarms.Interfaces;
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    public abstract class AlarmPlugin : IAlarmPlugin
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

        public abstract void ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, CancellationToken cancellationToken);
        public abstract void ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, CancellationToken cancellationToken);
        public abstract string UpdateSettings(string settings);

        /// <summary>
        /// Get the path to the assembly with the settings
        /// </summary>
        /// <returns>String with the path to the assembly dll</returns>
        protected virtual string GetSettingsPath<T>()
        {
            // CodeBase is a file URI, and UriBuilder exposes its path still URL-escaped, so the
            // directory is unescaped afterwards; for example "%20" becomes a space.
            UriBuilder uri = new UriBuilder(Assembly.GetAssembly(typeof(T)).CodeBase);
            string bin = Uri.UnescapeDataString(Path.GetDirectoryName(uri.Path));

            //Get the path on the local computer where the binary resides, this is expected to be in the folder "Settings"
            string settingsFolder = Path.Combine(bin, "Settings");

            // Any failure, including the FileNotFoundException for a missing folder, is rethrown
            // as a plain Exception that keeps only the inner message, so callers see a generic
            // Exception type.
            try
            {
                if (Directory.Exists(settingsFolder))
                    return settingsFolder;
                else
                    throw new FileNotFoundException("The Directory '" + settingsFolder + "' does not exist, or is not accessible.");
            }
            catch (Exception e)
            {
                throw new Exception("Failed to retrieve the directory '" + settingsFolder + "'. Exception: " + e.Message);
            }
        }
    }
}
