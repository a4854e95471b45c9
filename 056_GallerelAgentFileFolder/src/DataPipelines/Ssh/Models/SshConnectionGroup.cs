using System.Text;
using Gallerel.Agent.FileFolder.Settings.Configurations;

namespace Gallerel.Agent.FileFolder.DataPipelines.Ssh.Models;

/// <summary>
/// Represents a unique SSH connection configuration that can be shared across multiple monitoring tasks
/// </summary>
public sealed record SshConnectionGroup
{
   /// <summary>
   /// Server host address
   /// </summary>
   public string Host { get; init; } = string.Empty;

   /// <summary>
   /// Server SSH port
   /// </summary>
   public int Port { get; init; } = 22;

   /// <summary>
   /// Username for authentication
   /// </summary>
   public string Username { get; init; } = string.Empty;

   /// <summary>
   /// Password for authentication
   /// </summary>
   public string Password { get; init; } = string.Empty;

   /// <summary>
   /// Private key for authentication
   /// </summary>
   public string PrivateKey { get; init; } = string.Empty;

   /// <summary>
   /// Private key passphrase
   /// </summary>
   public string PassPhrase { get; init; } = string.Empty;

   /// <summary>
   /// Authentication type flags
   /// </summary>
   public bool UsePrivateKeyEnabled { get; init; } = false;
   public bool UseUsernamePasswordEnabled { get; init; } = false;

   /// <summary>
   /// Proxy configuration
   /// </summary>
   public ProxyType ProxyType { get; init; } = ProxyType.None;
   public string ProxyHost { get; init; } = string.Empty;
   public int ProxyPort { get; init; } = 0;
   public string ProxyUsername { get; init; } = string.Empty;
   public string ProxyPassword { get; init; } = string.Empty;

   /// <summary>
   /// Creates a grouping key from an SSH location configuration
   /// </summary>
   public SshConnectionGroup(SshLocationConfiguration config)
   {
      Host = config.Host;
      Port = config.Port;
      Username = config.Username;
      Password = config.Password;
      PrivateKey = config.PrivateKey;
      PassPhrase = config.PassPhrase;
      UsePrivateKeyEnabled = config.UsePrivateKeyEnabled;
      UseUsernamePasswordEnabled = config.UseUsernamePasswordEnabled;
      ProxyType = config.ProxyType;
      ProxyHost = config.ProxyHost;
      ProxyPort = config.ProxyPort;
      ProxyUsername = config.ProxyUsername;
      ProxyPassword = config.ProxyPassword;
   }

   /// <summary>
   /// Only host (case-insensitive), port, username and password (case-sensitive) count; auth flags
   /// and proxy settings are ignored too, so configurations differing only there fall into the same
   /// group.
   /// </summary>
   public bool Equals(SshConnectionGroup? other)
   {
      if (other is null) return false;

      // Compare all connection parameters
      return string.Equals(Host, other.Host, StringComparison.OrdinalIgnoreCase)
             && Port == other.Port
             && string.Equals(Username, other.Username, StringComparison.Ordinal)
             && string.Equals(Password, other.Password, StringComparison.Ordinal);
             // Note: PrivateKey and PassPhrase are excluded from equality
             // to ensure proper SFTP service reuse
   }

   public override int GetHashCode()
   {
      // The host is lowercased and the other fields hashed as-is, matching the comparisons Equals
      // makes so equal groups hash alike.
      return HashCode.Combine(
          Host?.ToLowerInvariant(),
          Port,
          Username,
          Password
      );
   }

   /// <summary>
   /// Replaces the record's generated member listing so ToString, and any log that prints a group,
   /// shows *** for the password, private key, passphrase and proxy password. Returning true tells
   /// the record that members were written.
   /// </summary>
   private bool PrintMembers(StringBuilder builder)
   {
      builder.Append("Host = ");
      builder.Append(Host);
      builder.Append(", Port = ");
      builder.Append(Port);
      builder.Append(", Username = ");
      builder.Append(Username);
      builder.Append(", Password = ***");
      builder.Append(", PrivateKey = ***");
      builder.Append(", PassPhrase = ***");
      builder.Append(", UsePrivateKeyEnabled = ");
      builder.Append(UsePrivateKeyEnabled);
      builder.Append(", UseUsernamePasswordEnabled = ");
      builder.Append(UseUsernamePasswordEnabled);
      builder.Append(", ProxyType = ");
      builder.Append(ProxyType);
      builder.Append(", ProxyHost = ");
      builder.Append(ProxyHost);
      builder.Append(", ProxyPort = ");
      builder.Append(ProxyPort);
      builder.Append(", ProxyUsername = ");
      builder.Append(ProxyUsername);
      builder.Append(", ProxyPassword = ***");
      return true;
   }
}
