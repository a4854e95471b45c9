namespace Gallerel.Agent.FileFolder.Settings.Configurations;

/// <summary>
/// Determines the FTP connection mode used to establish data connections with the server.
/// </summary>
/// <remarks>
/// <para>
/// Regular FTP uses separate ports for commands and data. Data connections can be established in either passive or active mode.
/// In passive mode, the client initiates the data connection to the server. In active mode, the server initiates the data connection to the client.
/// Passive mode is preferred for most firewalls and NAT setups, while active mode can be used when the server needs to connect back to the client.
/// Use the suffix version of legacy modes to specify IPv6 compatibility when needed.
/// </para>
/// </remarks>
public enum FtpConnectionMode
{
    /// <summary>
    /// Automatic passive mode.
    /// </summary>
    AutoPassive,

    /// <summary>
    /// Automatic active mode.
    /// </summary>
    AutoActive,

    /// <summary>
    /// Passive mode (IPv4).
    /// </summary>
    PASV,

    /// <summary>
    /// Passive mode with IPv6 support.
    /// </summary>
    PASVEX,

    /// <summary>
    /// Extended passive mode (IPv6-capable).
    /// </summary>
    EPSV,

    /// <summary>
    /// Active mode (IPv4).
    /// </summary>
    PORT,

    /// <summary>
    /// Active mode with IPv6 support.
    /// </summary>
    EPRT
}
