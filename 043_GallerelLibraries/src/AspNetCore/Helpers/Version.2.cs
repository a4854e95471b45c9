using System.Diagnostics;
using System.Reflection;

namespace Gallerel.Libraries.AspNetCore.Helpers;

public static class Version
{
    /// <summary>
    /// Get Controller Library Version as string
    /// </summary>
    /// <returns></returns>
    public static string GetExecutingAssemblyVersion()
    {
        // Reads the version resource from the file on disk that holds this assembly.
        var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

        return ToDisplayVersion(
            productVersion: fileVersionInfo?.ProductVersion,
            fileVersion: fileVersionInfo?.FileVersion);
    }

    /// <summary>
    /// Formats assembly version information for display: strips CI/build metadata appended after '+' (preserving prerelease tags like '-pr9895'), falls back to FileVersion if ProductVersion is unavailable.
    /// </summary>
    public static string ToDisplayVersion(string? productVersion, string? fileVersion)
    {
        // An empty or blank product version falls back to the file version, and to "" when that is
        // null too.
        if (string.IsNullOrWhiteSpace(productVersion))
        {
            return fileVersion ?? "";
        }

        // For example "1.4.0-pr9895+abc123" becomes "1.4.0-pr9895".
        return productVersion.Split('+')[0];
    }

    /// <summary>
    /// Get controller Library Version as string
    /// </summary>
    /// <returns></returns>
    public static string GetExecutingAssemblyProductVersion()
    {
        return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location)?.ProductVersion ?? "";
    }
}
