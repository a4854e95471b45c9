/*
 * Runs a file operation delegate under an identity chosen from a folder's SMB settings.
 * Impersonation is checked first. Network credentials are used only when the impersonation service
 * reports the share root as a UNC path. Otherwise the delegate runs directly under the process
 * identity. The void overload wraps its action so both overloads follow one path.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.Settings.Configurations;
using System.Runtime.Versioning;

namespace Gallerel.Agent.FileFolder.Services;

/// <summary>
/// Runs SMB file operations with the folder's configured credentials. It delegates to
/// <see cref="IWindowsImpersonationService"/> for impersonation or for UNC network credentials.
/// Otherwise it runs the operation as the service account.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class SmbWindowsService : ISmbWindowsService
{
    /// <summary>
    /// Does the actual impersonation and UNC credential work; this class only decides which of the
    /// two to call.
    /// </summary>
    private readonly IWindowsImpersonationService _impersonationService;
    private readonly ILogger<SmbWindowsService> _logger;

    public SmbWindowsService(
        IWindowsImpersonationService impersonationService,
        ILogger<SmbWindowsService> logger)
    {
        ArgumentNullException.ThrowIfNull(impersonationService);
        ArgumentNullException.ThrowIfNull(logger);

        _impersonationService = impersonationService;
        _logger = logger;
    }

    /// <inheritdoc />
    public T PerformFileOperation<T>(
        SmbFolderConfiguration folder,
        string shareRoot,
        Func<T> operation)
    {
        ArgumentNullException.ThrowIfNull(folder);
        ArgumentNullException.ThrowIfNull(operation);

        var credentialsRequested = folder.Impersonation.Enabled;
        var networkCredentialRequested = folder.NetworkCredential.Enabled && _impersonationService.IsUncPath(shareRoot);

        // Enabled network credentials on a non-UNC root only produce a debug log, not an error.
        if (folder.NetworkCredential.Enabled && !networkCredentialRequested)
        {
            _logger.LogDebug(
                "NetworkCredential is enabled for '{FolderName}' but '{ShareRoot}' is not a UNC path — credentials are not applicable and will be ignored.",
                folder.Name, shareRoot);
        }

        // Because this check comes first, a folder with both settings enabled never uses its
        // network credentials.
        if (credentialsRequested)
        {
            return _impersonationService.ExecuteImpersonated(folder.Impersonation, operation);
        }

        if (networkCredentialRequested)
        {
            return _impersonationService.ExecuteWithNetworkCredential(shareRoot, folder.NetworkCredential, operation);
        }

        // No custom credentials — run as the service account identity.
        return operation();
    }

    /// <inheritdoc />
    public void PerformFileOperation(
        SmbFolderConfiguration folder,
        string shareRoot,
        Action operation)
    {
        ArgumentNullException.ThrowIfNull(operation);

        // The null return only satisfies the generic signature and is discarded.
        PerformFileOperation<object?>(folder, shareRoot, () =>
        {
            operation();
            return null;
        });
    }
}
