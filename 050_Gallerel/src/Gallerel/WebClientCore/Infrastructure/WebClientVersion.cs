/*
 * Works out, once per process, the version text the Web Client shows and whether it is a preview.
 * The display value comes from Resolve, which tries the assembly file's version info first, falls
 * back to the assembly attributes, and ends at an empty string. The preview flag comes from
 * ResolveIsPreview over the same file's version info. Both resolvers take their sources and
 * failure callback as delegates, and LogUnreadable is the callback both lazies use.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.StaticLoggerFactory;

using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Gallerel.WebClientCore.Infrastructure;

/// <summary>
/// The version of the Web Client as it is to be shown in its own pages. Read once, from the
/// assembly file, which carries the full version with any preview label. The assembly version
/// attribute is read only when the file cannot be read, and where neither can be read no version
/// is shown.
/// </summary>
public static class WebClientVersion
{
    /// <summary>
    /// Lazy&lt;T&gt; built from a factory is thread-safe by default and runs Resolve at most once;
    /// later reads of Display return the stored string without touching the file again.
    /// </summary>
    private static readonly Lazy<string> _display = new(() => Resolve(FromFile, FromAttributes, LogUnreadable));

    // Read once as well, from the version info of the same file.
    private static readonly Lazy<bool> _isPreview = new(() => ResolveIsPreview(FileVersionText, LogUnreadable));

    /// <summary>
    /// The version as it is to be shown, empty where it could not be resolved.
    /// </summary>
    public static string Display => _display.Value;

    /// <summary>
    /// Indicates whether the version is a preview release. This reads the version info of the
    /// same file <see cref="FromFile"/> does.
    /// </summary>
    public static bool IsPreview => _isPreview.Value;

    /// <summary>
    /// The version as it is to be shown, taken from the file where there is one, from the attribute
    /// where there is not, and as nothing where there is neither. Whatever fails to be read is
    /// reported, and never raised.
    /// </summary>
    public static string Resolve(Func<string> fromFile, Func<string> fromAttributes, Action<Exception> onFailure)
    {
        // These checks throw before any try, so a missing delegate is the one failure Resolve
        // raises rather than reports.
        ArgumentNullException.ThrowIfNull(fromFile);
        ArgumentNullException.ThrowIfNull(fromAttributes);
        ArgumentNullException.ThrowIfNull(onFailure);

        try
        {
            // A file source that returns null yields an empty string without trying the
            // attributes; only an exception moves on to them.
            return fromFile() ?? string.Empty;
        }
        catch (Exception exception)
        {
            onFailure(exception);
        }

        try
        {
            // An exception here is reported as well, so onFailure can run twice in one call, once
            // for each source.
            return fromAttributes() ?? string.Empty;
        }
        catch (Exception exception)
        {
            onFailure(exception);
            return string.Empty;
        }
    }

    /// <summary>
    /// Whether the version the file holds is a preview release: whether the file's version info
    /// contains the preview label. Where it cannot be read it is not a preview release, and the
    /// failure is reported and never raised.
    /// </summary>
    public static bool ResolveIsPreview(Func<string> fileVersionText, Action<Exception> onFailure)
    {
        ArgumentNullException.ThrowIfNull(fileVersionText);
        ArgumentNullException.ThrowIfNull(onFailure);

        try
        {
            // Any text containing preview in any letter case counts, so text holding
            // 1.2.0-Preview.3 returns true; null text gives false.
            return (fileVersionText() ?? string.Empty).Contains("preview", StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception exception)
        {
            onFailure(exception);
            return false;
        }
    }

    /// <summary>
    /// Read from the assembly's file, which is what carries the version with any label of a preview
    /// release in it and in its four-part form.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string FromFile()
    {
        var file = FileVersionInfo.GetVersionInfo(typeof(WebClientVersion).Assembly.Location);
        // ProductVersion carries any preview label, and the four numeric file version parts are
        // passed as the second argument, joined with dots, for example 1.2.3.4.
        return Gallerel.Libraries.AspNetCore.Helpers.Version.ToDisplayVersion(
            file.ProductVersion,
            $"{file.FileMajorPart}.{file.FileMinorPart}.{file.FileBuildPart}.{file.FilePrivatePart}");
    }

    /// <summary>
    /// The version taken from the assembly's attributes. Shown only where the file is not to be read.
    /// </summary>
    public static string FromAttributes() => Gallerel.Libraries.AspNetCore.Helpers.Version.Of(typeof(WebClientVersion).Assembly);

    /// <summary>
    /// The product version of the assembly's file, which carries any preview label.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string FileVersionText() => FileVersionInfo.GetVersionInfo(typeof(WebClientVersion).Assembly.Location).ProductVersion;

    /// <summary>
    /// Logging is wrapped in its own try, so a failure to create or use the logger cannot escape
    /// from the resolvers' catch blocks and leave Display or IsPreview throwing.
    /// </summary>
    private static void LogUnreadable(Exception exception)
    {
        try
        {
            GallerelLoggerFactory.CreateLogger(typeof(WebClientVersion)).LogError(
                exception,
                "The Web Client version could not be read from its file; the pages show the version from the assembly attributes, or none. Check the .NET runtime installation (repair the Hosting Bundle).");
        }
        catch (Exception)
        {
            // Nothing to log with, and the version is shown as far as there is to show it.
        }
    }
}
