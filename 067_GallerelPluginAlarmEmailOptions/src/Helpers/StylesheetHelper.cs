/*
 * Supplies the plugin's default stylesheet, whose XSLT text is read from a resource embedded in
 * the assembly that holds this helper, through EmbeddedResources.GetXSLT.
 */
using System.Reflection;

using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using Gallerel.Plugin.Alarm.EmailOptions.Assemblies;

namespace Gallerel.Plugin.Alarm.EmailOptions.Helpers
{
    public static class StylesheetHelper
    {
        /// <summary>
        /// Get the default stylesheet
        /// </summary>
        public static LightStylesheet DefaultStylesheet
        {
            // Each read builds a new object and reads the resource again; a wrong resource name
            // makes GetXSLT throw.
            get
            {
                return new LightStylesheet()
                {
                    Name = "Email Alarm Plugin with options",
                    Description = "Default Stylesheet for Email Alarm Plugin with options.\r\nEach new version of this plugin overwrites the existing XSLT. So, if you want to use your custom stylesheet, use a copy of the stylesheet.",
                    XSLT = EmbeddedResources.GetXSLT("Gallerel.Plugin.Alarm.EmailOptions.Settings.Template.xslt", Assembly.GetAssembly(typeof(Helpers.StylesheetHelper))),
                };
            }
        }
    }
}
