/*
 * Reads and writes comments on logged events, finding the target log database through
 * LogDatabasesManager and caching each event's comment list. Reads go through the shared cache for
 * 60 seconds. Insert and BulkInsert write through the base policy and then evict the keys of the
 * events they touched, so the next read reloads from the database.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Log;
using Gallerel.Libraries.Model.Log;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Core
{
  public class CommentManager : BaseManager
  {
    private readonly Comments commentContext;
    private readonly LogDatabasesManager logDatabasesManager;

    public CommentManager(string connectionString, string domainUser) : base(connectionString, domainUser)
    {
      this.commentContext = new Comments(connectionString, domainUser);
      this.logDatabasesManager = new LogDatabasesManager(connectionString, domainUser);
    }

    public List<Comment> SelectAllByEventId(Guid eventId, int logDatabaseId)
    {
      // The key combines logDatabaseId and eventId; Insert and BulkInsert rebuild the same format
      // to evict it.
      string cacheKey = $"CommentManager_SelectAllByEventId_{logDatabaseId}_{eventId}";

      // Expires 60 seconds after the first load; until then repeated calls return the cached list.
      return _cache.GetOrAdd(cacheKey,
            () => SelectAllByEventIdFromDatabase(eventId, logDatabaseId),
            DateTimeOffset.Now.AddSeconds(60));
    }

    private List<Comment> SelectAllByEventIdFromDatabase(Guid eventId, int logDatabaseId)
    {
      var logDatabase = logDatabasesManager.GetById(logDatabaseId);

      return commentContext.SelectAllByEventId(eventId, logDatabase.Server, logDatabase.Database);
    }

    public virtual Comment Insert(Comment comment, int logDatabaseId, Guid correlationId)
    {
      var logDatabase = logDatabasesManager.GetById(logDatabaseId);
      this.policy.Execute(() => commentContext.Insert(comment, logDatabase.Server, logDatabase.Database, correlationId));

      // Eviction runs after the write, so a read that cached the list while the insert was in
      // progress is also cleared.
      string cacheKey = $"CommentManager_SelectAllByEventId_{logDatabaseId}_{comment.EventId}";
      _cache.Remove(cacheKey);

      return comment;
    }

    public void BulkInsert(BulkComments bulkComments, Guid correlationId)
    {
      // Ensure we have the databases to insert into
      bulkComments.DatabaseEventIds = bulkComments.DatabaseEventIds.Where(item =>
      {
        // Items without a Database are looked up by LogDatabaseId, and items still lacking a
        // database or event ids are dropped. This also keeps the eviction loop below from
        // dereferencing a null Database or EventIds.
        if (item.Database == null)
        {
          item.Database = logDatabasesManager.GetById(item.LogDatabaseId);
        }

        if (item.Database == null || item.EventIds == null || item.EventIds.Count == 0)
        {
          return false;
        }

        return true;
      }).ToList();

      this.policy.Execute(() => commentContext.BulkInsert(bulkComments, correlationId));

      // Remove the cache(s)
      foreach (var dbEventId in bulkComments.DatabaseEventIds)
      {
        foreach (var eventId in dbEventId.EventIds)
        {
          this._cache.Remove($"CommentManager_SelectAllByEventId_{dbEventId.Database.LogDatabaseId}_{eventId}");
        }
      }
    }
  }
}
