/*
 * Looks up and saves message types through the MessageTypes data layer, with a cache in front of
 * the single-type lookups. Entries by id and by name share the "MessageType_" prefix and a
 * five-minute lifetime. When one of them is freshly loaded, the other is filled too, so a lookup
 * by either id or name finds it afterwards. Writes go to the data layer, with Save and Restore
 * wrapped in the inherited policy. Afterwards they either pass the shared prefix to the cache's
 * Invalidate or rewrite the id and name entries directly. CreateIfNotExists combines the name
 * lookup, the restore of a deleted type, and retention defaults read from system parameters.
 */
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Redis;
using Gallerel.Libraries.Models.Generic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Core
{
    public class MessageTypeManager : BaseManager
    {
        /// <summary>
        /// Data-layer helper; every database read and write in this class goes through it.
        /// </summary>
        private readonly MessageTypes messageTypeContext;
        /// <summary>
        /// Used only by CreateIfNotExists to read the retention defaults.
        /// </summary>
        private readonly SystemParameterManager systemParameterManager;

        private const string cacheKeyPrefix = "MessageType_";
        /// <summary>
        /// Key templates: id 42 gives "MessageType_42" and name "Orders" gives
        /// "MessageType_Name_Orders". The encoding key adds "Encoding_". All three share the prefix
        /// that InvalidateCache passes to the cache.
        /// </summary>
        private const string cacheKeyId = cacheKeyPrefix + "{0}";
        private const string cacheKeyName = cacheKeyPrefix + "Name_{0}";
        private const string cacheKeyEncoding = cacheKeyPrefix + "Encoding_{0}";

        public MessageTypeManager(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
            messageTypeContext = new MessageTypes(connectionString, currentUser);
            systemParameterManager = new SystemParameterManager(connectionString, currentUser);
        }

        /// <summary>
        /// Differs from GetAllActive only in the flag, which is true here and false there. Neither
        /// call goes through the cache.
        /// </summary>
        public IList<MessageType> GetAll()
            => messageTypeContext.SelectAll(true);

        /// <summary>
        /// -1 for numberOfItems and page is passed straight to the data layer. ToList copies the
        /// result into a new list.
        /// </summary>
        public IList<MessageType> GetAll(
            int numberOfItems = -1,
            int page = -1,
            string filter = "",
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            string orderBy = "",
            string componentTypeCategory = null,
            int? componentTypeId = null)
            => messageTypeContext.SelectAll(
                true,
                numberOfItems,
                page,
                filter,
                customMetaDataFilters,
                orderBy,
                componentTypeCategory,
                componentTypeId
        ).ToList();

        public IList<MessageType> GetAllActive()
            => messageTypeContext.SelectAll(false);

        public IList<MessageType> GetAllActive(
            int numberOfItems = -1,
            int page = -1,
            string filter = "",
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            string orderBy = "",
            string componentTypeCategory = null,
            int? componentTypeId = null)
            => messageTypeContext.SelectAll(
                false,
                 numberOfItems,
                page,
                filter,
                customMetaDataFilters,
                orderBy,
                componentTypeCategory,
                componentTypeId
        ).ToList();

        public int CountAll(string filter = "",
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            string componentTypeCategory = null,
            int? componentTypeId = null)
            => messageTypeContext.CountAll(
                true,
                filter,
                customMetaDataFilters,
                componentTypeCategory,
                componentTypeId
            );

        public int CountAllActive(string filter = "",
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            string componentTypeCategory = null,
            int? componentTypeId = null)
            => messageTypeContext.CountAll(
                false,
                filter,
                customMetaDataFilters,
                componentTypeCategory,
                componentTypeId);

        // -----------------------------------------------

        public IList<MessageType> GetAllByMessageViewId(int messageViewId)
            => messageTypeContext.SelectByMessageViewId(messageViewId, true);

        /// <summary>
        /// Unlike the neighbouring methods, the include flag comes first here. This
        /// SelectByMessageViewId overload returns a count, not a list.
        /// </summary>
        public int CountByMessageViewId(bool includeDeleted, int messageViewId, string filter)
            => messageTypeContext.SelectByMessageViewId(
                 includeDeleted,
                 messageViewId,
                 filter
            );

        public IList<MessageType> GetAllActiveByMessageViewId(int messageViewId, int numberOfItems = -1, int page = -1, string filter = null, string orderBy = null)
        => messageTypeContext.SelectByMessageViewId(messageViewId, false, numberOfItems, page, filter, orderBy);

        // -----------------------------------------------

        public IList<MessageType> GetAllByServiceId(int serviceId)
            => messageTypeContext.SelectByServiceId(serviceId, true);

        public IList<MessageType> GetAllActiveByServiceId(int serviceId)
            => messageTypeContext.SelectByServiceId(serviceId, false);

        [Obsolete("Use GetById")]
        public MessageType GetByKey(int messageTypeId)
            => GetById(messageTypeId);

        public MessageType GetById(int messageTypeId)
        {
            // loaded is set only inside the loader, so it is true only when the cache invoked the
            // loader on a miss and the database was queried.
            var loaded = false;
            // The entry expires five minutes after it is added, counted from now.
            var result = _cache.GetOrAdd(
                string.Format(cacheKeyId, messageTypeId),
                () => { loaded = true; return messageTypeContext.SelectById(messageTypeId); },
                DateTimeOffset.Now.AddMinutes(5)
            );

            // When freshly loaded, also stores the result under its name so a later GetByName hits
            // the cache; skipped when the result is null.
            if (loaded)
                UpdateCache(result, cacheKeyName, result?.Name ?? string.Empty);
            return result;
        }

        public MessageType GetByName(string name)
        {
            var loaded = false;
            var result = _cache.GetOrAdd(
                string.Format(cacheKeyName, name),
                () => { loaded = true; return messageTypeContext.SelectByName(name); },
                DateTimeOffset.Now.AddMinutes(5)
                );

            // Mirrors GetById: after a fresh load by name, the id entry is written too, keyed by
            // the formatted MessageTypeId.
            if (loaded)
                UpdateCache(result, cacheKeyId, $"{result?.MessageTypeId}");
            return result;
        }

        /// <summary>
        /// Has its own key and a one-minute lifetime, so it is not refreshed by Save or
        /// UpdateCache. It loads the full type but caches only its encoding. An unknown id yields
        /// null.
        /// </summary>
        public MessageEncodingType? GetMessageEncodingType(int messageTypeId)
            => _cache.GetOrAdd(
                string.Format(cacheKeyEncoding, messageTypeId),
                () => messageTypeContext.SelectById(messageTypeId)?.MessageEncodingType,
                DateTimeOffset.Now.AddMinutes(1)
            );

        /// <summary>
        /// cacheKey is one of the key templates and id fills its placeholder. A null messageType
        /// leaves the cache unchanged.
        /// </summary>
        private void UpdateCache(MessageType messageType, string cacheKey, string id)
        {
            if (messageType != null)
            {
                // The old entry is removed before Add, so an existing value is replaced and gets a
                // fresh five-minute expiry.
                _cache.Remove(string.Format(cacheKey, id));
                _cache.Add(
                    string.Format(cacheKey, id),
                    messageType,
                    DateTimeOffset.Now.AddMinutes(5)
                );
            }
        }

        // --------------------------------------------------------

        /// <summary>
        /// Creates a new if not exists
        /// </summary>
        /// <param name="messageTypeName"></param>
        /// <param name="correlationId">Correlation Id for tracing the operation.</param>
        /// <returns></returns>
        public MessageType CreateIfNotExists(string messageTypeName, Guid correlationId)
        {
            // correlationId is replaced by GetGuid's result before Restore uses it.
            correlationId = GetGuid(correlationId);

            // The lookup goes through the cache and can return a deleted type, which is restored
            // rather than created again under the same name.
            var model = GetByName(messageTypeName);

            if (model != null)
            {
                if (model.IsDeleted)
                    this.Restore(model, correlationId);

                return model;
            }

            // Each default comes from its own system parameter. A missing parameter gives 14 and a
            // null value gives null, as traced in GetDefaultDaysKeepOrSystemParameterValue.
            int? daysToKeepEvents = GetDefaultDaysKeepOrSystemParameterValue(
                systemParameterManager.GetByKey(SystemParameterKeys.DaysToKeepMessageEventsDefault));

            int? daysToKeepBodiesAndContext = GetDefaultDaysKeepOrSystemParameterValue(
                systemParameterManager.GetByKey(SystemParameterKeys.DaysToKeepMessageDataDefault));

            if (!daysToKeepEvents.HasValue && daysToKeepBodiesAndContext.HasValue)
            {
                // bodies/context are never kept longer than events, so without an events
                // value the bodies/context default has to go as well
                daysToKeepBodiesAndContext = null;
            }

            // Caps bodies and context at the events value. Events 14 and bodies 30 give 14. Events
            // 30 and bodies null give 30. Events null leaves both null.
            if (!daysToKeepBodiesAndContext.HasValue ||
                (daysToKeepEvents.HasValue && daysToKeepBodiesAndContext > daysToKeepEvents))
            {
                daysToKeepBodiesAndContext = daysToKeepEvents;
            }

            // Bodies and context always get the same value here. Without a MessageTypeId, Save
            // takes the insert path and fills both cache keys.
            return this.Save(new MessageType
            {
                Name = messageTypeName,
                DaysToKeepEvents = daysToKeepEvents,
                DaysToKeepBodies = daysToKeepBodiesAndContext,
                DaysToKeepContext = daysToKeepBodiesAndContext
            }, GetGuid(correlationId));
        }

        private static int? GetDefaultDaysKeepOrSystemParameterValue(SystemParameter systemParameter)
        {
            const int DefaultDaysToKeep = 14;

            // Starting at 14 covers an unparsable or negative value, since no branch below assigns
            // one. "abc" or "-3" give 14, while "0" gives 0.
            int? valueToSet = DefaultDaysToKeep;

            if (systemParameter == null)
            {
                valueToSet = DefaultDaysToKeep;
            }
            else if (systemParameter.Value == null)
            {
                valueToSet = null;
            }
            else if (int.TryParse(systemParameter.Value, out int parsedValue) && parsedValue >= 0)
            {
                valueToSet = parsedValue;
            }

            return valueToSet;
        }

        public virtual void Delete(MessageType messageType, Guid correlationId)
        {
            messageTypeContext.Delete(
                messageType,
                GetGuid(correlationId));

            // The whole prefix is invalidated, because the id, name and encoding entries for the
            // deleted type would all be stale.
            InvalidateCache();
        }

        public virtual MessageType Save(MessageType messageType, Guid correlationId)
        {
            // MessageTypeId decides the path: present means update, absent means insert. The
            // custom values are compressed by the extension method before either call.
            if (messageType.MessageTypeId.HasValue)
            {
                messageType = policy.Execute(() => messageTypeContext.Update(messageType.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
                // Only updates invalidate first, because a rename would otherwise leave the old
                // name key pointing at this type.
                InvalidateCache();
            }
            else
            {
                messageType = policy.Execute(() => messageTypeContext.Insert(messageType.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
            }

            // Both keys are rewritten from the object the data layer returned, so the cache holds
            // its values rather than the caller's input.
            UpdateCache(messageType, cacheKeyId, $"{messageType.MessageTypeId}");
            UpdateCache(messageType, cacheKeyName, messageType.Name);

            return messageType;
        }

        /// <summary>
        /// Bulk-updates the retention days of the given message types and returns the ids reported back
        /// by the data layer.
        /// </summary>
        public List<int> SaveRetentions(int[] ids, int? daysToKeepEvents, int? daysToKeepContext, int? daysToKeepBodies, Guid correlationId)
        {
            var typesWithCustomizedNodes = messageTypeContext.UpdateRetentions(ids, daysToKeepEvents, daysToKeepContext, daysToKeepBodies, correlationId);
            // Retention changes can touch many ids at once, so every prefixed entry is invalidated
            // instead of updating entries one by one.
            InvalidateCache();
            return typesWithCustomizedNodes;
        }

        public void Restore(MessageType messageType, Guid correlationId)
        {
            policy.Execute(() => messageTypeContext.Restore(messageType, correlationId));

            if (messageType.MessageTypeId.HasValue)
            {
                // Reloads from the data layer, bypassing the cache, so the entries written next
                // reflect the state after the restore.
                var model = messageTypeContext.SelectById(messageType.MessageTypeId.Value);
                UpdateCache(model, cacheKeyId, $"{model.MessageTypeId}");
                UpdateCache(model, cacheKeyName, model.Name);
            }
        }

        /// <summary>
        /// Hard-deletes the supplied Message Types and returns the refusals reported by the data layer.
        /// </summary>
        public virtual List<HardDeleteRefusal> HardDelete(IEnumerable<int> messageTypeIds, Guid correlationId)
        {
            var refusals = messageTypeContext.HardDelete(messageTypeIds, GetGuid(correlationId));
            // Invalidation runs whether or not any refusals come back.
            InvalidateCache();
            return refusals;
        }

        /// <summary>
        /// Goes through GetByName, so the answer can come from a cached entry. A name held by a
        /// deleted type counts as taken whenever GetByName returns that type.
        /// </summary>
        public bool IsNameAvailable(string messageTypeName)
            => GetByName(messageTypeName) == null;

        // --------------------------------------------------------

        /// <summary>
        /// Batch-resolve Message Types (by Id).
        /// </summary>
        public List<MessageType> GetLightByMessageTypeIds(List<int> messageTypeIds, bool includeDeleted)
            => messageTypeContext.SelectLightByMessageTypeIds(messageTypeIds, includeDeleted);

        /// <summary>
        /// Returns the Message Types matching <paramref name="messageTypeNames"/>.
        /// </summary>
        public List<MessageType> PreviewMessageTypesForStylesheet(List<string> messageTypeNames, bool includeDeleted)
            => messageTypeContext.PreviewMessageTypesForStylesheet(messageTypeNames, includeDeleted);

        // --------------------------------------------------------

        public void InvalidateCache()
        {
            // Id, name and encoding keys all start with cacheKeyPrefix, so this one call targets
            // all of them together.
            _cache.Invalidate(cacheKeyPrefix);
        }
    }
}
