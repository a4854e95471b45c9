/*
 * Extends the query manager with delete and restore for a narrower item type, running each through
 * a delete-capable data-access object and then firing an optional cache-invalidation callback so
 * cached reads can be refreshed.
 */
namespace Gallerel.Libraries.Core.Interfaces
{
    using System;
    using System.Collections.Generic;

    using Gallerel.Libraries.DAL.Base;
    using Gallerel.Libraries.Model.Config.Interfaces;
    using Gallerel.Libraries.Model.Queries.Interfaces;

    public abstract class QueriesDeleteBaseManager<T> : QueriesBaseManager<T> where T : ConfigActiveDeletedItem
    {
        /// <summary>
        /// Hides the base field with a more specific type; the constructor passes the same object
        /// to both, so the inherited Get and Count read through it too.
        /// </summary>
        internal new DynamicDataAccessDelete<T> dynamicContext;

        /// <summary>
        /// Callback type used to invalidate cache.
        /// </summary>
        public delegate void InvalidateCacheCallback();

        private InvalidateCacheCallback _invalidateCache;

        public QueriesDeleteBaseManager(string databaseConnectionString, string currentUser, DynamicDataAccessDelete<T> dynamicDataAccess)
            : base(databaseConnectionString, currentUser, dynamicDataAccess)
        {
            this.dynamicContext = dynamicDataAccess;
        }

        internal void SetInvalidateCache(InvalidateCacheCallback invalidateCache)
        {
            _invalidateCache = invalidateCache;
        }

        public Int32 Delete(List<IQueryWhere> queryWhere, Guid correlationId)
        {
            var affectedRows = this.dynamicContext.Delete(queryWhere, BaseManager.GetGuid(correlationId));
            // Runs only after the data call returns, so a throwing delete leaves the cache
            // untouched; with no callback set this does nothing.
            _invalidateCache?.Invoke();
            return affectedRows;
        }

        public Int32 Restore(List<IQueryWhere> queryWhere, Guid correlationId)
        {
            var affectedRows = this.dynamicContext.Restore(queryWhere, BaseManager.GetGuid(correlationId));
            _invalidateCache?.Invoke();
            return affectedRows;
        }
    }
}
