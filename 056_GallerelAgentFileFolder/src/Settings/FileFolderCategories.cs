namespace Gallerel.Agent.FileFolder.Settings;

/// <summary>
/// Defines integer constants for each file folder transport type category.
/// </summary>
public static class FileFolderCategories
{
	/// <summary>
	/// FTP/FTPS category.
	/// </summary>
	public const int FtpFtps = 100002;

	/// <summary>
	/// SFTP (SSH) category.
	/// </summary>
	public const int SshSftp = 100001;

	/// <summary>
	/// NFS category.
	/// </summary>
	public const int Nfs = 100003;
}
