/*
 * Supplies the default stylesheet, whose XSLT is read from the embedded Settings.Template.xslt
 * resource of this plugin's assembly.
 */
using System.Reflection;

using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using Gallerel.Plugin.Alarm.Email.Assemblies;

namespace Gallerel.Plugin.Alarm.Email.Models;

public static class StylesheetHelper
{

    /// <summary>
    /// Filled during type initialization. If the resource cannot be read, GetXSLT throws and access
    /// to the class fails with a TypeInitializationException.
    /// </summary>
    public static LightStylesheet DefaultStylesheet = new()
    {
        Name = "Email Alarm Plugin",
        Description = "Default style sheet for Email Alarm Plugin." +
                      "\r\n" +
                      "Each new version of this plugin overwrites the existing XSLT. So, if you want to use your custom stylesheet, use a copy of the stylesheet.",
         XSLT = EmbeddedResources.GetXSLT("Gallerel.Plugin.Alarm.Email.Settings.Template.xslt",
             Assembly.GetAssembly(typeof(StylesheetHelper)))
    };
}
