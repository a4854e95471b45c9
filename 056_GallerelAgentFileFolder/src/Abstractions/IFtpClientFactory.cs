namespace Gallerel.Agent.FileFolder.Abstractions;

/// <summary>
/// Creates a new <see cref="IFtpClient"/> instance per invocation. The factory lifetime is
/// singleton; clients are per-request and must be disposed.
/// </summary>
public interface IFtpClientFactory
{
    /// <summary>
    /// Creates a new (uninitialized) FTP client wrapper.
    /// </summary>
    IFtpClient Create();
}
