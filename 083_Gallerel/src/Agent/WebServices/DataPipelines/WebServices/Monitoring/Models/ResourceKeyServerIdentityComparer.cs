using System.Collections.Concurrent;
using System.Security.Cryptography;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Agent.WebServices.Settings;
using Gallerel.Agent.WebServices.DataPipelines.WebServices.Monitoring.Models;

namespace Gallerel.Agent.WebServices.DataPipelines.WebServices.Monitoring.Models;

/// <summary>
/// Identity comparer for <see cref="ResourceKey"/>: <c>CategoryType</c> +
/// <c>ApplicationName</c> are compared ordinally (case-sensitive); <c>Name</c> is
/// compared case-insensitively. The <c>Data</c> payload is not part of the identity.
/// </summary>
public sealed class ResourceKeyServerIdentityComparer : IEqualityComparer<ResourceKey>
{
    /// <summary>Shared singleton instance. The comparer carries no state.</summary>
    public static readonly ResourceKeyServerIdentityComparer Instance = new();

    /// <summary>
    /// Two nulls compare unequal, so a null key never matches anything, not even another null.
    /// Category and application must match exactly, while names differing only in case count as the
    /// same resource.
    /// </summary>
    public bool Equals(ResourceKey x, ResourceKey y)
        => x is not null && y is not null &&
            string.Equals(x.CategoryType, y.CategoryType, StringComparison.Ordinal) &&
            string.Equals(x.ApplicationName, y.ApplicationName, StringComparison.Ordinal) &&
            string.Equals(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Name is hashed case-insensitively so that keys equal under Equals always share a hash.
    /// Hashing Name with its default hash would split such keys across buckets.
    /// </summary>
    public int GetHashCode(ResourceKey obj)
        => HashCode.Combine(
            obj.CategoryType,
            obj.ApplicationName,
            StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Name));
}
