namespace Gallerel.Agent.NonEvents;

/// <summary>
/// Defines settings conversion schema-version spellings and orderings.
/// </summary>
public static class SettingsSchemaConversionVersions {

    /// <summary>The legacy Agent appsettings version that must be migrated before bootstrapping.</summary>
    public const string AppsettingsVersionToMigrate = "3.0.0";
    /// <summary>The earlier old-only settings version.</summary>
    public const string OldSettingsVersion = "2.5";

    /// <summary>
    /// The version the legacy appsettings are migrated to.
    /// </summary>
    public const string MigratedAppsettingsVersion = "3.0.1";

    /// <summary>First product-aligned settings schema marker.</summary>
    public const string ProductAlignedSchemaVersion = "9.0.0";

    /// <summary>Schema marker for multiple message types.</summary>
    public const string MultipleMessageTypesSchemaVersion = "9.0.1";

    /// <summary>Schema marker for the agent performance settings.</summary>
    public const string AgentPerformanceSchemaVersion = "9.0.2";

    /// <summary>Schema marker for the view parallelism settings.</summary>
    public const string ViewParallelismSchemaVersion = "9.3.0";

    /// <summary>The newest settings schema version.</summary>
    public const string LatestSchemaVersion = "9.3.0";

    /// <summary>
    /// Returns whether <paramref name="version"/> is a spelling of one of the post-import markers
    /// (<c>3.0.1</c> through <c>9.3.0</c>).
    /// </summary>
    public static bool IsPastLegacyImport(string version) =>
        PostImportVersions.Any(postImportVersion => IsSpellingOf(version, postImportVersion));

    /// <summary>Versions after the legacy appsettings conversion, oldest to newest.</summary>
    static readonly string[] PostImportVersions = [
        "3.0.1",
        "9.0.0",
        "9.0.1",
        "9.0.2",
        "9.3.0"
    ];

    /// <summary>
    /// All known schema versions, oldest to newest: the legacy appsettings format followed by every
    /// post-import marker.
    /// </summary>
    public static IReadOnlyList<string> KnownSchemaVersions { get; } = [
        AppsettingsVersionToMigrate,
        .. PostImportVersions
    ];

    /// <summary>The known schema versions joined for error messages.</summary>
    public static string KnownSchemaChain { get; } = string.Join(" -> ", KnownSchemaVersions);

    /// <summary>
    /// Canonicalizes a schema marker spelling, such as <c>3.0</c>, to its known value.
    /// </summary>
    /// <param name="version">The candidate schema marker spelling.</param>
    /// <param name="canonical">The canonical schema marker when <paramref name="version"/> is a known spelling.</param>
    /// <returns><see langword="true"/> when <paramref name="version"/> is a known schema spelling; otherwise <see langword="false"/>.</returns>
    public static bool TryGetKnownSchemaVersion(
        string version,
        [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out string? canonical) {

        // Returns the first known marker with the same parsed value. For example, `9.3` gives
        // `9.3.0` and `3.0` gives `3.0.0`. `2.5` is not in the known list, so it returns false
        // even though it parses.
        canonical = KnownSchemaVersions.FirstOrDefault(known => IsSpellingOf(version, known));
        return canonical is not null;
    }

    /// <summary>
    /// Returns whether <paramref name="version"/> is the legacy appsettings marker that this Agent
    /// migrates.
    /// </summary>
    public static bool IsAcceptedMigrationVersion(string version) =>
        IsSpellingOf(version, AppsettingsVersionToMigrate);

    /// <summary>
    /// Returns whether <paramref name="version"/> is the older Agent schema marker.
    /// </summary>
    public static bool IsAcceptedOldSettingsVersion(string version) =>
        IsSpellingOf(version, OldSettingsVersion);

    /// <summary>
    /// Returns whether <paramref name="version"/> can be parsed as a schema version.
    /// </summary>
    public static bool IsSchemaVersion(string version) => TryParseSchemaVersion(version, out _);

    /// <summary>
    /// Returns whether <paramref name="version"/> is newer than <paramref name="reference"/> using
    /// schema version ordering, not literal string ordering.
    /// </summary>
    public static bool IsNewerThan(string version, string reference) =>
        TryParseSchemaVersion(version, out var parsedVersion) &&
        TryParseSchemaVersion(reference, out var parsedReference) &&
        parsedVersion > parsedReference;

    /// <summary>
    /// False when either side fails to parse, so an unparseable reference never matches anything.
    /// </summary>
    private static bool IsSpellingOf(string version, string reference) =>
        TryParseSchemaVersion(version, out var parsedVersion) &&
        TryParseSchemaVersion(reference, out var parsedReference) &&
        parsedVersion == parsedReference;

    // Schema markers are dotted versions ("2.5", "3.0", "9.0.0"), but System.Version accepts
    // spellings of the same version with different component counts (e.g. "3.0" and "3.0.0") and
    // returns -1 for missing components. Normalize to a four-component Major.Minor.Build.Revision
    // version with non-negative components first.
    private static bool TryParseSchemaVersion(
        string? version,
        [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out Version? parsed) {

        // The out value is null on every false return.
        parsed = null;

        // Null, empty and whitespace-only input is rejected before any parsing.
        if (string.IsNullOrWhiteSpace(version)) {
            return false;
        }

        var normalizedVersion = version.Trim();

        // `Version.TryParse` needs at least two parts, so a bare major such as `9` becomes `9.0`.
        if (!normalizedVersion.Contains('.', StringComparison.Ordinal)) {
            normalizedVersion += ".0";
        }

        // Non-numeric parts, negative numbers and more than four parts all fail here.
        if (!Version.TryParse(normalizedVersion, out var candidate)) {
            return false;
        }

        parsed = new Version(candidate.Major, candidate.Minor, Math.Max(candidate.Build, 0), Math.Max(candidate.Revision, 0));
        return true;
    }
}
