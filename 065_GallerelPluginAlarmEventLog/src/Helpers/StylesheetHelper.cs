/*
 * Exposes a default stylesheet whose Liquid template is read from an embedded resource of this
 * assembly.
 */
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using Gallerel.Plugin.Alarm.EventLog.Assemblies;

using System.Reflection;

namespace Gallerel.Plugin.Alarm.EventLog.Helpers
{
    public static class StylesheetHelper
    {
        /// <summary>
        /// Loaded during type initialization, so a missing resource surfaces as a
        /// TypeInitializationException on first use.
        /// </summary>
        public static LightStylesheet defaultStylesheet = new()
        {
            Name = "Event Log Alarm Plugin",
            Description = "Default stylesheet for Event Log Alarm Plugin",
            Liquid = EmbeddedResources.GetLiquid(
                        "Gallerel.Plugin.Alarm.EventLog.Settings.Template.liquid",
                        Assembly.GetAssembly(typeof(StylesheetHelper))
                      )
        };
    };
}
