using System.Diagnostics;
using System.Reflection;

namespace Gallerel.Plugin.SearchField.FlatFile.Helpers;

/// <summary>
/// Shared version lookup for the plug-in.
/// </summary>
public class BaseHelper
{
    /// <summary>
    /// Gets the version of the plugin. 
    /// </summary>
    public static string Version => FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
}
