using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using Gallerel.Plugin.SearchField.RegEx.RegExWithCapturingGroups.Models;

namespace Gallerel.Plugin.SearchField.RegEx.Helpers
{
    /// <summary>
    /// Class BaseHelper.
    /// </summary>
    public class BaseHelper
    {
        /// <summary>
        /// The rege x_ timeout
        /// </summary>
        public static readonly int REGEX_TIMEOUT = 30;
        /// <summary>
        /// The rege x_ options
        /// </summary>
        public static readonly RegexOptions REGEX_OPTIONS = RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace;



        /// <summary>
        /// Gets the version number in format Major.Minor.Build.Revision, for example 2.3.3.0<br />
        /// Version is found in .csproj AssemblyVersion and FileVersion properties.
        /// </summary>
        /// <value>The version number in format Major.Minor.Build.Revision.</value>
        public static string Version
        {
            get
            {
                // The version comes from the file version of the assembly that holds BaseHelper,
                // read at runtime from its location on disk.
                return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            }
        }
    }
}
