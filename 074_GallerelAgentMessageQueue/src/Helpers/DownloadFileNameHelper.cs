namespace Gallerel.Agent.MessageQueue.Helpers;

/// <summary>
/// Helpers for sanitizing names used in download response Content-Disposition headers.
/// </summary>
public static class DownloadFileNameHelper
{
    /// <summary>
    /// Sanitizes a string so it can be safely used as a file name in a Content-Disposition header.
    /// Invalid characters and whitespace are replaced with a single underscore. Casing is preserved.
    /// </summary>
    /// <param name="name">The input name.</param>
    /// <returns>A file name safe string.</returns>
    public static string SanitizeForFileName(string name)
    {
        // Null becomes an empty string and empty is returned unchanged.
        if (string.IsNullOrEmpty(name)) return name ?? string.Empty;

        var invalid = Path.GetInvalidFileNameChars();
        var arr = name.ToCharArray();
        for (var i = 0; i < arr.Length; i++)
        {
            // Each character is replaced on its own, so the length is kept and "a  b" becomes
            // "a__b". The invalid set comes from the host platform.
            if (char.IsWhiteSpace(arr[i]) || Array.IndexOf(invalid, arr[i]) >= 0)
            {
                arr[i] = '_';
            }
        }

        return new string(arr);
    }
}
