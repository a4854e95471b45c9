namespace Gallerel.Agent.FileFolder.Helpers;

/// <summary>
/// Provides utility methods for working with Universal Naming Convention (UNC) paths, such as extracting the
/// server-and-share portion of a UNC path.
/// </summary>
/// <remarks>UncPathHelper simplifies resource access and path handling for applications that work with networked file system locations on Windows.
/// Non-UNC paths are returned unchanged.</remarks>
public static class UncPathHelper
{
    /// <summary>
    /// Returns the server-and-share root of a UNC path (for example, <c>\\server\share</c>) so any trailing folder
    /// and file segments are dropped. Non-UNC paths are returned unchanged.
    /// </summary>
    /// <param name="path">The path to reduce to its connection root.</param>
    /// <returns>The bare connection root for UNC paths; otherwise the original path.</returns>
    public static string GetShareRoot(string path)
    {
        // Only paths starting with two backslashes are treated as UNC; forward-slash forms and
        // local paths pass through untouched.
        if (!path.StartsWith(@"\\"))
        {
            return path;
        }

        // Empty entries are dropped so repeated or trailing separators do not shift the server and
        // share positions, e.g. \\srv\\share\dir\ gives \\srv\share.
        var segments = path.Split('\\', StringSplitOptions.RemoveEmptyEntries);
        // A bare \\server with no share has no root to reduce to, so the input comes back as is.
        if (segments.Length < 2)
        {
            return path;
        }

        return @"\\" + segments[0] + @"\" + segments[1];
    }
}
