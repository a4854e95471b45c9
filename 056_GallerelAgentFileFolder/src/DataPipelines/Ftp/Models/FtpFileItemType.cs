namespace Gallerel.Agent.FileFolder.DataPipelines.Ftp.Models;

/// <summary>
/// Represents the type of FTP file item (file or directory)
/// </summary>
public enum FtpFileItemType
{
    /// <summary>
    /// Entries are classified only as file or directory, so listings never carry a link type.
    /// </summary>
    File,
    Directory
}
