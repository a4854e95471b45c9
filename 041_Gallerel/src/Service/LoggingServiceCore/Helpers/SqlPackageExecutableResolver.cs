namespace Gallerel.Service.LoggingServiceCore.Helpers;

public static class SqlPackageExecutableResolver {
    /// <summary>
    /// Decides whether a stored SqlPackageExecutable path needs replacing.
    /// Pure: state is passed in so it can be unit tested without file system access.
    /// Returns the replacement path, or null when no replacement is needed.
    /// Caller owns the persist to SystemParameter.
    /// </summary>
    /// <param name="storedPath">Current stored path. May be null, empty, or stale.</param>
    /// <param name="discover">Returns the freshly discovered path. May be null.</param>
    /// <param name="fileExists">File existence check (e.g., File.Exists).</param>
    public static string Resolve(
        string storedPath,
        Func<string> discover,
        Func<string, bool> fileExists) {
        ArgumentNullException.ThrowIfNull(discover);
        ArgumentNullException.ThrowIfNull(fileExists);

        // A stored path that still exists on disk wins, so discovery never runs and no replacement
        // is offered.
        if (!string.IsNullOrWhiteSpace(storedPath) && fileExists(storedPath)) {
            return null;
        }

        var discovered = discover();
        // Empty, unchanged or missing discoveries are rejected, so the caller only persists a path
        // that differs from the stored one and exists right now.
        if (string.IsNullOrWhiteSpace(discovered) ||
            string.Equals(discovered, storedPath, StringComparison.Ordinal) ||
            !fileExists(discovered)) {
            return null;
        }

        return discovered;
    }
}
