/*
 * Per-entry cache settings that HybridCacheService converts to HybridCacheEntryOptions; Tags
 * starts as an empty list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Caching.Hybrid;

namespace Gallerel.Libraries.Agent.Abstractions;

public sealed class CacheEntryOptions
{
    public TimeSpan? Expiration { get; set; }
    public TimeSpan? LocalCacheExpiration { get; set; }
    public HybridCacheEntryFlags? Flags { get; set; }
    public IList<string> Tags { get; set; } = [];
}
