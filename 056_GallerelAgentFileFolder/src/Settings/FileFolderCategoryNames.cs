namespace Gallerel.Agent.FileFolder.Settings;

/// <summary>
/// Defines string constants for each file folder transport type category.
/// </summary>
public static class FileFolderCategoryNames
{
	/// <summary>
	/// SMB/Windows category name.
	/// </summary>
	public const string SmbWindows = "SMB/Windows";

	/// <summary>
	/// FTP/FTPS category name.
	/// </summary>
	public const string FtpFtps = "FTP/FTPS";

	/// <summary>
	/// SFTP (SSH) category name.
	/// </summary>
	public const string SshSftp = "SFTP (SSH)";

	/// <summary>
	/// NFS category name.
	/// </summary>
	public const string Nfs = "NFS";
}
