/*
 * Holds what the managers share: a connection string and current user, a LazyCache service over
 * the cache CacheManager returns for that connection string, and one retry pipeline built once by
 * the static constructor for all instances. Derived managers run their database calls through
 * policy, get correlation ids from GetGuid, and call DropRepositoryLists and EnsureTagsExist
 * around writes. The pipeline retries only the listed SqlException numbers and only outside an
 * ambient transaction, so code under a TransactionScope fails on the first such error.
 */
using System;
using System.Data.SqlTypes;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Common.Cache;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Polly;
using Polly.Retry;

namespace Gallerel.Libraries.Core.Interfaces;

/// <summary>
/// <para>Base logic class. This class is used to access the database. This class has a protected property to DAL classes.</para>
/// </summary>
public abstract class BaseManager
{
    /// <summary>
    /// Backoff for the single shared Polly pipeline.
    /// </summary>
    /// <remarks>
    /// <para>One delay per retry; the delays add up to 40 seconds.</para>
    /// </remarks>
    private static readonly TimeSpan[] RetryDelays = new[]
    {
        TimeSpan.FromSeconds(1), // 1
        TimeSpan.FromSeconds(1), // 2
        TimeSpan.FromSeconds(1), // 3
        TimeSpan.FromSeconds(1), // 4
        TimeSpan.FromSeconds(1), // 5
        TimeSpan.FromSeconds(2), // 6
        TimeSpan.FromSeconds(3), // 7
        TimeSpan.FromSeconds(5), // 8
        TimeSpan.FromSeconds(10), // 9
        TimeSpan.FromSeconds(15), // 10
    };

    /// <summary>
    /// Immutable shared policy — concurrent Execute calls are safe by design.
    /// </summary>
    /// <remarks>
    /// Retries the transient SQL errors listed in the predicate, unless inside an ambient transaction.
    /// </remarks>
    private static readonly ResiliencePipeline SharedPolicy;

    /// <summary>
    /// <para>Connection string.</para>
    /// </summary>
    protected readonly string _connectionString;
    /// <summary>
    /// <para>Current user.</para>
    /// </summary>
    protected readonly string _currentUser;
    /// <summary>
    /// <para>CachingService.</para>
    /// </summary>
    protected readonly LazyCache.IAppCache _cache;

    /// <summary>
    /// <para>Builds the single shared retry pipeline used by every <see cref="BaseManager" /> instance.</para>
    /// </summary>
    static BaseManager()
    {
        // Runs before the pipeline is built, once per process, since a static constructor runs
        // only once per type.
        Helpers.ResilienceValidationWarmup.EnsureInitialized();

        ResiliencePipelineBuilder builder = new();

        // Only SqlException is handled; any other exception, or one with an unlisted number,
        // reaches the caller at once. The ambient-transaction test runs each time an error is
        // seen. AttemptNumber counts retries from 0, so retry 1 waits RetryDelays[0] (1 s) and
        // retry 10 waits RetryDelays[9] (15 s). With MaxRetryAttempts set to the array length, the
        // index stays in range. A call can run up to 11 times with 40 s of waiting, so it must be
        // safe to repeat.
        builder.AddRetry(new RetryStrategyOptions
        {
            ShouldHandle = new PredicateBuilder()
            .Handle<SqlException>(e =>
                // No retries inside an ambient transaction.
                !Helpers.TransactionScopeFactory.IsInAmbientTransaction &&
                (
                    // network/transport
                    e.Number == 1205 ||      // chosen as deadlock victim
                    e.Number == -2 ||        // client command timeout
                    e.Number == 64 ||        // network name no longer available
                    e.Number == 233 ||       // no process on the other end of the pipe
                    e.Number == 10053 ||     // connection aborted
                    e.Number == 10054 ||     // connection reset
                    // Azure SQL Database
                    e.Number == 40197 ||     // service error processing the request
                    e.Number == 40501 ||     // service busy
                    e.Number == 40613        // database unavailable
                )
                )
                ,
            MaxRetryAttempts = RetryDelays.Length,
            DelayGenerator = args =>
                new ValueTask<TimeSpan?>(RetryDelays[args.AttemptNumber])
        });

        SharedPolicy = builder.Build();
    }

    /// <summary>
    /// <para>Protected property which always return the same shared <see cref="ResiliencePipeline" />.</para>
    /// <para>This avoids creating a new retry policy strategy for every call.</para>
    /// </summary>
    protected ResiliencePipeline policy => SharedPolicy;

    /// <summary>
    /// <para>Used to instantiate objects needed in this class DAL class and define Connection string and more.</para>
    /// <param name="connectionString">The name of connection string. Name of connection string in the web.config or app.config</param>
    /// <param name="currentUser">In AD this is the Active Directory username. In the new database version this is the Database user.</param>
    /// </summary>
    public BaseManager(string connectionString, string currentUser)
    {
        this._connectionString = connectionString;
        this._currentUser = currentUser;
        // A new LazyCache wrapper is made per manager instance, placed over the cache
        // CacheManager.Instance returns for this connection string.
        this._cache = new LazyCache.CachingService(CacheManager.Instance.GetCache(connectionString));
    }

    /// <summary>
    /// <para>Returns a sequential Guid.</para>
    /// </summary>
    protected static Guid GetGuid(Guid? correlationId = null)
    {
        // Only a null id gets a new sequential one. A caller's id is returned unchanged, so one
        // operation's calls keep the same correlation id.
        if (correlationId == null)
        {
            correlationId = SequentialGuid.NewSequentialGuid();
        }

        return (Guid)correlationId;
    }

    /// <summary>
    /// <para>Drops the named repository lists from the cache, through the shared
    /// <see cref="RepositoryListCaches"/>.</para>
    /// </summary>
    protected void DropRepositoryLists(RepositoryLists lists)
    {
        // The drop itself is done by RepositoryListCaches; this method only supplies this
        // manager's cache.
        RepositoryListCaches.Drop(this._cache, lists);
    }

    /// <summary>
    /// <para>Ensures a tagged item's tags exist before a write.</para>
    /// <para>A null item or an empty tag list does nothing.</para>
    /// </summary>
    /// <param name="item">The tagged item the surrounding save/copy writes.</param>
    /// <param name="correlationId">The surrounding operation's correlation id.</param>
    protected void EnsureTagsExist(ITaggable? item, Guid correlationId)
    {
        // Returns before creating a TagManager, so untagged items cost no database work.
        if (item == null || item.Tags == null || item.Tags.Count == 0)
        {
            return;
        }

        // A TagManager is made per call with this manager's connection string and user, and
        // receives the caller's correlation id so the tag writes share it.
        new TagManager(this._connectionString, this._currentUser).EnsureTagsExist(item.Tags, correlationId);
    }

    /// <summary>
    /// Reads a comma-separated id list from a query value, e.g. "3,x, 5" gives [3, 5]; no ids gives
    /// null, which the data layer treats as no filter.
    /// </summary>
    protected static System.Collections.Generic.List<int> ParseIdList(string ids)
    {
        var list = new System.Collections.Generic.List<int>();
        foreach (var token in (ids ?? string.Empty).Split(','))
        {
            if (int.TryParse(token.Trim(), out var id))
                list.Add(id);
        }
        return list.Count > 0 ? list : null;
    }
}
