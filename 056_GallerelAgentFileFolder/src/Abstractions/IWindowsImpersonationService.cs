using Gallerel.Agent.FileFolder.Settings.Configurations;

namespace Gallerel.Agent.FileFolder.Abstractions;

/// <summary>
/// Interface for Windows impersonation services that support LOGON32_LOGON_NEW_CREDENTIALS.
/// Enables in-process impersonation without WindowsIdentity.
/// </summary>
public interface IWindowsImpersonationService
{
    /// <summary>
    /// Executes an action within the context of <see cref="WindowsImpersonationContext"/>.
    /// </summary>
    /// <param name="impersonation">User impersonation configuration credentials.</param>
    /// <param name="action">Action to execute within the impersonation context.</param>
    /// <returns>The result of executing the action.</returns>
    T ExecuteImpersonated<T>(Impersonation impersonation, Func<T> action);
    
    /// <summary>
    /// Executes an action with NetworkCredential for UNC path access.
    /// Supports NetBIOS, UPN, and DNS domain formats.
    /// </summary>
    /// <param name="uncPath">SMB/CIFS UNC target, e.g., \\server\share.</param>
    /// <param name="credential">Credential to use for the specified location.</param>
    /// <param name="action">Action to execute using the credential.</param>
    /// <returns>The result of executing the action.</returns>
    T ExecuteWithNetworkCredential<T>(string uncPath, Impersonation credential, Func<T> action);
    
    /// <summary>
    /// Determines whether the path is a UNC SMB/CIFS share path (\\server\share).
    /// </summary>
    /// <param name="path">Path to check.</param>
    /// <returns>True if path is a UNC share path; otherwise, false.</returns>
    bool IsUncPath(string path);
}
