using Gallerel.Agent.FileFolder.Settings.Configurations;

namespace Gallerel.Agent.FileFolder.Abstractions;

/// <summary>
/// Interface for SMB/Windows file system operations with impersonation support.
/// Encapsulates all Windows-specific file system operations to decouple SmbService from BackgroundService.
/// </summary>
public interface ISmbWindowsService
{
	/// <summary>
	/// Performs a file system operation with impersonation if configured.
	/// DFS paths are automatically detected and resolved within the impersonation context.
	/// </summary>
	/// <typeparam name="T">Return type of the operation</typeparam>
	/// <param name="folder">SMB folder configuration with impersonation settings</param>
	/// <param name="shareRoot">Share root to perform operation on</param>
	/// <param name="operation">Function that performs the file system operation and returns a result</param>
	/// <returns>Result from the operation</returns>
	T PerformFileOperation<T>(SmbFolderConfiguration folder, string shareRoot, Func<T> operation);

	/// <summary>
	/// Performs a file system operation with impersonation if configured (void operation).
	/// DFS paths are automatically detected and resolved within the impersonation context.
	/// </summary>
	/// <param name="folder">SMB folder configuration with impersonation settings</param>
	/// <param name="shareRoot">Share root to perform operation on</param>
	/// <param name="operation">Action that performs the file system operation</param>
	void PerformFileOperation(SmbFolderConfiguration folder, string shareRoot, Action operation);
}
