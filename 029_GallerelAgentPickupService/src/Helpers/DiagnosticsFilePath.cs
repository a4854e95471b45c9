using Gallerel.Libraries.Agent.Services;

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

using Microsoft.Extensions.Configuration;

namespace Gallerel.Agent.PickupService.Helpers;

/// <summary>
/// The on-disk location of the diagnostics file.
/// </summary>
/// <remarks>
/// <para>
/// The diagnostics file is a rolling log written by Serilog, whose path is configured under
/// <see cref="ConfigurationKey"/>; the file actually written carries a per-period suffix.
/// </para>
/// <para>
/// Writer and reader must use one path, so both resolve it here.
/// </para>
/// <para>
/// A configured path that cannot be used falls back to the default below the host's content root.
/// </para>
/// </remarks>
public static class DiagnosticsFilePath
{
    /// <summary>
    /// The configuration key of the rolling diagnostics file path.
    /// </summary>
    public const string ConfigurationKey = "Serilog:LogLevel:WriteTo:0:Args:path";

    /// <summary>
    /// The diagnostics directory name, directly below the host's content root.
    /// </summary>
    public const string DirectoryName = "DiagnosticsFiles";

    /// <summary>
    /// The base file name — Serilog rolls the actual file, appending the period suffix.
    /// </summary>
    public const string FileName = "diagnostic.log.json";

    /// <summary>
    /// The default diagnostics file path for a content root.
    /// </summary>
    /// <param name="contentRootPath">The host's content root path.</param>
    public static string Default(string contentRootPath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(contentRootPath);

        // The content root is made absolute first, so the result is absolute even for a relative
        // root.
        return Path.Combine(Path.GetFullPath(contentRootPath), DirectoryName, FileName);
    }

    /// <summary>
    /// Resolves the path the diagnostics file is written to.
    /// </summary>
    /// <param name="configuredPath">The configured path; absent, blank or unusable falls back to <see cref="Default"/>.</param>
    /// <param name="contentRootPath">The host's content root path; relative paths resolve against it.</param>
    /// <returns>The absolute path to write the diagnostics file to.</returns>
    public static string Resolve(string? configuredPath, string contentRootPath)
        => Resolve(configuredPath, contentRootPath, Directory.Exists);

    /// <summary>
    /// Resolves the path the diagnostics file is written to, against an injected existence check.
    /// </summary>
    /// <param name="configuredPath">The configured path; absent, blank or unusable falls back to <see cref="Default"/>.</param>
    /// <param name="contentRootPath">The host's content root path; relative paths resolve against it.</param>
    /// <param name="directoryExists">Reports whether a directory already exists.</param>
    /// <returns>The absolute path to write the diagnostics file to.</returns>
    public static string Resolve(string? configuredPath, string contentRootPath, Func<string, bool> directoryExists)
    {
        ArgumentNullException.ThrowIfNull(directoryExists);

        var defaultPath = Default(contentRootPath);
        if (string.IsNullOrWhiteSpace(configuredPath))
        {
            return defaultPath;
        }

        var candidate = configuredPath.Trim();

        // On non-Windows a rooted Windows path cannot be created and falls back to the default;
        // any other path gets its backslashes normalized to forward slashes.
        if (!OperatingSystem.IsWindows())
        {
            // A drive or UNC path has no meaning on Linux or macOS, where it would become an odd
            // relative name.
            if (IsWindowsRooted(candidate))
            {
                return defaultPath;
            }

            candidate = candidate.Replace('\\', '/');
        }

        if (Path.IsPathFullyQualified(candidate))
        {
            // Normalizes "." and ".." segments so the shape check below compares real directory
            // names.
            candidate = Path.GetFullPath(candidate);
        }
        else if (Path.IsPathRooted(candidate))
        {
            // Root-relative (rooted, but volume-less): not usable on its own.
            return defaultPath;
        }
        else
        {
            // Relative paths resolve against the content root, not the process working directory.
            candidate = Path.GetFullPath(candidate, Path.GetFullPath(contentRootPath));
        }

        // Never fail log creation over a missing parent: a default-shaped path whose content root
        // does not exist falls back to this host's default.
        return IsDefaultShapeUnderMissingParent(candidate, directoryExists) ? defaultPath : candidate;
    }

    /// <summary>
    /// Pins the writer's path into configuration: under the key Serilog's configured sinks read it
    /// from, resolved once through <see cref="Resolve(string?, string)"/>.
    /// </summary>
    /// <param name="configuration">The host configuration manager.</param>
    /// <param name="contentRootPath">The host's content root path; relative paths resolve against it.</param>
    /// <returns>The path the diagnostics file is written to.</returns>
    public static string Pin(ConfigurationManager configuration, string contentRootPath)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        var configured = configuration[ConfigurationKey];
        var resolved = Resolve(configured, contentRootPath);

        // The override is added only when resolution changed the value, and as the last source it
        // takes precedence over every earlier one.
        if (!string.Equals(configured, resolved, StringComparison.Ordinal))
        {
            configuration.AddInMemoryCollection(new Dictionary<string, string?>
            {
                [ConfigurationKey] = resolved
            });
        }

        return resolved;
    }

    /// <summary>
    /// The directory the configured diagnostics file is written to — the reader's lookup.
    /// </summary>
    public static string DirectoryFor(IConfiguration configuration)
        => DiagnosticsFileLocation.ResolveDirectory(configuration);

    /// <summary>
    /// Rooted Windows paths — drive-rooted (<c>C:\…</c>, <c>C:/…</c>) or UNC (<c>\\host\…</c>,
    /// <c>//host/…</c>) — cannot be created on Linux/macOS.
    /// </summary>
    private static bool IsWindowsRooted(string path)
    {
        // Matches "C:" even without a separator, so drive-relative forms like "C:logs" also fall
        // back.
        if (path.Length >= 2 && char.IsAsciiLetter(path[0]) && path[1] == ':')
        {
            return true;
        }

        return path.StartsWith(@"\\", StringComparison.Ordinal)
            || path.StartsWith("//", StringComparison.Ordinal);
    }

    /// <summary>
    /// True when <paramref name="fullPath"/> has the diagnostics layout (<c>…/</c>
    /// <see cref="DirectoryName"/> <c>/</c> <see cref="FileName"/>) and that layout's parent does not
    /// exist.
    /// </summary>
    private static bool IsDefaultShapeUnderMissingParent(string fullPath, Func<string, bool> directoryExists)
    {
        // Names are compared case-insensitively so a differently cased default-shaped path is
        // still recognised.
        if (!string.Equals(Path.GetFileName(fullPath), FileName, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var directory = Path.GetDirectoryName(fullPath);
        if (directory is null || !string.Equals(Path.GetFileName(directory), DirectoryName, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var contentRoot = Path.GetDirectoryName(directory);
        // Only the content root is checked; a missing DiagnosticsFiles directory under an existing
        // root is kept for the writer to create.
        return contentRoot is not null && !directoryExists(contentRoot);
    }
}
