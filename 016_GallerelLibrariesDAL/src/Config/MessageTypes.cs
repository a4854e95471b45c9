/*
 * Reads and writes message type configuration through stored procedures, filling parameters with
 * Dapper's DynamicParameters. List and key lookups use multi-result reads that attach custom
 * metadata and tags to each row, while light and plain queries map only the row itself. Insert and
 * Update run the main row, custom fields, custom metadata, tags and stylesheet links inside one
 * ambient TransactionScope, so connections opened by the WithoutTransaction_ helpers share it and
 * everything commits or rolls back together. Insert reloads the stored row after commit, but
 * Update hands back the object it was given. Retention changes, max body size merges and hard
 * deletes work on batches passed as table-valued parameters.
 */
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using System.Data;
using System.Transactions;

namespace Gallerel.Libraries.DAL.Config
{
    public class MessageTypes : DataAccess
    {
        /// <summary>
        /// Read methods for full list selects (custom metadata readers plus tags), built on first
        /// use by GetDataToFetch and then reused by this instance.
        /// </summary>
        private List<QueryMultiSelectData<MessageType>> _dataToFetch;
        /// <summary>
        /// Read methods holding only the tags reader, used by SelectById, Insert and Update.
        /// </summary>
        private List<QueryMultiSelectData<MessageType>> _dataToFetch_tagsOnly;

        public MessageTypes(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
            // Intentionally left blank
        }

        /// <summary>
        /// Returns the first id the procedure yields; First throws if it yields no rows. The three
        /// day counts go in as defaults, and the procedure decides whether they are used.
        /// </summary>
        public int CreateIfNotExists(string name, int daysToKeepMessageEventsDefault, int daysToKeepMessageDataDefault, int daysToKeepMessageContextDefault, Guid correlationId)
        {
            DynamicParameters p = new();
            p.Add("@name", name);
            p.Add("@daysToKeepMessageEventsDefault", daysToKeepMessageEventsDefault);
            p.Add("@daysToKeepMessageDataDefault", daysToKeepMessageDataDefault);
            p.Add("@daysToKeepMessageContextDefault", daysToKeepMessageContextDefault);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            return QueryId(p, "cnfg_MessageTypes_CreateIfNotExists").First();
        }

        public List<MessageType> SelectAll(bool includeDeleted)
        {
            // Passes the same -1 and empty values as the long overload's defaults, so the result
            // equals calling that overload with only includeDeleted set.
            return SelectAll(includeDeleted, -1, -1, "", null);
        }

        /// <summary>
        /// Filters combine in one call; the key selector groups the extra result sets onto each
        /// MessageType by MessageTypeId, so a row with a null id throws on Value.
        /// </summary>
        public List<MessageType> SelectAll(bool includeDeleted, int numberOfItems = -1, int page = -1, string filter = "", List<CustomMetaDataFilter> customMetaDataFilters = null, string orderBy = "", string componentTypeCategory = null, int? componentTypeId = null, List<int> tagIds = null)
        {
            DynamicParameters p = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);
            CustomMetaDataFilterTableType.AddCustomMetaDataFilters(p, customMetaDataFilters, "customMetaDataFilters");

            // Apply ComponentType filters
            p.Add("@componentTypeCategory", componentTypeCategory);
            // Null category or id is sent as SQL NULL; the procedure decides how NULL affects the
            // filter.
            p.Add("@componentTypeId", componentTypeId);
            AddTagIdsFilter(p, tagIds);

            return QueryMultiSelect<MessageType>(p, "cnfg_MessageTypes_SelectAll", GetDataToFetch(), mt => mt.MessageTypeId.Value);
        }

        /// <summary>
        /// Sends the same filter parameters as SelectAll but no paging or ordering, so a count can
        /// sit beside a page of results; a filter added to one method has to be added to the other
        /// for the totals to match.
        /// </summary>
        public int CountAll(bool includeDeleted, string filter = "", List<CustomMetaDataFilter> customMetaDataFilters = null, string componentTypeCategory = null, int? componentTypeId = null, List<int> tagIds = null)
        {
            DynamicParameters p = new();
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@filter", filter);

            CustomMetaDataFilterTableType.AddCustomMetaDataFilters(p, customMetaDataFilters, "customMetaDataFilters");

            // Apply ComponentType filters
            p.Add("@componentTypeCategory", componentTypeCategory);
            p.Add("@componentTypeId", componentTypeId);
            AddTagIdsFilter(p, tagIds);

            return Count(p, "cnfg_MessageTypes_CountAll");
        }

