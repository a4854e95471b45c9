using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Threading;

using Gallerel.Agent.NonEvents.Models.Settings;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Thread-safe holder of the <see cref="ICredentials"/> an impersonated Log API client is built with, keyed by the client's name.
/// Each <see cref="Hold"/> is counted; the entry is removed when its last hold is released.
/// </summary>
public sealed class ImpersonationCredentialRegistry
{
    /// <summary>
    /// Each entry keeps the credentials of the first hold and the number of holds still open under
    /// that name.
    /// </summary>
    private readonly Dictionary<string, (ICredentials Credentials, int HoldCount)> _entries = new();
    private readonly Lock _gate = new();

    /// <summary>
    /// Number of client names currently held.
    /// </summary>
    public int Count
    {
        get
        {
            using (_gate.EnterScope())
            {
                return _entries.Count;
            }
        }
    }

    /// <summary>
    /// Places a counted hold of <paramref name="credentials"/> under <paramref name="clientName"/>. When a hold of that name already exists,
    /// its credentials are kept and only the count grows. The hold is released by exactly one <c>Dispose</c>; a second is a no-op, and only
    /// the last release removes the entry.
    /// </summary>
    public IDisposable Hold(string clientName, ICredentials credentials)
    {
        using (_gate.EnterScope())
        {
            // A later hold with different credentials does not replace the stored ones; the first
            // hold's credentials win until the entry is removed.
            _entries[clientName] = _entries.TryGetValue(clientName, out var current)
                ? (current.Credentials, current.HoldCount + 1)
                : (credentials, 1);
        }

        return new Holder(this, clientName);
    }

    /// <summary>
    /// Resolves the <see cref="ICredentials"/> held under <paramref name="clientName"/>, or <see langword="false"/> when no hold of that name is current.
    /// </summary>
    public bool TryGet(string clientName, [NotNullWhen(true)] out ICredentials? credentials)
    {
        using (_gate.EnterScope())
        {
            // Returns false both for an unknown name and once the last hold has been released.
            credentials = _entries.TryGetValue(clientName, out var current) ? current.Credentials : null;
            return credentials is not null;
        }
    }

    private void Release(string clientName)
    {
        using (_gate.EnterScope())
        {
            // Each Holder calls this at most once and only after its Hold added a count, so the
            // entry is present here.
            var current = _entries[clientName];
            // The last release removes the entry, so a later Hold under the same name may store
            // new credentials.
            if (current.HoldCount == 1)
            {
                _entries.Remove(clientName);
            }
            else
            {
                _entries[clientName] = (current.Credentials, current.HoldCount - 1);
            }
        }
    }

    private sealed class Holder(ImpersonationCredentialRegistry registry, string clientName) : IDisposable
    {
        private int _released;

        public void Dispose()
        {
            // Interlocked so the hold is released by exactly one Dispose on any thread, and a second is a no-op.
            if (Interlocked.Exchange(ref _released, 1) == 0)
            {
                registry.Release(clientName);
            }
        }
    }
}
