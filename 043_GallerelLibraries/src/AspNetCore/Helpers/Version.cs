/*
 * Produces version strings for display. It prefers a product or informational version and trims
 * any build metadata after the first plus sign, falling back to the file or assembly version. A
 * managed agent's reported version can be replaced by its build-information property when that
 * value has the form of a version.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.AspNetCore.Helpers
{
    /// <summary>
    /// Helper class for version operations.
    /// </summary>
    public static class Version
    {
        /// <summary>
        /// Agent build-info key that can override the displayed version in managed agents.
        /// </summary>
        public const string AgentBuildInformationProperty = "Build Information";

        /// <summary>
        /// Gets the version of the Executing Assemblys
        /// </summary>
        public static string GetExecutingAssemblyVersion()
        {
            // Reads the version resource of the executing assembly's file; the product version is
            // preferred and the file version serves as fallback through ToDisplayVersion.
            var fileInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            return ToDisplayVersion(fileInfo?.ProductVersion, fileInfo?.FileVersion);
        }

        /// <summary>
        /// Returns display version for an assembly (prefers informational/product version).
        /// </summary>
        public static string Of(Assembly assembly)
        {
            ArgumentNullException.ThrowIfNull(assembly);

            var informationalVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            // The informational attribute plays the part of the product version; the assembly
            // name's version is the fallback and may be null, which yields an empty string.
            return ToDisplayVersion(informationalVersion, assembly.GetName().Version?.ToString());
        }

        /// <summary>
        /// Normalizes version strings for UI display by trimming build metadata suffixes.
        /// </summary>
        public static string ToDisplayVersion(string productVersion, string fileVersion)
        {
            // A blank product version falls back to the file version unchanged, or to an empty
            // string when that is null. Otherwise everything from the first plus sign on is
            // dropped, e.g. 1.2.3+abc123 becomes 1.2.3 while 1.2.3-beta stays as is.
            if (string.IsNullOrWhiteSpace(productVersion))
            {
                return fileVersion ?? "";
            }

            return productVersion.Split('+')[0];
        }

        /// <summary>
        /// Returns the display version reported by a managed agent, allowing the agent build information to override semantic version metadata.
        /// </summary>
        public static string ToAgentDisplayVersion(string reportedVersion, IDictionary<string, string> properties)
        {
            // The override applies only when the property exists, is non-blank and, once trimmed,
            // matches VersionPattern: numeric dot-separated parts with an optional hyphen
            // pre-release and optional plus metadata, anchored at both ends. For example,
            // 1.4.0+build.9 displays as 1.4.0, while free text such as local build leaves the
            // reported version, even null, unchanged.
            if (properties != null
                && properties.TryGetValue(AgentBuildInformationProperty, out var buildInformation)
                && !string.IsNullOrWhiteSpace(buildInformation)
                && VersionPattern.IsMatch(buildInformation.Trim()))
            {
                return ToDisplayVersion(buildInformation.Trim(), reportedVersion);
            }

            return reportedVersion;
        }

        /// <summary>
        /// Gets the product version of the Executing Assemblys
        /// </summary>
        public static string GetExecutingAssemblyProductVersion()
        {
            var fileInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            // Unlike GetExecutingAssemblyVersion, this returns the product version untrimmed,
            // build metadata included, and gives an empty string instead of falling back to the
            // file version.
            return fileInfo?.ProductVersion ?? "";
        }

        /// <summary>
        /// Matches the build-information versions emitted by current Gallerel agents.
        /// </summary>
        private static readonly Regex VersionPattern = new(@"^\d+(\.\d+)*(-[0-9A-Za-z.-]+)?(\+[0-9A-Za-z.-]+)?$", RegexOptions.Compiled);
    }
}
