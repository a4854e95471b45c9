using System.Diagnostics;
using System.Reflection;

namespace Gallerel.Plugin.SearchField.XPath.Helpers
{
    public static class BaseHelper
    {
        /// <summary>
        /// The file version of this plugin's assembly, e.g. 2.3.3.0.
        /// </summary>
        public static string Version => FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
    }
}
