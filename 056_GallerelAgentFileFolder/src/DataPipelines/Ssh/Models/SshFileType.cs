namespace Gallerel.Agent.FileFolder.DataPipelines.Ssh.Models;

/// <summary>
/// Has no explicit values, so None is the last member, not zero; a default-initialized value reads
/// as RegularFile, not None.
/// </summary>
public enum SshFileType
{
    /// <summary>
    /// Regular
    /// </summary>
    RegularFile,
    /// <summary>
    /// Directory.
    /// </summary>
    Directory,
    /// <summary>
    /// Symbolic link.
    /// </summary>
    SymbolicLink,
    /// <summary>
    /// Socket.
    /// </summary>
    Socket,
    /// <summary>
    /// Named pipe.
    /// </summary>
    NamedPipe,
    /// <summary>
    /// Character device.
    /// </summary>
    CharacterDevice,
    /// <summary>
    /// Block device.
    /// </summary>
    BlockDevice,
    /// <summary>
    /// Entry is invalid.
    /// </summary>
    None,
}
