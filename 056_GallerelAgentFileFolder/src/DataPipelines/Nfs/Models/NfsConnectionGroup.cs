namespace Gallerel.Agent.FileFolder.DataPipelines.Nfs.Models;

using Gallerel.Agent.FileFolder.Settings.Configurations;

/// <summary>
/// Represents a unique NFS connection configuration that can be shared across multiple locations.
/// Locations with the same values for these properties reuse the same NFS connection,
/// while locations with different values get their own isolated connection.
/// </summary>
/// <param name="Host">The NFS server hostname or IP address.</param>
/// <param name="GroupId">The Unix group ID for access control (UID+GID pair).</param>
/// <param name="UserId">The Unix user ID for access control (UID+GID pair).</param>
/// <param name="Version">The NFS protocol version to use.</param>
/// <param name="Encoding">The character encoding for file names and metadata.</param>
/// <param name="UseIdEnabled">Whether to use Unix UID/GID authentication.</param>
/// <param name="UsePrivilegedPorts">Whether to use privileged client ports (ports below 1024).</param>
/// <param name="ImpersonationEnabled">Whether Windows identity impersonation is enabled.</param>
/// <param name="ImpersonationDomainUser">Windows domain and username for impersonation.</param>
/// <param name="ImpersonationPassword">Password for Windows impersonation (sensitive).</param>
/// <param name="Port">The NFS server port. Null uses auto-discovery (RPC portmapper).</param>
public sealed record NfsConnectionGroup(
    string Host,
    int GroupId,
    int UserId,
    NfsVersion Version,
    NfsEncoding Encoding,
    bool UseIdEnabled,
    bool UsePrivilegedPorts,
    bool ImpersonationEnabled,
    string? ImpersonationDomainUser,
    string? ImpersonationPassword,
    int? Port = null)
{
    /// <summary>
    /// Initializes a new instance of the <see cref="NfsConnectionGroup"/> class from an <see cref="NfsLocationConfiguration"/>.
    /// </summary>
    /// <param name="config">The NFS location configuration to extract connection properties from.</param>
    public NfsConnectionGroup(NfsLocationConfiguration config)
        : this(
            Host: config.Host,
            GroupId: config.GroupId,
            UserId: config.UserId,
            Version: config.Version,
            Encoding: config.Encoding,
            UseIdEnabled: config.UseIdEnabled,
            UsePrivilegedPorts: config.UsePrivilegedPorts,
            ImpersonationEnabled: config.Impersonation?.Enabled ?? false,
            ImpersonationDomainUser: config.Impersonation?.DomainUser,
            ImpersonationPassword: config.Impersonation?.Password,
            Port: config.Port)
    {
    }

    /// <summary>
    /// Determines whether the specified <see cref="NfsConnectionGroup"/> is equal to the current instance.
    /// Uses case-insensitive comparison for host names.
    /// </summary>
    /// <param name="other">The <see cref="NfsConnectionGroup"/> to compare with the current instance.</param>
    /// <returns><c>true</c> if the specified instance is equal to the current instance; otherwise, <c>false</c>.</returns>
    public bool Equals(NfsConnectionGroup? other)
    {
        // A null argument is never equal. This method replaces the equality the record would
        // generate, so only the fields listed below take part.
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Hosts compare case-insensitively, so "NAS01" and "nas01" share one connection. The
        // impersonation user and password compare ordinally, so any difference in them gives a
        // separate connection. A null Port differs from any explicit port, so auto-discovery and a
        // fixed port never share. A new property must be added both here and in GetHashCode.
        return string.Equals(Host, other.Host, StringComparison.OrdinalIgnoreCase) &&
               GroupId == other.GroupId &&
               UserId == other.UserId &&
               Version == other.Version &&
               Encoding == other.Encoding &&
               UseIdEnabled == other.UseIdEnabled &&
               UsePrivilegedPorts == other.UsePrivilegedPorts &&
               ImpersonationEnabled == other.ImpersonationEnabled &&
               string.Equals(ImpersonationDomainUser, other.ImpersonationDomainUser, StringComparison.Ordinal) &&
               string.Equals(ImpersonationPassword, other.ImpersonationPassword, StringComparison.Ordinal) &&
               Port == other.Port;
    }

    /// <summary>
    /// Returns the hash code for this instance.
    /// Uses a case-insensitive hash for the host name, consistent with <see cref="Equals(NfsConnectionGroup?)"/>.
    /// </summary>
    /// <returns>A hash code for the current object.</returns>
    public override int GetHashCode()
    {
        var hash = default(HashCode);
        // The host must be hashed with the same case-insensitive comparer Equals uses. A default
        // hash would put "NAS01" and "nas01" in different buckets although they are equal, and
        // dictionary lookups would miss the shared connection.
        hash.Add(Host, StringComparer.OrdinalIgnoreCase);
        hash.Add(GroupId);
        hash.Add(UserId);
        hash.Add(Version);
        hash.Add(Encoding);
        hash.Add(UseIdEnabled);
        hash.Add(UsePrivilegedPorts);
        hash.Add(ImpersonationEnabled);
        // These comparers match the ordinal comparison in Equals, and the fields hashed here must
        // stay the same set as the ones compared there.
        hash.Add(ImpersonationDomainUser, StringComparer.Ordinal);
        hash.Add(ImpersonationPassword, StringComparer.Ordinal);
        hash.Add(Port);
        return hash.ToHashCode();
    }
}
