namespace Gallerel.Agent.FileFolder.Settings.Configurations;

/// <summary>
/// Represents the available FTP connection security modes
/// </summary>
public enum FtpEncryptionMode
{
    /// <summary>
    /// Plain FTP with no encryption
    /// </summary>
    None,

    /// <summary>
    /// FTP with activate TLS encryption immediately
    /// </summary>
    Implicit,

    /// <summary>
    /// FTP with activate TLS encryption when requested
    /// </summary>
    Explicit
}
