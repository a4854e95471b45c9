using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Gallerel.Agent.NonEvents;

/// <summary>
/// The schema versions involved when converting a configuration into a newer schema.
/// Following the latest 3.0.1 release they are aligned with the Gallerel product release,
/// so new schema versions are assigned in advance before a release is published.
/// Every schema revision gets its own step so a new version stamp can never be consumed
/// by an unrelated legacy migration that happens to lie between two product releases.
/// </summary>
public static class SettingsSchemaConversionVersions
{
    /// <summary>The version of the Gallerel.Agent.NonEvents 2.5 settings format.</summary>
    public const string OldSettingsVersion = "2.5";

    /// <summary>The legacy root that is migrated to the 3.0.1 root.</summary>
    public const string AppsettingsVersionToMigrate = "3.0.0";

    /// <summary>The root schema the legacy root is migrated to.</summary>
    public const string MigratedAppsettingsVersion = "3.0.1";

    /// <summary>First schema version aligned with the Gallerel.Agent.NonEvents 9.0.0 product release.</summary>
    public const string ProductAlignedSchemaVersion = "9.0.0";

    /// <summary>The schema revision that makes ReadMultipleMessages a separate message type.</summary>
    public const string MultipleMessageTypesSchemaVersion = "9.0.1";

    /// <summary>The schema revision that adds the agent performance settings.</summary>
    public const string AgentPerformanceSchemaVersion = "9.0.2";

    /// <summary>The newest schema revision. Following the latest 3.0.1 release, schema versions are
    /// aligned with the Gallerel product release.</summary>
    public const string LatestSchemaVersion = AgentPerformanceSchemaVersion;

    /// <summary>
    /// True when the version belongs to a release that follows the legacy appsettings import.
    /// Presence of any of these post-import schemas tells a file was already migrated or
    /// configured by a current release, so the legacy migration chain must not run again.
    /// </summary>
    /// <remarks>
    /// Comparison normalizes each version to major.minor.build.revision, so a padded spelling
    /// classifies the same way as the short one.
    /// </remarks>
    public static bool IsPastLegacyImport(string version)
        => PostImportVersions.Any(postImportVersion => IsSpellingOf(version, postImportVersion));

    /// <summary>The legacy root that must be migrated.</summary>
    public static bool IsAcceptedMigrationVersion(string version)
        => IsSpellingOf(version, AppsettingsVersionToMigrate);

    /// <summary>The 2.5 generation root that must be imported as a legacy file.</summary>
    public static bool IsAcceptedOldSettingsVersion(string version)
        => IsSpellingOf(version, OldSettingsVersion);

    /// <summary>
    /// True when the version is the same schema revision as the reference, with short
    /// spellings padded before comparing. An unparseable string never matches.
    /// </summary>
    private static bool IsSpellingOf(string version, string reference)
        => TryParseSchemaVersion(version, out var parsed)
            && TryParseSchemaVersion(reference, out var referenceVersion)
            && parsed == referenceVersion;

    /// <summary>
    /// A version without a dot gets a .0 appended before parsing, and missing build and
    /// revision parts read as zero, so "9.0" reads exactly like "9.0.0".
    /// </summary>
    private static bool TryParseSchemaVersion(string version, [NotNullWhen(true)] out System.Version? parsed)
    {
        // Cleared first so every false return leaves the out value null, as NotNullWhen promises.
        parsed = null;
        if (string.IsNullOrWhiteSpace(version))
        {
            return false;
        }

        var value = version.Trim();
        // System.Version rejects a single component, so "9" becomes "9.0" before parsing.
        if (!value.Contains('.'))
        {
            value += ".0";
        }

        // Fails on negative parts, more than four parts or non-numeric text such as "9.0-beta".
        if (!System.Version.TryParse(value, out var parsedVersion))
        {
            return false;
        }

        parsed = new System.Version(
            parsedVersion.Major,
            parsedVersion.Minor,
            System.Math.Max(parsedVersion.Build, 0),
            System.Math.Max(parsedVersion.Revision, 0));
        return true;
    }

    /// <summary>
    /// Must list every schema from 3.0.1 onward; a new version left out here would be treated as
    /// not yet past the legacy import and could rerun the legacy migration chain.
    /// </summary>
    private static readonly string[] PostImportVersions =
    [
        MigratedAppsettingsVersion,
        ProductAlignedSchemaVersion,
        MultipleMessageTypesSchemaVersion,
        AgentPerformanceSchemaVersion
    ];
}
