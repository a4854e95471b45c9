/*
 * Runs caller-supplied work against an NFS connection group: ExecuteGroupOperation decides whether
 * to wrap the call in Windows impersonation, then ExecuteNfsOperation takes a process-wide lock,
 * creates a client from the factory, connects it to the group, runs the delegate and disconnects.
 * The static lock is the only state shared across instances, so every NFS call here runs one at a
 * time.
 */
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.DataPipelines.Nfs.Models;
using Gallerel.Agent.FileFolder.Settings.Configurations;

namespace Gallerel.Agent.FileFolder.Services;

/// <summary>
/// High-level orchestration for all NFS operations. Centralises the cross-cutting
/// concerns of impersonation, serialized access and connect/disconnect
/// so callers stay simple.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class NfsService : INfsService
{
    // Serializes NFS operations across all instances.
    private static readonly Lock NfsLock = new();
    private readonly INfsClientFactory _nfsClientFactory;
    private readonly IWindowsImpersonationService _impersonationService;
    private readonly ILogger<NfsService> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="NfsService"/> class.
    /// </summary>
    /// <param name="nfsClientFactory">Factory for creating NFS protocol clients.</param>
    /// <param name="impersonationService">Windows impersonation abstraction.</param>
    /// <param name="logger">Optional logger.</param>
    public NfsService(
        INfsClientFactory nfsClientFactory,
        IWindowsImpersonationService impersonationService,
        ILogger<NfsService>? logger = null)
    {
        ArgumentNullException.ThrowIfNull(nfsClientFactory);
        ArgumentNullException.ThrowIfNull(impersonationService);

        _nfsClientFactory = nfsClientFactory;
        _impersonationService = impersonationService;
        // Falling back to the no-op logger lets the disconnect warning be logged without null
        // checks.
        _logger = logger ?? NullLogger<NfsService>.Instance;
    }

    /// <inheritdoc />
    public T ExecuteGroupOperation<T>(NfsConnectionGroup group, Func<INfsClient, T> operation)
    {
        ArgumentNullException.ThrowIfNull(group);
        ArgumentNullException.ThrowIfNull(operation);

        // If impersonation is configured, wrap everything in impersonation
        if (group.ImpersonationEnabled
            && !string.IsNullOrWhiteSpace(group.ImpersonationDomainUser)
            && !string.IsNullOrWhiteSpace(group.ImpersonationPassword))
        {
            // Impersonation applies only when it is enabled and both user and password are
            // non-blank; otherwise the work runs silently under the current identity.
            Impersonation ctx = new()
            {
                Enabled = true,
                DomainUser = group.ImpersonationDomainUser,
                Password = group.ImpersonationPassword
            };

            // The lock, connect and disconnect all run inside the impersonated scope, so the
            // connection is opened under that identity.
            return _impersonationService.ExecuteImpersonated(ctx, () =>
            {
                return ExecuteNfsOperation(group, operation);
            });
        }

        return ExecuteNfsOperation(group, operation);
    }

    private T ExecuteNfsOperation<T>(NfsConnectionGroup group, Func<INfsClient, T> operation)
    {
        // The lock is held across connect, operation and disconnect, so a slow operation blocks
        // every other caller.
        using (NfsLock.EnterScope())
        {
            INfsClient client = _nfsClientFactory.Create();
            bool connected = false;

            try
            {
                client.Connect(group);
                // Set only after Connect returns, so a failed Connect skips Disconnect.
                connected = true;
                // The client is disconnected once this returns, so the delegate should not keep
                // it.
                return operation(client);
            }
            finally
            {
                if (connected)
                {
                    try
                    {
                        client.Disconnect();
                    }
                    catch (Exception ex)
                    {
                        // Disconnect errors are logged, not thrown, so they never replace the
                        // operation's result or exception.
                        _logger.LogWarning(ex, "Error during NFS disconnect for host {Host}", group.Host);
                    }
                }
            }
        }
    }
}