        public List<MessageType> SelectByMessageViewId(int messageViewId, bool includeDeleted, int numberOfItems = -1, int page = -1, string filter = null, string orderBy = null)
        {
            DynamicParameters p = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);
            p.Add("@messageViewId", messageViewId);

            // Plain query: rows come back without custom metadata or tags.
            return Query(p, "cnfg_MessageTypes_SelectByMessageViewId").ToList();
        }

        /// <summary>
        /// Despite the name this returns a count, from the CountByMessageViewId procedure; it
        /// differs from the list overload only by parameter order and types.
        /// </summary>
        public int SelectByMessageViewId(bool includeDeleted, int messageViewId, string filter)
        {
            DynamicParameters p = GetDefaultCountParameters(includeDeleted, filter);

            p.Add("@messageViewId", messageViewId);

            return Count(p, "cnfg_MessageTypes_CountByMessageViewId");
        }

        public List<MessageType> SelectByServiceId(int serviceId, bool includeDeleted)
        {
            DynamicParameters p = new();
            p.Add("@serviceId", serviceId);
            p.Add("@includeDeleted", includeDeleted);

            // No paging or filter, so every matching row is returned.
            return Query(p, "cnfg_MessageTypes_SelectByServiceId").ToList();
        }

        public MessageType SelectById(int messageTypeId)
        {
            DynamicParameters p = new();
            p.Add("@messageTypeId", messageTypeId);

            // Returns null when no row matches; only tags are attached, not custom metadata or
            // stylesheets.
            return QueryMultiSelect<MessageType>(p, "cnfg_MessageTypes_SelectByKey", GetTagsOnlyDataToFetch(), mt => mt.MessageTypeId.Value).FirstOrDefault();
        }

        public MessageType SelectByName(string name)
        {
            DynamicParameters p = new();
            p.Add("@name", name);

            // Null when no row matches; if the procedure returns several, the first one wins.
            return Query(p, "cnfg_MessageTypes_SelectByName").FirstOrDefault();
        }

        public void Delete(MessageType messageType, Guid correlationId)
        {
            DynamicParameters p = new();
            // Only MessageTypeId is read from the object; the rest of it is ignored.
            p.Add("@messageTypeId", messageType.MessageTypeId);
            p.Add("@domainUser", currentUser);

            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_MessageTypes_Delete");
        }

        public void Restore(MessageType messageType, Guid correlationId)
        {
            DynamicParameters p = new();
            p.Add("@messageTypeId", messageType.MessageTypeId);
            p.Add("@domainUser", currentUser);

            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_MessageTypes_Restore");
        }

        /// <summary>
        /// Returns the refusals the procedure reports for ids it would not delete; the list is
        /// fully read before the connection is disposed.
        /// </summary>
        public virtual List<HardDeleteRefusal> HardDelete(
            IEnumerable<int> messageTypeIds,
            Guid correlationId)
        {
            DynamicParameters p = new();
            p.AddIdTable(messageTypeIds, "messageTypeIds");
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            using var conn = CreateConnection();
            return Query<HardDeleteRefusal>(p, "cnfg_MessageTypes_HardDelete", conn);
        }

        public MessageType Insert(MessageType messageType, Guid correlationId)
        {
            // Helpers are built with this instance's connection string and user so audit values
            // match.
            CustomFields cf = new(connectionString, currentUser);
            CustomMetaDatas cmd = new(connectionString, currentUser);
            Stylesheets s = new(connectionString, currentUser);

            // Passing false leaves out the active and deleted flags for a new row.
            var p = CreateDefaultInsertUpdateParameters(messageType, correlationId, false);

            MessageType messageTypeInsert;

            // Required joins an ambient transaction if one exists, otherwise starts one; every
            // write below commits or rolls back as a unit.
            using (TransactionScope ts = new(TransactionScopeOption.Required))
            {
                // Single throws when the procedure returns zero or several rows, which leaves the
                // scope incomplete and rolls it back.
                messageTypeInsert = QueryMultiSelect<MessageType>(p, "cnfg_MessageTypes_Insert", GetTagsOnlyDataToFetch(), mt => mt.MessageTypeId.Value).Single();

                // The generated id is written onto the caller's object because the helper calls
                // below key their rows by messageType.MessageTypeId.
                messageType.MessageTypeId = messageTypeInsert.MessageTypeId;

                // Null stands for the existing values, since a new row has none to compare
                // against.
                cf.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(messageType, null, correlationId);

                cmd.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(messageType, null, correlationId);

                WithoutTransaction_SetTagsForItem(messageType, correlationId);

                // Null Stylesheets leaves links alone; an empty list clears them. Links are
                // replaced by delete-then-insert, and entries without a StylesheetId are skipped.
                if (messageType.Stylesheets != null)
                {
                    s.DeleteMessageTypeInStylesheetByMessageTypeId(messageType.MessageTypeId.Value, correlationId);

                    foreach (var stylesheet in messageType.Stylesheets)
                    {
                        if (stylesheet.StylesheetId.HasValue)
                        {
                            s.InsertMessageTypeInStylesheet(stylesheet.StylesheetId.Value, messageType.MessageTypeId.Value, null, correlationId);
                        }
                    }
                }

                // Without Complete, disposing the scope rolls back all the writes above.
                ts.Complete();
            }

            // Reloaded after the scope closes, so the result shows the committed row with its
            // tags.
            MessageType messageTypeReturn = SelectById(messageTypeInsert.MessageTypeId.Value);

            // SelectById does not load stylesheets, so they are reattached only when the caller
            // supplied some.
            if (messageType.Stylesheets != null && messageType.Stylesheets.Count() > 0)
            {
                messageTypeReturn.Stylesheets = s.SelectAllForMessageTypeByKey(messageTypeInsert.MessageTypeId.Value, false).ToList();
            }

            return messageTypeReturn;
        }

        public MessageType Update(MessageType messageType, Guid correlationId)
        {
            CustomFields cf = new(connectionString, currentUser);
            CustomMetaDatas cmd = new(connectionString, currentUser);
            Stylesheets s = new(connectionString, currentUser);

            var p = CreateDefaultInsertUpdateParameters(messageType, correlationId);

            p.Add("@messageTypeId", messageType.MessageTypeId);

            // Reset tracked metrics
            p.Add("@resetMaxSeenSize", messageType.ResetMaxSeenSize);
            // Lets the caller clear the tracked maximum sizes in the same update.
            p.Add("@resetMaxSeenRecentSize", messageType.ResetMaxSeenRecentSize);

            using (TransactionScope ts = new(TransactionScopeOption.Required))
            {
                // Stored custom fields and metadata are read first: the deletes and the later
                // insert-or-update both compare the item against these lists, so this must stay
                // ahead of them.
                var existingCustomFields = cf.SelectByMessageTypeId(messageType.MessageTypeId.Value);

                var existingCustomMetaDatas = cmd.SelectByMessageTypeId(messageType.MessageTypeId.Value);

                cf.WithoutTransaction_DeleteCustomFieldsForIRepositoryItem(messageType, existingCustomFields, correlationId);

                cmd.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(messageType, existingCustomMetaDatas, correlationId);

                // The result is discarded, but Single still throws if the procedure returns no
                // row, rolling back the scope.
                QueryMultiSelect<MessageType>(p, "cnfg_MessageTypes_Update", GetTagsOnlyDataToFetch(), mt => mt.MessageTypeId.Value).Single();

                cf.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(messageType, existingCustomFields, correlationId);

                cmd.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(messageType, existingCustomMetaDatas, correlationId);

                WithoutTransaction_SetTagsForItem(messageType, correlationId);

                if (messageType.Stylesheets != null)
                {
                    s.DeleteMessageTypeInStylesheetByMessageTypeId(messageType.MessageTypeId.Value, correlationId);

                    foreach (var stylesheet in messageType.Stylesheets)
                    {
                        if (stylesheet.StylesheetId.HasValue)
                        {
                            s.InsertMessageTypeInStylesheet(stylesheet.StylesheetId.Value, messageType.MessageTypeId.Value, null, correlationId);
                        }
                    }
                }

                ts.Complete();
            }

            // Returns the caller's object, not a reload, so values set by the database are not
            // reflected.
            return messageType;
        }

        public void MergeMaxBodySize(List<MessageTypeMaxBodySize> maxBodySizes)
        {
            // Null or empty input returns at once, without a database call.
            if (maxBodySizes is not { Count: > 0 })
            {
                return;
            }

            var p = new DynamicParameters();
            var dt = MessageTypeMaxBodySizeTableType.Create(maxBodySizes);
            // The DataTable is sent as a table-valued parameter for the merge.
            p.Add("@data", dt, DbType.Object);

            Execute(p, "cnfg_MessageTypes_MergeMaxBodySize");
        }

        /// <summary>
        /// Null day values are sent as SQL NULL; returns the ids the procedure reports.
        /// </summary>
        public List<int> UpdateRetentions(int[] ids, int? daysToKeepEvents, int? daysToKeepContext, int? daysToKeepBodies, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.AddIdTable(ids, "messageTypeIds");
            p.Add("@daysToKeepEvents", daysToKeepEvents);
            p.Add("@daysToKeepContext", daysToKeepContext);
            p.Add("@daysToKeepBodies", daysToKeepBodies);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            return QueryId(p, "cnfg_MessageTypes_UpdateRetentions").ToList();
        }

        private DynamicParameters CreateDefaultInsertUpdateParameters(MessageType messageType, Guid correlationId, bool includeIsActiveAndDeleted = true)
        {
            var p = GetDefaultInsertUpdateParameters(messageType, correlationId, includeIsActiveAndDeleted);

            // Both branches add the parameter, so a missing value reaches the procedure as NULL
            // rather than being left out.
            if (messageType.DaysToKeepEvents.HasValue)
            {
                p.Add("@daysToKeepEvents", messageType.DaysToKeepEvents);
            }
            else
            {
                p.Add("@daysToKeepEvents", null);
            }
            if (messageType.DaysToKeepBodies.HasValue)
            {
                // DaysToKeepBodies is sent under the name @daysToKeepMessages.
                p.Add("@daysToKeepMessages", messageType.DaysToKeepBodies);
            }
            else
            {
                p.Add("@daysToKeepMessages", null);
            }

            if (messageType.DaysToKeepContext.HasValue)
            {
                p.Add("@daysToKeepContext", messageType.DaysToKeepContext);
            }
            else
            {
                p.Add("@daysToKeepContext", null);
            }

            p.Add("@componentTypeId", messageType.ComponentTypeId);

            // The encoding enum is sent as its integer value.
            p.Add("@messageEncodingType", (int)messageType.MessageEncodingType);

            return p;
        }

        public List<MessageType> SelectLightByMessageTypeIds(List<int> messageTypeIds, bool includeDeleted)
        {
            var p = new DynamicParameters();
            p.AddIdTable(messageTypeIds, "messageTypeIds");
            p.Add("@includeDeleted", includeDeleted);

            // Light query over an id table; returns rows without the extra result sets.
            return QueryLight<MessageType>(p, "cnfg_MessageTypes_SelectLightByMessageTypeIds");
        }

        public List<MessageType> PreviewMessageTypesForStylesheet(List<string> messageTypeNames, bool includeDeleted)
        {
            var p = new DynamicParameters();
            // Message types are matched by name through a string table, for previewing which ones
            // a stylesheet would cover.
            p.AddStringTable(messageTypeNames, "messageTypeNames");
            p.Add("@includeDeleted", includeDeleted);

            return QueryLight<MessageType>(p, "cnfg_MessageTypes_PreviewMessageTypesForStylesheet");
        }

        private List<MessageType> Query(DynamicParameters p, string procedureName)
        {
            using var conn = CreateConnection();
            // ToList reads every row before the using disposes the connection.
            return Dapper.SqlMapper.Query<MessageType>(conn, procedureName, p, commandType: CommandType.StoredProcedure).ToList();
        }

        private List<int> QueryId(DynamicParameters p, string procedureName)
        {
            using var conn = CreateConnection();
            // Materialized before the connection is disposed, so callers can call First or ToList
            // safely afterwards.
            return conn.Query<int>(procedureName, p, commandType: CommandType.StoredProcedure).ToList();
        }

        private List<QueryMultiSelectData<MessageType>> GetDataToFetch()
        {
            if (_dataToFetch == null)
            {
                // Custom metadata readers come first, then the tags reader is appended; the list
                // is built once and shared by later SelectAll calls.
                _dataToFetch = MakeReadMethods<MessageType, Gallerel.Libraries.Model.Config.CustomMetaData>(DefaultReadMethod_CustomMetaDataFilterResult<MessageType>);
                _dataToFetch.Add(MakeTagsReadMethod<MessageType>());

            }
            return _dataToFetch;
        }

        private List<QueryMultiSelectData<MessageType>> GetTagsOnlyDataToFetch()
        {
            if (_dataToFetch_tagsOnly == null)
            {
                // Holds only the tags reader, for calls that need tags but not custom metadata.
                _dataToFetch_tagsOnly =
                [
                    MakeTagsReadMethod<MessageType>()
                ];
            }
            return _dataToFetch_tagsOnly;
        }

        /// <summary>
        /// Virtual, like HardDelete, so a subclass can replace it.
        /// </summary>
        public virtual List<MessageType> SelectLightByArticleId(int articleId)
        {
            var p = new DynamicParameters();
            p.Add("@articleId", articleId);

            return QueryLight<MessageType>(p, "cnfg_MessageTypes_SelectLightByArticleId");
        }

        [Obsolete("Use SelectById", true)]
        public MessageType SelectByKey(int messageTypeId)
        {
            return SelectById(messageTypeId);
        }
    }
}
