/*
 * Reads and writes message types through the MessageTypes data context, with a short-lived cache
 * for lookups by id, by name and of the encoding type. GetById and GetByName each store the loaded
 * object under the other key too, so either lookup can hit an entry the other filled. Writes clear
 * or refresh those entries and drop the integration repository lists. CreateIfNotExists registers
 * an unknown name with retention days resolved by GetRetentionDefaults.
 */
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Core
{
    public class MessageTypeManager : Interfaces.BaseManager
    {
        /// <summary>
        /// All three key formats share this prefix, which is the value InvalidateCache passes on.
        /// For example, id 42 gives "MessageType_42" and name "Order" gives
        /// "MessageType_Name_Order".
        /// </summary>
        private const string cacheKeyPrefix = "MessageType_";
        private const string cacheKeyId = cacheKeyPrefix + "{0}";
        private const string cacheKeyName = cacheKeyPrefix + "Name_{0}";
        private const string cacheKeyEncoding = cacheKeyPrefix + "Encoding_{0}";

        private readonly MessageTypes messageTypeContext;
        private readonly SystemParameterManager systemParameterManager;

        public MessageTypeManager(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
            this.messageTypeContext = new MessageTypes(connectionString, currentUser);
            this.systemParameterManager = new SystemParameterManager(connectionString, currentUser);
        }

        public IList<MessageType> GetAll()
        {
            // The only difference from GetAllActive is the true passed here, where the Active
            // variants pass false.
            var messageTypes = this.messageTypeContext.SelectAll(true);

            return messageTypes;
        }

        public IList<MessageType> GetAll(
            int numberOfItems = -1,
            int page = -1,
            string filter = "",
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            string orderBy = "",
            string componentTypeCategory = null,
            int? componentTypeId = null,
            List<int> tagIds = null)
        {
            // Paging and filter values go to the data context unchanged. The list it returns is
            // copied with ToList.
            return this.messageTypeContext.SelectAll(true, numberOfItems, page, filter, customMetaDataFilters, orderBy, componentTypeCategory, componentTypeId, tagIds).ToList();
        }

        public IList<MessageType> GetAllActive()
        {
            var messageTypes = this.messageTypeContext.SelectAll(false);

            return messageTypes;
        }

        public IList<MessageType> GetAllActive(
            int numberOfItems = -1,
            int page = -1,
            string filter = "",
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            string orderBy = "",
            string componentTypeCategory = null,
            int? componentTypeId = null,
            List<int> tagIds = null)
        {
            return this.messageTypeContext.SelectAll(false, numberOfItems, page, filter, customMetaDataFilters, orderBy, componentTypeCategory, componentTypeId, tagIds).ToList();
        }

        public int CountAll(
            string filter = "",
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            string componentTypeCategory = null,
            int? componentTypeId = null,
            List<int> tagIds = null)
        {
            var messageTypes = this.messageTypeContext.CountAll(true, filter, customMetaDataFilters, componentTypeCategory, componentTypeId, tagIds);

            return messageTypes;
        }

        public int CountAllActive(
            string filter = "",
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            string componentTypeCategory = null,
            int? componentTypeId = null,
            List<int> tagIds = null)
        {
            var messageTypes = this.messageTypeContext.CountAll(false, filter, customMetaDataFilters, componentTypeCategory, componentTypeId, tagIds);

            return messageTypes;
        }

        public IList<MessageType> GetAllByMessageViewId(int messageViewId)
        {
            var messageTypes = this.messageTypeContext.SelectByMessageViewId(messageViewId, true, -1, -1, null, null);

            return messageTypes;
        }

        public int CountByMessageViewId(bool includeDeleted, int messageViewId, string filter)
        {
            // This SelectByMessageViewId overload takes includeDeleted first and returns a count,
            // not a list.
            var count = this.messageTypeContext.SelectByMessageViewId(includeDeleted, messageViewId, filter);
            return count;
        }

        public IList<MessageType> GetAllActiveByMessageViewId(int messageViewId, int numberOfItems = -1, int page = -1, string filter = null, string orderBy = null)
        {
            return this.messageTypeContext.SelectByMessageViewId(messageViewId, false, numberOfItems, page, filter, orderBy);
        }

        public IList<MessageType> GetAllByServiceId(int serviceId)
        {
            var messageTypes = this.messageTypeContext.SelectByServiceId(serviceId, true);

            return messageTypes;
        }

        public IList<MessageType> GetAllActiveByServiceId(int serviceId)
        {
            var messageTypes = this.messageTypeContext.SelectByServiceId(serviceId, false);

            return messageTypes;
        }

        [Obsolete("Use GetById")]
        public MessageType GetByKey(int messageTypeId)
        {
            return this.GetById(messageTypeId);
        }

        public MessageType GetById(int messageTypeId)
        {
            // The loader runs only when no entry exists under the id key. The entry expires five
            // minutes after it is added, however often it is read.
            var loaded = false;
            var cachedItem = this._cache.GetOrAdd(string.Format(cacheKeyId, messageTypeId), () =>
            {
                loaded = true;
                return this.messageTypeContext.SelectById(messageTypeId);
            }, DateTimeOffset.Now.AddMinutes(5));

            // When freshly loaded, also caches the object under its name, so a later GetByName
            // returns this same instance. UpdateCache does nothing when no type was found.
            if (loaded)
            {
                UpdateCache(cachedItem, cacheKeyName, cachedItem?.Name ?? "");
            }

            return cachedItem;
        }

        public virtual MessageType GetByName(string name)
        {
            var loaded = false;
            var cachedItem = this._cache.GetOrAdd(string.Format(cacheKeyName, name), () =>
            {
                loaded = true;
                return this.messageTypeContext.SelectByName(name);
            }, DateTimeOffset.Now.AddMinutes(5));

            // Mirrors GetById: the object freshly loaded by name is also cached under its id.
            if (loaded)
            {
                UpdateCache(cachedItem, cacheKeyId, $"{cachedItem?.MessageTypeId}");
            }

            return cachedItem;
        }

        /// <summary>
        /// Gets the message encoding type.
        /// </summary>
        /// <param name="messageTypeId">The message type identifier.</param>
        /// <returns></returns>
        public MessageEncodingType? GetMessageEncodingType(int messageTypeId)
        {
            // Uses its own key and a one-minute lifetime, and returns null when the type is
            // missing. UpdateCache never writes this key, so it is only cleared by InvalidateCache
            // or by expiry.
            return this._cache.GetOrAdd(string.Format(cacheKeyEncoding, messageTypeId), () =>
            {
                return this.messageTypeContext.SelectById(messageTypeId)?.MessageEncodingType;
            }, DateTimeOffset.Now.AddMinutes(1));
        }

        /// <summary>
        /// Removes and re-adds the entry, so the stored object is replaced and its five-minute
        /// lifetime restarts. A null type leaves the cache unchanged. The id is formatted into the
        /// given key; for example, cacheKeyName with "Order" gives "MessageType_Name_Order".
        /// </summary>
        private void UpdateCache(MessageType messageType, string cacheKey, string id)
        {
            if (messageType != null)
            {
                _cache.Remove(string.Format(cacheKey, id));

                _cache.Add(string.Format(cacheKey, id), messageType, DateTimeOffset.Now.AddMinutes(5));
            }
        }

        public virtual MessageType CreateIfNotExists(string messageTypeName, Guid correlationId)
        {
            // Goes through the cache, so the answer can come from an entry up to five minutes old.
            // CreateIfNotExistsUncached reads the database instead.
            var messageType = this.GetByName(messageTypeName);

            return this.CreateIfNotExists(messageType, messageTypeName, correlationId);
        }

        public virtual MessageType CreateIfNotExistsUncached(string messageTypeName, Guid correlationId)
        {
            // Reads straight from the data context and refreshes both cache entries with what it
            // found before taking the shared create path.
            var messageType = this.messageTypeContext.SelectByName(messageTypeName);

            UpdateCache(messageType, cacheKeyName, messageTypeName);
            UpdateCache(messageType, cacheKeyId, $"{messageType?.MessageTypeId}");

            return CreateIfNotExists(messageType, messageTypeName, correlationId);
        }

        public virtual bool ExistsUncached(int messageTypeId)
        {
            // Passing true includes deleted rows, so a soft-deleted type still counts as existing.
            var rows = this.messageTypeContext.SelectLightByMessageTypeIds(new List<int> { messageTypeId }, true);

            return rows.Count > 0;
        }

        private MessageType CreateIfNotExists(MessageType messageType, string messageTypeName, Guid correlationId)
        {
            correlationId = GetGuid(correlationId);

            // An existing type is returned as found. If it is marked deleted it is restored first,
            // which re-reads the row into the cache, but the object returned is still the one
            // passed in.
            if (messageType != null)
            {
                if (messageType.IsDeleted)
                {
                    Restore(messageType, correlationId);
                }

                return messageType;
            }

            // Auto discovery, save with what SystemParameter is set to...

            var defaults = GetRetentionDefaults(systemParameterManager.GetByKey(SystemParameterKeys.DaysToKeepMessageEventsDefault), systemParameterManager.GetByKey(SystemParameterKeys.DaysToKeepMessageDataDefault), systemParameterManager.GetByKey(SystemParameterKeys.DaysToKeepMessageContextDefault));

            // The new type gets the three resolved retention values. Save takes its insert path
            // when MessageTypeId is null.
            return this.Save(new MessageType
            {
                Name = messageTypeName,
                DaysToKeepEvents = defaults.daysToKeepEvents,
                DaysToKeepBodies = defaults.daysToKeepBodies,
                DaysToKeepContext = defaults.daysToKeepContext
            }, GetGuid(correlationId));
        }

        /// <summary>
        /// Resolves the per-MessageType retention defaults from system parameters, applying the
        /// hierarchy rule that body and context retention cannot exceed events retention. A
        /// parameter set to blank means retention is disabled for that scope; a missing parameter
        /// keeps the built-in 14-day events default.
        /// </summary>
        public static (int? daysToKeepEvents, int? daysToKeepBodies, int? daysToKeepContext) GetRetentionDefaults(
            SystemParameter eventsDefault,
            SystemParameter dataDefault,
            SystemParameter contextDefault)
        {
            // Events retention is resolved first because it caps the bodies and context values.
            var daysToKeepEvents = GetDefaultDaysKeepOrSystemParameterValue(eventsDefault);
            // Example: the events parameter is missing (14) and the data parameter is "30", so
            // bodies become 14. A data parameter whose Value is null gives null, which the cap
            // turns into the events value.
            var daysToKeepBodies = LimitToDaysToKeepEvents(GetDefaultDaysKeepOrSystemParameterValue(dataDefault), daysToKeepEvents);

            // When the context parameter is missing, context follows the bodies value rather than
            // the built-in default. When it exists, it is capped by events in the same way as
            // bodies.
            var daysToKeepContext = contextDefault == null
                ? daysToKeepBodies
                : LimitToDaysToKeepEvents(GetDefaultDaysKeepOrSystemParameterValue(contextDefault), daysToKeepEvents);

            return (daysToKeepEvents, daysToKeepBodies, daysToKeepContext);
        }

        private static int? LimitToDaysToKeepEvents(int? days, int? daysToKeepEvents)
        {
            // A null events retention forces null onto bodies and context as well, whatever their
            // own parameters say.
            if (daysToKeepEvents == null)
            {
                return null;
            }

            // Example with events 14: days 7 gives 7, days 30 gives 14, and days null gives 14.
            return days == null || days > daysToKeepEvents ? daysToKeepEvents : days;
        }

        private static int? GetDefaultDaysKeepOrSystemParameterValue(SystemParameter systemParameter)
        {
            // Results: a missing parameter gives 14, and a parameter whose Value is null gives
            // null. A value that parses to 0 or more is used as is, so "0" gives 0. Text that does
            // not parse, or a negative number such as "-3", leaves 14.
            int? value = 14;

            if (systemParameter == null)
            {
                value = 14;
            }
            else if (systemParameter.Value == null)
            {
                value = null;
            }
            else
            {
                if (int.TryParse(systemParameter.Value, out int result))
                {
                    if (result >= 0)
                    {
                        value = result;
                    }
                }
            }

            return value;
        }

        public virtual void Delete(MessageType messageType, Guid correlationId)
        {
            // Afterwards every cached entry, encoding included, is cleared and the integration
            // repository lists are dropped.
            this.messageTypeContext.Delete(messageType, GetGuid(correlationId));

            InvalidateCache();
            DropRepositoryLists(RepositoryLists.Integrations); // Drop All Integration configuration..
        }

        public virtual MessageType Save(MessageType messageType, Guid correlationId)
        {
            EnsureTagsExist(messageType, GetGuid(correlationId));

            // A type with an id is updated and one without is inserted. Both calls run through the
            // base class policy, persist the result of CompressNewCustomValuesFileBase64, and
            // replace messageType with the object the data context returns.
            if (messageType.MessageTypeId != null)
            {
                messageType = policy.Execute(() =>
                {
                    return this.messageTypeContext.Update((MessageType)messageType.CompressNewCustomValuesFileBase64(), GetGuid(correlationId));
                });

                // Only the update path clears the whole cache. This removes an entry left under a
                // previous name after a rename, and the encoding entry that UpdateCache never
                // refreshes.
                InvalidateCache();
            }
            else
            {
                messageType = policy.Execute(() =>
                {
                    return this.messageTypeContext.Insert((MessageType)messageType.CompressNewCustomValuesFileBase64(), GetGuid(correlationId));
                });
            }

            // Caches the returned object under both its id and its name, so the next GetById or
            // GetByName skips the database.
            UpdateCache(messageType, cacheKeyId, $"{messageType.MessageTypeId}");
            UpdateCache(messageType, cacheKeyName, messageType.Name);

            DropRepositoryLists(RepositoryLists.Integrations); // Drop All Integration configuration..

            return messageType;
        }

        public List<int> SaveRetentions(int[] ids, int? daysToKeepEvents, int? daysToKeepContext, int? daysToKeepBodies, Guid correlationId)
        {
            // Cached types carry their retention values, so the whole cache is cleared after the
            // bulk update. The returned list comes from the data context unchanged.
            var updated = this.messageTypeContext.UpdateRetentions(ids, daysToKeepEvents, daysToKeepContext, daysToKeepBodies, correlationId);

            InvalidateCache();

            return updated;
        }

        public void Restore(MessageType messageType, Guid correlationId)
        {
            policy.Execute(() =>
            {
                this.messageTypeContext.Restore(messageType, correlationId);
            });

            if (messageType.MessageTypeId != null)
            {
                // The row is read again after restoring so the cache holds the stored, undeleted
                // state rather than the caller's object. A type without an id skips the re-read
                // and leaves the cache as it was.
                var fresh = this.messageTypeContext.SelectById(messageType.MessageTypeId.Value);

                UpdateCache(fresh, cacheKeyId, $"{fresh.MessageTypeId}");
                UpdateCache(fresh, cacheKeyName, fresh.Name);
            }

            DropRepositoryLists(RepositoryLists.Integrations); // Drop All Integration configuration..
        }

        public virtual List<HardDeleteRefusal> HardDelete(IEnumerable<int> messageTypeIds, Guid correlationId)
        {
            // Returns the data context's refusals. The cache and integration lists are cleared
            // even when some ids were refused.
            var refusals = this.messageTypeContext.HardDelete(messageTypeIds, GetGuid(correlationId));

            InvalidateCache();
            DropRepositoryLists(RepositoryLists.Integrations);

            return refusals;
        }

        public bool IsNameAvailable(string messageTypeName)
        {
            // True when GetByName finds nothing. Because the lookup goes through the cache, the
            // answer can be up to five minutes old.
            return this.GetByName(messageTypeName) == null;
        }

        public List<MessageType> GetLightByMessageTypeIds(List<int> messageTypeIds, bool includeDeleted = false)
        {
            return this.messageTypeContext.SelectLightByMessageTypeIds(messageTypeIds, includeDeleted);
        }

        public List<MessageType> PreviewMessageTypesForStylesheet(List<string> messageTypeNames, bool includeDeleted)
        {
            return this.messageTypeContext.PreviewMessageTypesForStylesheet(messageTypeNames, includeDeleted);
        }

        public void InvalidateCache()
        {
            // Passes the prefix shared by the id, name and encoding key formats.
            this._cache.Invalidate(cacheKeyPrefix);
        }
    }
}
