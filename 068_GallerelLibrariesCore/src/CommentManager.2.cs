using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Log;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;

namespace Gallerel.Libraries.Core;

/// <summary>
///     Class CommentManager.
///     Implements the <see cref="BaseManager" />
/// </summary>
/// <seealso cref="BaseManager" />
public class CommentManager : BaseManager
{
    private readonly Comments commentContext;

    private readonly LogDatabasesManager logDatabasesManager;

    /// <summary>
    ///     Initializes a new instance of the <see cref="CommentManager" /> class.
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    /// <param name="domainUser">The domain user.</param>
    public CommentManager(string connectionString, string domainUser) : base(connectionString, domainUser)
    {
        commentContext = new Comments(connectionString, domainUser);
        logDatabasesManager = new LogDatabasesManager(connectionString, domainUser);
    }

    /// <summary>
    ///     Selects all by event identifier.
    /// </summary>
    /// <param name="eventId">The event id.</param>
    /// <param name="logDatabaseId">The log database identifier.</param>
    /// <returns>List&lt;Comment&gt;.</returns>
    public List<Comment> SelectAllByEventId(Guid eventId, int logDatabaseId)
    {
        // The key holds both the database id and the event id, because the same event id can
        // appear in different log databases.
        var cacheKey = $"CommentManager_SelectAllByEventId_{logDatabaseId}_{eventId}";

        // Results are cached for 60 seconds. Inserts through this manager remove the key, but
        // changes made elsewhere can stay unseen until it expires.
        return _cache.GetOrAdd(cacheKey, () =>
        {
            return SelectAllByEventIdFromDatabase(eventId, logDatabaseId);
        }, DateTimeOffset.Now.AddSeconds(60));
    }

    /// <summary>
    ///     Selects all by event identifier from database.
    /// </summary>
    /// <param name="eventId">The event id.</param>
    /// <param name="logDatabaseId">The log database identifier.</param>
    /// <returns>List&lt;Comment&gt;.</returns>
    private List<Comment> SelectAllByEventIdFromDatabase(Guid eventId, int logDatabaseId)
    {
        // Each log database lives on its own server and catalog, so comments are read from where
        // the event is stored.
        var database = logDatabasesManager.GetById(logDatabaseId);

        return commentContext.SelectAllByEventId(eventId, database.Server, database.Database);
    }

    /// <summary>
    ///     Creates the specified comment.
    /// </summary>
    /// <param name="comment">The comment.</param>
    /// <param name="logDatabaseId">The log database.</param>
    /// <param name="correlationId">The correlation id.</param>
    /// <returns>Comment.</returns>
    public virtual Comment Insert(Comment comment, int logDatabaseId, Guid correlationId)
    {
        // The database lookup runs outside the retry policy, so it is not retried.
        var database = logDatabasesManager.GetById(logDatabaseId);

        // The insert runs through the retry policy. A failed attempt that still reached the
        // database could be written twice.
        policy.Execute(() => { commentContext.Insert(comment, database.Server, database.Database, correlationId); });

        // The key must match the one built in SelectAllByEventId exactly, or reads keep returning
        // the cached list without the new comment.
        var cacheKey = $"CommentManager_SelectAllByEventId_{logDatabaseId}_{comment.EventId}";
        // The cache entry is removed only after a successful insert. If the policy gives up and
        // throws, the cache is left as it was.
        _cache.Remove(cacheKey);

        return comment;
    }

    /// <summary>
    ///     Inserts multiple comments in bulk.
    /// </summary>
    /// <param name="bulkComments">The bulk comments containing event IDs, database IDs, and comment content.</param>
    /// <param name="correlationId">The correlation ID for tracking.</param>
    public void BulkInsert(BulkComments bulkComments, Guid correlationId)
    {
        // Enrich database information if not already populated
        bulkComments.DatabaseEventIds = bulkComments.DatabaseEventIds
            .Where(item =>
            {
                // Populate Database object if not set
                if (item.Database == null)
                {
                    // A database id that cannot be resolved leaves Database null, and the filter
                    // below drops that entry.
                    item.Database = logDatabasesManager.GetById(item.LogDatabaseId);
                }

                // Filter out invalid entries
                return item.Database != null && item.EventIds != null && item.EventIds.Count > 0;
            })
            .ToList();

        // Execute bulk insert with retry policy
        policy.Execute(() => { commentContext.BulkInsert(bulkComments, correlationId); });

        // Invalidate cache for affected events
        foreach (var databaseInfo in bulkComments.DatabaseEventIds)
        {
            // Every remaining entry has a non-null database and at least one event id, because the
            // filter above guarantees it.
            foreach (var eventId in databaseInfo.EventIds)
            {
                // The id is taken from the resolved Database, not item.LogDatabaseId, so it must
                // match the key format used in SelectAllByEventId.
                _cache.Remove($"CommentManager_SelectAllByEventId_{databaseInfo.Database.LogDatabaseId}_{eventId}");
            }
        }
    }
}
