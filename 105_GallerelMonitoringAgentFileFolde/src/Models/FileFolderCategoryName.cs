namespace Gallerel.MonitoringAgent.FileFolder.Models;

/// <summary>
///     Name of Category that different calculations can run for.
/// </summary>
public static class FileFolderCategoryName
{
    public const string NFSLocation = "NFS";
    /// <summary>
    /// These strings are display category names, so renaming one changes the category that results
    /// are grouped under.
    /// </summary>
    public const string SSHLocation = "SFTP (SSH)";

    public const string FTPLocation = "FTP/FTPS";

    public const string SMBWindows = "SMB/Windows";
}
