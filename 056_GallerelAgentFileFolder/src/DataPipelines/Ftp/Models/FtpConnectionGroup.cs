using Gallerel.Agent.FileFolder.Settings.Configurations;

namespace Gallerel.Agent.FileFolder.DataPipelines.Ftp.Models;

/// <summary>
/// Identifies a unique FTP server connection for batching purposes.
/// </summary>
/// <param name="Host">Server hostname or IP address.</param>
/// <param name="Port">Server port.</param>
/// <param name="Username">Authentication username.</param>
/// <param name="Password">Authentication password.</param>
/// <param name="EncryptionMode">FTP encryption mode (None, Explicit, or Implicit).</param>
/// <param name="ConnectionMode">FTP connection mode.</param>
public sealed record FtpConnectionGroup(
    string Host,
    int Port,
    string Username,
    string Password,
    FtpEncryptionMode EncryptionMode,
    FtpConnectionMode ConnectionMode)
{
    /// <summary>
    /// Creates a connection group from an FTP location configuration.
    /// </summary>
    public FtpConnectionGroup(FtpLocationConfiguration config)
        : this(config.Host, config.Port, config.Username, config.Password, config.EncryptionMode, config.ConnectionMode)
    {
    }

    /// <summary>
    /// Compares connection groups; the host is compared case-insensitively.
    /// </summary>
    public bool Equals(FtpConnectionGroup? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Host names are compared case-insensitively. Username and password are case-sensitive, so
        // differing credentials form separate groups.
        return string.Equals(Host, other.Host, StringComparison.OrdinalIgnoreCase)
            && Port == other.Port
            && string.Equals(Username, other.Username, StringComparison.Ordinal)
            && string.Equals(Password, other.Password, StringComparison.Ordinal)
            && EncryptionMode == other.EncryptionMode
            && ConnectionMode == other.ConnectionMode;
    }

    /// <summary>
    /// Must use the same comparers as Equals, or groups that differ only in host casing would be
    /// equal yet hash differently, breaking dictionary and set lookups.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(Host, StringComparer.OrdinalIgnoreCase);
        hash.Add(Port);
        hash.Add(Username, StringComparer.Ordinal);
        hash.Add(Password, StringComparer.Ordinal);
        hash.Add(EncryptionMode);
        hash.Add(ConnectionMode);
        return hash.ToHashCode();
    }
}
