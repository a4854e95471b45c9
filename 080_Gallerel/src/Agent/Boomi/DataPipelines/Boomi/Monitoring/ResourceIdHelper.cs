namespace Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring;

/// <summary>
/// Generates resource identifiers using the pattern: {AccountId}_{EnvironmentName}_{ResourceName}
/// ensuring cross-account uniqueness even when resource names are duplicated.
/// </summary>
public static class ResourceIdHelper
{
    /// <summary>
    /// Generates a resource identifier for an Account resource.
    /// Pattern: {AccountId}
    /// </summary>
    /// <param name="accountId">The Boomi Account ID (required).</param>
    /// <returns>The Account ID as-is (no suffix).</returns>
    public static string ForAccount(string accountId)
    {
        // Account resources use plain Account ID without _Account suffix
        return accountId;
    }

    /// <summary>
    /// Generates a resource identifier for an Environment resource.
    /// Pattern: {AccountId}_{EnvironmentName}
    /// </summary>
    /// <param name="accountId">The Boomi Account ID (required).</param>
    /// <param name="environmentName">The Boomi Environment name (required).</param>
    /// <returns>The generated resource identifier.</returns>
    public static string ForEnvironment(string accountId, string environmentName)
    {
        // Names are joined without escaping. An underscore inside a name can therefore collide:
        // account "a_b" with environment "c" and account "a" with environment "b_c" both give
        // "a_b_c".
        return $"{accountId}_{environmentName}";
    }

    /// <summary>
    /// Generates a resource identifier for an Atom resource.
    /// Pattern: {AccountId}_{EnvironmentName}_{AtomName}
    /// </summary>
    /// <param name="accountId">The Boomi Account ID (required).</param>
    /// <param name="environmentName">The Boomi Environment name (nullable for detached Atoms).</param>
    /// <param name="atomName">The Boomi Atom name (required).</param>
    /// <returns>The generated resource identifier.</returns>
    public static string ForAtom(string accountId, string? environmentName, string atomName)
    {
        // Detached Atoms share the literal "Detached" segment. An environment really named
        // "Detached" yields the same id as a detached Atom of the same name.
        var envName = environmentName ?? "Detached";
        return $"{accountId}_{envName}_{atomName}";
    }

    /// <summary>
    /// Generates a resource identifier for a Molecule resource.
    /// Pattern: {AccountId}_{EnvironmentName}_{MoleculeName}
    /// </summary>
    /// <param name="accountId">The Boomi Account ID (required).</param>
    /// <param name="environmentName">The Boomi Environment name (nullable for detached Molecules).</param>
    /// <param name="moleculeName">The Boomi Molecule name (required).</param>
    /// <returns>The generated resource identifier.</returns>
    public static string ForMolecule(string accountId, string? environmentName, string moleculeName)
    {
        // This uses the same "Detached" placeholder as Atoms, so an Atom and a Molecule with equal
        // names in one environment produce identical ids.
        var envName = environmentName ?? "Detached";
        return $"{accountId}_{envName}_{moleculeName}";
    }

    /// <summary>
    /// Generates a resource identifier for a Process resource.
    /// Pattern: {AccountId}_{EnvironmentName}_{AtomOrMoleculeName}_{ProcessName}
    /// </summary>
    /// <param name="accountId">The Boomi Account ID (required).</param>
    /// <param name="environmentName">The Boomi Environment name (nullable for detached Processes).</param>
    /// <param name="atomName">The Atom or Molecule name (required, must match the Process's containing Atom/Molecule).</param>
    /// <param name="processName">The Process name (required).</param>
    /// <returns>The generated resource identifier.</returns>
    public static string ForProcess(string accountId, string? environmentName, string atomName, string processName)
    {
        // The Atom or Molecule name sits between environment and process. This keeps one process
        // deployed to two runtimes as two distinct ids.
        var envName = environmentName ?? "Detached";
        return $"{accountId}_{envName}_{atomName}_{processName}";
    }

    /// <summary>
    /// Generates a resource identifier for a Failed Execution resource.
    /// Pattern: {AccountId}_{EnvironmentName}_{AtomOrMoleculeName}_{ProcessName}
    /// </summary>
    /// <param name="accountId">The Boomi Account ID (required).</param>
    /// <param name="environmentName">The Boomi Environment name (nullable for detached Processes).</param>
    /// <param name="atomName">The Atom or Molecule name (required, must match the Process's containing Atom/Molecule).</param>
    /// <param name="processName">The Process name (required).</param>
    /// <returns>The generated resource identifier.</returns>
    public static string ForFailedExecution(string accountId, string? environmentName, string atomName, string processName)
    {
        // This is built exactly like ForProcess. A failed-execution id for a process is therefore
        // equal to that process's own id, and the two stay apart only while they are indexed
        // separately.
        var envName = environmentName ?? "Detached";
        return $"{accountId}_{envName}_{atomName}_{processName}";
    }

    /// <summary>
    /// Generates a resource identifier for an Environment-scoped Certificate resource.
    /// Pattern: {AccountId}_{EnvironmentName}_{CertificateName}
    /// </summary>
    /// <param name="accountId">The Boomi Account ID (required).</param>
    /// <param name="environmentName">The Boomi Environment name (nullable for orphaned certificates).</param>
    /// <param name="certificateName">The Boomi Certificate name (required).</param>
    /// <returns>The generated resource identifier.</returns>
    public static string ForCertificate(string accountId, string? environmentName, string certificateName)
    {
        // Certificates without an environment fall back to "Global", not "Detached", so their ids
        // never match runtime ids that use "Detached".
        var envName = environmentName ?? "Global";
        return $"{accountId}_{envName}_{certificateName}";
    }

    /// <summary>
    /// Generates a resource identifier for an Orphaned Certificate resource.
    /// Pattern: orphaned_{AccountId}_{EnvironmentName}_{CertificateName}
    /// </summary>
    /// <param name="accountId">The Boomi Account ID (required).</param>
    /// <param name="environmentName">The comma-separated list of Boomi Environment names (nullable for certificates not attached to any Environment).</param>
    /// <param name="certificateName">The Boomi Certificate name (required).</param>
    /// <returns>The generated resource identifier with "orphaned_" prefix.</returns>
    public static string ForOrphanedCertificate(string accountId, string? environmentName, string certificateName)
    {
        // The "orphaned_" prefix keeps these ids apart from ForCertificate ids. A null environment
        // list becomes "any", for example "orphaned_acc1_any_cert".
        var envName = environmentName ?? "any";
        return $"orphaned_{accountId}_{envName}_{certificateName}";
    }
}
