using System;
using System.Linq;

namespace Gallerel.Agent.Boomi.Helpers;

/// <summary>
/// Helper class for managing Boomi folder paths.
/// </summary>
public static class FolderPathHelper
{
    /// <summary>
    /// Normalizes a folder path from Boomi API format.
    /// Boomi's folder/Get endpoint returns paths like "Root/Root/Sub".
    /// This method removes the duplicate root folder to produce "Root/Sub".
    /// </summary>
    /// <param name="fullPath">The raw path from Boomi API</param>
    /// <returns>Normalized path with duplicate root removed</returns>
    public static string NormalizeBoomiPath(string fullPath)
    {
        if (string.IsNullOrWhiteSpace(fullPath))
            return null;

        // Empty segments from doubled or trailing slashes are dropped and each segment is trimmed,
        // so " A / A //B " gives ["A", "A", "B"] and then "A/B".
        var parts = fullPath.Split('/', StringSplitOptions.RemoveEmptyEntries)
                            .Select(p => p.Trim())
                            .Where(p => !string.IsNullOrEmpty(p))
                            .ToArray();

        // Reached when the input holds only slashes or whitespace segments, such as "/ /", which
        // leaves no parts after splitting and trimming.
        if (parts.Length == 0)
            return null;

        // If there are 2 or more parts, remove the first duplicate
        // "Root/Root/Sub" → ["Root", "Root", "Sub"] → "Root/Sub"
        if (parts.Length > 1)
            return string.Join("/", parts.Skip(1));

        // A single segment is returned as it stands, because there is nothing to strip from it.
        return parts[0]; // Top-level folder
    }

    /// <summary>
    /// Ensures consistent formatting for folder path comparison.
    /// </summary>
    /// <param name="folderPath">Folder path to normalize</param>
    /// <returns>Trimmed folder path</returns>
    public static string NormalizeForComparison(string folderPath)
    {
        // Null or blank input gives an empty string here, unlike NormalizeBoomiPath, which returns
        // null.
        if (string.IsNullOrWhiteSpace(folderPath))
            return string.Empty;

        // Only trailing separators and spaces are stripped, so "Root/Sub/ " and "Root/Sub" compare
        // equal, while a leading slash is kept.
        return folderPath.Trim().TrimEnd('/', '\\', ' ');
    }
}
