/*
 * Reads and writes C4 diagrams through Dapper stored-procedure calls: listing, counting, single
 * reads, insert, update, promote and delete of diagram headers, plus connector CRUD and Label Tag
 * cross-references. The list calls share one core that runs the paged select and then, on the same
 * connection, attaches tags to each returned diagram. When custom-metadata filters are given, it
 * also attaches that diagram's metadata values. Single-diagram reads and writes expect a
 * multi-result grid: the header first, then boundaries, nodes, connectors and links, which one
 * helper parses in that order. Update, delete, promote and tag replacement run inside an ambient
 * TransactionScope with async flow, and update also reconciles stored custom metadata before the
 * scope is completed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Transactions;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config
{
    /// <summary>
    ///   DAL for the cnfg_C4Diagrams* tables: diagrams, their children, connectors,
    ///   custom metadata and Label Tag cross-references.
    /// </summary>
    public class C4Diagrams : DataAccess
    {
        public C4Diagrams(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        /// <summary>Returns a paged/filtered list of C4 diagrams (header only; no children).</summary>
        public virtual Task<List<C4DiagramModel>> SelectAllAsync(
            int? ownerId = null, bool? isShared = null, int numberOfItems = -1, int page = -1,
            string filter = "", string orderBy = "Name",
            int? diagramState = null, int? level = null,
            List<int> tagIds = null, List<KeyValuePair<int, int>> scopeEntities = null,
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            string diagramSetName = null,
            int? c4DiagramSetId = null)
        {
            // The public variant passes null role ids with filterByRoles false, so the procedure
            // applies no role restriction; SelectAllByRolesAsync is the same call with roles
            // enabled.
            return SelectAllCoreAsync(ownerId, isShared, numberOfItems, page, filter, orderBy,
                diagramState, level, tagIds, scopeEntities, customMetaDataFilters,
                diagramSetName, c4DiagramSetId, null, false);
        }

        /// <summary>
        /// Shared by SelectAllAsync and SelectAllByRolesAsync. It runs the paged select once, then
        /// fills ArticleTags for every returned diagram and, only when custom-metadata filters are
        /// supplied, CustomMetaDatas. The follow-up queries reuse the same open connection and are
        /// keyed by the ids of the current page only.
        /// </summary>
        private async Task<List<C4DiagramModel>> SelectAllCoreAsync(
            int? ownerId, bool? isShared, int numberOfItems, int page, string filter, string orderBy,
            int? diagramState, int? level,
            List<int> tagIds, List<KeyValuePair<int, int>> scopeEntities,
            List<CustomMetaDataFilter> customMetaDataFilters,
            string diagramSetName, int? c4DiagramSetId,
            List<int> roleIds, bool filterByRoles)
        {
            // Normalize UI-side "Level" sort alias to the DB column "DiagramType".
            orderBy = NormalizeC4OrderBy(orderBy);

            // The using declaration keeps the connection open across the header, tag and metadata
            // queries and disposes it when the method returns.
            using var connection = CreateConnection();
            // orderBy has already been normalized, and the local function reads the captured
            // variable at call time, so the procedure receives the normalized sort text.
            var diagrams = await QueryAsync<C4DiagramModel>(BuildSelectAllParams(true), "cnfg_C4Diagrams_SelectAll", connection);

            // An empty page skips both follow-up queries and returns the empty list as is.
            if (diagrams.Count > 0)
            {
                // Ids are taken in page order; the same list is sent to both the tag and the
                // metadata procedures as an int table parameter.
                var diagramIds = diagrams.Select(d => d.C4DiagramId).ToList();
                var p = new DynamicParameters();
                TableTypes.IntArrayTableType.AddIntTable(p, diagramIds, "c4DiagramIds");
                var tagLookup = new Dictionary<int, List<ArticleTag>>();
                // Multi-mapping: in each row, the columns before ArticleTagId bind to the int
                // diagram id and the columns from ArticleTagId onward bind to the ArticleTag. The
                // lambda's return values are discarded; its only purpose is to fill tagLookup,
                // grouping tags per diagram. For example, rows (7, tag A), (7, tag B), (9, tag C)
                // give 7 → [A, B] and 9 → [C].
                await connection.QueryAsync<int, ArticleTag, int>(
                    "cnfg_Tags_SelectByC4DiagramIds",
                    (c4DiagramId, tag) =>
                    {
                        if (!tagLookup.ContainsKey(c4DiagramId))
                            tagLookup[c4DiagramId] = new List<ArticleTag>();
                        tagLookup[c4DiagramId].Add(tag);
                        return c4DiagramId;
                    },
                    p,
                    splitOn: "ArticleTagId",
                    commandType: CommandType.StoredProcedure);
                // Diagrams with no tag rows are left untouched, so their ArticleTags keep whatever
                // value the model starts with.
                foreach (var d in diagrams)
                    if (tagLookup.TryGetValue(d.C4DiagramId, out var tags))
                        d.ArticleTags = tags;

                // Metadata is loaded only when the caller filtered on it; unfiltered lists return
                // diagrams without CustomMetaDatas populated.
                if (customMetaDataFilters != null && customMetaDataFilters.Count > 0)
                {
                    var p2 = new DynamicParameters();
                    TableTypes.IntArrayTableType.AddIntTable(p2, diagramIds, "c4DiagramIds");
                    // The filters are sent again here, alongside the page's diagram ids, so this
                    // procedure receives the same criteria the select used.
                    TableTypes.CustomMetaDataFilterTableType.AddCustomMetaDataFilters(p2, customMetaDataFilters, "customMetaDataFilters");
                    var customMetaDataLookup = new Dictionary<int, List<CustomMetaData>>();
                    var rows = await QueryAsync<dynamic>(p2, "cnfg_CustomMetaDatas_SelectByC4DiagramIds", connection);
                    foreach (var row in rows)
                    {
                        // These explicit casts on dynamic values fail at run time if a column
                        // comes back null or as another type; Value may be null because it is cast
                        // to string.
                        int c4DiagramId = (int)row.C4DiagramId;
                        int customMetaDataId = (int)row.CustomMetaDataId;
                        int dataType = (int)row.DataType;
                        string value = (string)row.Value;

                        // Rows are folded into one CustomMetaData per (diagram, metadata id) with
                        // one CustomValue per row. For example, rows (7, 3, "a"), (7, 3, "b"), (7,
                        // 5, "1") give diagram 7 two entries: id 3 with values a and b, and id 5
                        // with value 1.
                        if (!customMetaDataLookup.TryGetValue(c4DiagramId, out var metaList))
                        {
                            metaList = new List<CustomMetaData>();
                            customMetaDataLookup[c4DiagramId] = metaList;
                        }
                        // The linear search per row keeps the first-seen order of metadata ids;
                        // the DataType of the first row for an id is the one kept.
                        var meta = metaList.FirstOrDefault(c => c.CustomMetaDataId == customMetaDataId);
                        if (meta == null)
                        {
                            meta = new CustomMetaData { CustomMetaDataId = customMetaDataId, CustomValues = new List<CustomValue>(), DataType = (CustomMetaDataType)dataType };
                            metaList.Add(meta);
                        }
                        meta.CustomValues.Add(new CustomValue { Value = value });
                    }
                    // As with tags, diagrams without metadata rows are not assigned.
                    foreach (var d in diagrams)
                        if (customMetaDataLookup.TryGetValue(d.C4DiagramId, out var metaList))
                            d.CustomMetaDatas = metaList;
                }
            }
            return diagrams;

            // The local function captures the outer parameters, including roleIds and
            // filterByRoles. It is called only with true, so tag, scope, metadata, set-name and
            // set-id filters are always sent.
            DynamicParameters BuildSelectAllParams(bool includeExtendedFilters)
            {
                var parameters = new DynamicParameters();
                parameters.Add("@numberOfItems", numberOfItems);
                parameters.Add("@page", page);
                parameters.Add("@filter", filter);
                parameters.Add("@ownerId", ownerId);
                parameters.Add("@isShared", isShared);
                parameters.Add("@orderBy", orderBy);
                parameters.Add("@diagramState", diagramState);
                // The level argument maps to @diagramType; this is the same rename
                // NormalizeC4OrderBy applies to the sort text.
                parameters.Add("@diagramType", level);
                TableTypes.IdArrayTableType.AddIdTable(parameters, roleIds, "roleIds");
                parameters.Add("@filterByRoles", filterByRoles);
                if (includeExtendedFilters)
                {
                    TableTypes.IdArrayTableType.AddIdTable(parameters, tagIds, "tagIds");
                    TableTypes.IntKeyValuePairArrayTableType.AddIntKeyValuePairTable(parameters, scopeEntities, "scopeEntities");
                    TableTypes.CustomMetaDataFilterTableType.AddCustomMetaDataFilters(parameters, customMetaDataFilters, "customMetaDataFilters");
                    // Blank or whitespace-only set names are sent as null, so "" and "   " behave
                    // like no set-name filter.
                    parameters.Add("@diagramSetName", string.IsNullOrWhiteSpace(diagramSetName) ? null : diagramSetName);
                    parameters.Add("@c4DiagramSetId", c4DiagramSetId);
                }
                return parameters;
            }
        }

        /// <summary>
        /// Rewrites each whole-word "Level" in a sort expression to "DiagramType", ignoring case.
        /// For example, "level desc, Name" becomes "DiagramType desc, Name". Because of the \b word
        /// boundaries, "SubLevel" and "Level_2" are left unchanged.
        /// </summary>
        private static string NormalizeC4OrderBy(string orderBy)
        {
            // Null, empty or whitespace-only input is returned unchanged instead of being passed
            // to Regex.Replace.
            if (string.IsNullOrWhiteSpace(orderBy)) return orderBy;
            return Regex.Replace(orderBy, @"\bLevel\b", "DiagramType", RegexOptions.IgnoreCase);
        }

        /// <summary>Returns the total (filtered) count of C4 diagrams.</summary>
        public virtual Task<int> CountAllAsync(
            string filter = "", int? diagramState = null, int? level = null, bool? isShared = null,
            List<int> tagIds = null, List<KeyValuePair<int, int>> scopeEntities = null,
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            string diagramSetName = null,
            int? c4DiagramSetId = null)
        {
            // Like SelectAllAsync, this passes null roles and false, so no role restriction is
            // applied.
            return CountAllCoreAsync(filter, diagramState, level, isShared, tagIds, scopeEntities, customMetaDataFilters, diagramSetName, c4DiagramSetId, null, false);
        }

        /// <summary>
        /// Builds the same filter set as the list core, but without owner, paging or sort
        /// parameters. It runs through the base ExecuteScalarAsync without the explicit connection
        /// used for listing.
        /// </summary>
        private async Task<int> CountAllCoreAsync(
            string filter, int? diagramState, int? level, bool? isShared,
            List<int> tagIds, List<KeyValuePair<int, int>> scopeEntities,
            List<CustomMetaDataFilter> customMetaDataFilters,
            string diagramSetName, int? c4DiagramSetId,
            List<int> roleIds, bool filterByRoles)
        {
            return await ExecuteScalarAsync<int>(
                BuildCountAllParams(true), "cnfg_C4Diagrams_CountAll");

            // The local function is called only with true, so the extended filters are always
            // included; blank set names again become null.
            DynamicParameters BuildCountAllParams(bool includeExtendedFilters)
            {
                var parameters = new DynamicParameters();
                parameters.Add("@filter", filter);
                parameters.Add("@isShared", isShared);
                parameters.Add("@diagramState", diagramState);
                parameters.Add("@diagramType", level);
                TableTypes.IdArrayTableType.AddIdTable(parameters, roleIds, "roleIds");
                parameters.Add("@filterByRoles", filterByRoles);
                if (includeExtendedFilters)
                {
                    TableTypes.IdArrayTableType.AddIdTable(parameters, tagIds, "tagIds");
                    TableTypes.IntKeyValuePairArrayTableType.AddIntKeyValuePairTable(parameters, scopeEntities, "scopeEntities");
                    TableTypes.CustomMetaDataFilterTableType.AddCustomMetaDataFilters(parameters, customMetaDataFilters, "customMetaDataFilters");
                    parameters.Add("@diagramSetName", string.IsNullOrWhiteSpace(diagramSetName) ? null : diagramSetName);
                    parameters.Add("@c4DiagramSetId", c4DiagramSetId);
                }
                return parameters;
            }
        }

        /// <summary>Checks whether a diagram name is available (not used by another diagram).</summary>
        public virtual async Task<bool> IsNameAvailableAsync(string name, int? excludeId = null, int? c4DiagramSetId = null)
        {
            // excludeId is sent as @c4DiagramId together with the set id; the result is true only
            // when the procedure's scalar is exactly 1, and any other value yields false.
            var parameters = new DynamicParameters();
            parameters.Add("@name", name);
            parameters.Add("@c4DiagramId", excludeId);
            parameters.Add("@c4DiagramSetId", c4DiagramSetId);
            return await ExecuteScalarAsync<int>(parameters, "cnfg_C4Diagrams_IsNameAvailable") == 1;
        }

        /// <summary>Returns a single diagram by id including all children (boundaries, nodes, connectors, links).</summary>
        public virtual async Task<C4DiagramModel> SelectByIdAsync(int c4DiagramId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramId", c4DiagramId);
            // The callback receives the multi-result grid. An empty header set returns null
            // without reading the child result sets; otherwise the four child sets are read in
            // order.
            return await QueryMultipleAsync(parameters, "cnfg_C4Diagrams_SelectById", async grid =>
            {
                var diagram = (await grid.ReadAsync<C4DiagramModel>()).FirstOrDefault();
                if (diagram == null) return null;
                return await ReadDiagramChildrenAsync(grid, diagram);
            });
        }

        /// <summary>Inserts a new C4 diagram header row.</summary>
        public virtual async Task<C4DiagramModel> InsertAsync(C4DiagramModel diagram, Guid correlationId)
        {
            // The public insert always sends @diagramState; only InsertInternalAsync can omit it.
            return await InsertInternalAsync(diagram, true, correlationId);
        }

        /// <summary>
        /// Sends the header fields, the current user and the correlation id. The insert procedure
        /// must return the new header followed by the four child result sets, which
        /// ReadDiagramChildrenAsync reads in order.
        /// </summary>
        private async Task<C4DiagramModel> InsertInternalAsync(C4DiagramModel diagram, bool includeDiagramState, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@name", diagram.Name);
            parameters.Add("@description", diagram.Description);
            parameters.Add("@diagramType", (int)diagram.DiagramType);
            // When includeDiagramState is false, the @diagramState parameter is left out of the
            // call entirely rather than sent as null.
            if (includeDiagramState)
            {
                parameters.Add("@diagramState", (int)diagram.DiagramState);
            }
            parameters.Add("@c4DiagramSetId", diagram.C4DiagramSetId);
            parameters.Add("@scopeEntityType", diagram.ScopeEntityType);
            parameters.Add("@scopeEntityId", diagram.ScopeEntityId);
            parameters.Add("@diagramMode", (int)diagram.DiagramMode);
            parameters.Add("@isShared", diagram.IsShared);
            parameters.Add("@ownerId", diagram.OwnerId);
            parameters.Add("@webSite", diagram.WebSite);
            parameters.Add("@generationKey", diagram.GenerationKey);
            parameters.Add("@isGenerated", diagram.IsGenerated);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);
            return await QueryMultipleAsync(parameters, "cnfg_C4Diagrams_Insert", async grid =>
            {
                // Single() throws unless the header result holds exactly one row, so an insert
                // that returns no header fails instead of returning null.
                var h = (await grid.ReadAsync<C4DiagramModel>()).Single();
                return await ReadDiagramChildrenAsync(grid, h);
            });
        }

        /// <summary>Returns a single diagram header by its generation key within a set.</summary>
        public virtual async Task<C4DiagramModel> SelectByGenerationKeyAsync(int setId, string generationKey)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramSetId", setId);
            parameters.Add("@generationKey", generationKey);
            return await QueryFirstOrDefaultAsync<C4DiagramModel>(parameters, "cnfg_C4DiagramsByGenerationKey_Select");
        }

        /// <summary>Updates the diagram header row.</summary>
        public virtual async Task<C4DiagramModel> UpdateAsync(C4DiagramModel diagram, Guid correlationId)
        {
            // Sends the full header, including state and mode, and returns the diagram as the
            // update procedure reports it. Custom metadata is then reconciled inside the same
            // transaction scope.
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramId", diagram.C4DiagramId);
            parameters.Add("@name", diagram.Name);
            parameters.Add("@description", diagram.Description);
            parameters.Add("@diagramType", (int)diagram.DiagramType);
            parameters.Add("@diagramState", (int)diagram.DiagramState);
            parameters.Add("@diagramMode", (int)diagram.DiagramMode);
            parameters.Add("@scopeEntityType", diagram.ScopeEntityType);
            parameters.Add("@scopeEntityId", diagram.ScopeEntityId);
            parameters.Add("@isShared", diagram.IsShared);
            parameters.Add("@ownerId", diagram.OwnerId);
            parameters.Add("@webSite", diagram.WebSite);
            parameters.Add("@generationKey", diagram.GenerationKey);
            parameters.Add("@isGenerated", diagram.IsGenerated);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);
            // Async flow is enabled so the ambient transaction follows the awaits; without it, the
            // scope would not reach code running after the first await.
            using var transaction = new TransactionScope(TransactionScopeOption.Required, TransactionScopeAsyncFlowOption.Enabled);
            var result = await QueryMultipleAsync(parameters, "cnfg_C4Diagrams_Update", async grid =>
            {
                var h = (await grid.ReadAsync<C4DiagramModel>()).Single();
                return await ReadDiagramChildrenAsync(grid, h);
            });
            // Runs after the header update and inside the scope, so an exception here skips
            // Complete and disposing the scope rolls back the header change too. The returned
            // result was read before this step.
            PersistC4CustomMetaDatas(diagram, correlationId);
            // Complete is reached only when both the update and the metadata persistence succeed.
            transaction.Complete();
            return result;
        }

        /// <summary>
        ///   Reads the children of a diagram from a Dapper multi-result grid following the standard contract:
        ///   result 1 = header (already consumed by caller), 2 = boundaries, 3 = nodes, 4 = connectors, 5 = links.
        /// </summary>
        private static async Task<C4DiagramModel> ReadDiagramChildrenAsync(SqlMapper.GridReader grid, C4DiagramModel diagram)
        {
            // The order is fixed: boundaries, nodes, connectors, links. Each ReadAsync consumes
            // the next result set, so a procedure that returns the sets in a different order or
            // omits one misaligns every read after it.
            diagram.Boundaries = (await grid.ReadAsync<C4DiagramBoundaryModel>()).ToList();
            diagram.Nodes = (await grid.ReadAsync<C4DiagramNodeModel>()).ToList();
            diagram.Connectors = (await grid.ReadAsync<C4DiagramConnectorModel>()).ToList();
            diagram.Links = (await grid.ReadAsync<C4DiagramLinkModel>()).ToList();
            return diagram;
        }

        /// <summary>
        ///   Persists custom metadata for a C4 diagram header: links new values,
        ///   unlinks removed ones and hard-deletes removed values of other types.
        /// </summary>
        private void PersistC4CustomMetaDatas(C4DiagramModel diagram, Guid correlationId)
        {
            // A null list means "leave metadata alone". An empty list is different: it unlinks
            // every stored value and hard-deletes those of the eligible types.
            if (diagram.CustomMetaDatas == null)
                return;

            // Helper data-access objects are created with the same connection string and user, so
            // their calls run within the caller's ambient scope.
            var customMetaDatasDb = new CustomMetaDatas(connectionString, currentUser);
            var customValuesDb = new CustomValues(connectionString, currentUser);

            // A null result from the store is treated as no stored metadata, so every saved value
            // counts as new.
            var existingMetaDatas = customMetaDatasDb.SelectByC4DiagramId(diagram.C4DiagramId) ?? new List<CustomMetaData>();
            // Snapshot of the value ids linked before this save, used for the set differences
            // below.
            var existingCustomValueIds = GetCustomValueIds(existingMetaDatas);
            // The data types are captured now because the values may be unlinked or deleted before
            // their type is checked.
            var valueDataTypeLookup = BuildValueDataTypeLookup(existingMetaDatas);

            // Collects every value id that exists after the per-metadata delete and
            // insert-or-update calls below.
            var updatedValueIds = new HashSet<int>();

            foreach (var cm in diagram.CustomMetaDatas)
            {
                // Skips both null entries and entries with a null CustomMetaDataId, because the
                // null-conditional makes the whole expression null for either case.
                if (cm?.CustomMetaDataId == null)
                    continue;

                // For each metadata entry, stale values are removed first, and the returned state
                // is then passed into the insert-or-update call, so the order of these two calls
                // matters.
                var dbCustomValues = customValuesDb.WithoutTransaction_DeleteCustomValuesForCustomMetadataDynamic(cm, correlationId);
                var updatedMeta = customValuesDb.WithoutTransaction_InsertOrUpdateCustomValuesForCustomMetadataDynamic(dbCustomValues, correlationId);

                // An entry whose updated result has no value list adds nothing to updatedValueIds,
                // so any values it had before fall into the unlink set.
                if (updatedMeta.CustomValues == null)
                    continue;

                foreach (var cv in updatedMeta.CustomValues)
                {
                    if (cv?.CustomValueId != null)
                        updatedValueIds.Add(cv.CustomValueId.Value);
                }
            }

            // Value ids present now but not before are linked to the diagram. For example,
            // existing {10, 11} and updated {11, 12} link only 12.
            foreach (var customValueId in updatedValueIds.Except(existingCustomValueIds))
            {
                customMetaDatasDb.UpsertCustomFieldInC4Diagram(customValueId, diagram.C4DiagramId, true, correlationId);
            }

            // Value ids linked before but absent now are unlinked. In the example above, 10 is
            // unlinked.
            foreach (var customValueId in existingCustomValueIds.Except(updatedValueIds))
            {
                customMetaDatasDb.DeleteCustomFieldFromC4Diagram(customValueId, diagram.C4DiagramId, correlationId);
                // After unlinking, the value row itself is hard-deleted unless its type is
                // Boolean, Url or Image. Since the lookup comes from the same snapshot, each
                // unlinked id has an entry.
                if (valueDataTypeLookup.TryGetValue(customValueId, out var dataType) &&
                    dataType != CustomMetaDataType.Boolean &&
                    dataType != CustomMetaDataType.Url &&
                    dataType != CustomMetaDataType.Image)
                {
                    customValuesDb.DeleteHard(new CustomValue { CustomValueId = customValueId }, correlationId);
                }
            }
        }

        /// <summary>
        /// Flattens all value ids across the metadata list; metadata with a null value list
        /// contributes nothing, and values without an id are skipped.
        /// </summary>
        private static HashSet<int> GetCustomValueIds(IEnumerable<CustomMetaData> customMetaDatas)
        {
            return customMetaDatas
                .SelectMany(cmd => cmd.CustomValues ?? Enumerable.Empty<CustomValue>())
                .Where(cv => cv.CustomValueId.HasValue)
                .Select(cv => cv.CustomValueId.Value)
                .ToHashSet();
        }

        /// <summary>
        /// Maps each value id to the data type of the metadata that holds it. If the same id
        /// appears under two metadata entries, GroupBy keeps the type of the first one encountered.
        /// </summary>
        private static Dictionary<int, CustomMetaDataType> BuildValueDataTypeLookup(IEnumerable<CustomMetaData> customMetaDatas)
        {
            return customMetaDatas
                .SelectMany(cmd => (cmd.CustomValues ?? Enumerable.Empty<CustomValue>())
                    .Where(cv => cv.CustomValueId.HasValue)
                    .Select(cv => (CustomValueId: cv.CustomValueId.Value, DataType: cmd.DataType)))
                .GroupBy(x => x.CustomValueId)
                .ToDictionary(g => g.Key, g => g.First().DataType);
        }

        /// <summary>Deletes a diagram header row.</summary>
        public virtual async Task DeleteAsync(int c4DiagramId, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramId", c4DiagramId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);
            // A single procedure call is wrapped in a scope so that the delete joins any ambient
            // transaction the caller has open; the delete commits only when Complete is reached.
            using var transaction = new TransactionScope(TransactionScopeOption.Required, TransactionScopeAsyncFlowOption.Enabled);
            await ExecuteAsync(parameters, "cnfg_C4Diagrams_Delete");
            transaction.Complete();
        }

        /// <summary>Promotes a generated diagram and returns it with its children.</summary>
        public virtual async Task<C4DiagramModel> PromoteAsync(int c4DiagramId, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramId", c4DiagramId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);
            using var transaction = new TransactionScope(TransactionScopeOption.Required, TransactionScopeAsyncFlowOption.Enabled);
            // Promote returns the same header-plus-four-children grid as insert and update;
            // Single() fails unless exactly one header row comes back.
            var result = await QueryMultipleAsync(parameters, "cnfg_C4Diagrams_Promote", async grid =>
            {
                var h = (await grid.ReadAsync<C4DiagramModel>()).Single();
                return await ReadDiagramChildrenAsync(grid, h);
            });
            transaction.Complete();
            return result;
        }

        /// <summary>Returns the C4 diagram node usages of a service.</summary>
        public virtual async Task<List<C4DiagramUsageModel>> SelectServiceUsageByServiceIdAsync(int serviceId)
        {
            // Only the service id is sent; each row the procedure returns maps to one usage entry.
            var parameters = new DynamicParameters();
            parameters.Add("@serviceId", serviceId);
            return await QueryAsync<C4DiagramUsageModel>(parameters, "cnfg_C4DiagramNodes_SelectUsageByServiceId");
        }

        /// <summary>Returns the C4 diagram node usages of a system.</summary>
        public virtual async Task<List<C4DiagramUsageModel>> SelectActorUsageBySystemIdAsync(int systemId)
        {
            // Same shape as the service usage query, keyed by system id.
            var parameters = new DynamicParameters();
            parameters.Add("@systemId", systemId);
            return await QueryAsync<C4DiagramUsageModel>(parameters, "cnfg_C4DiagramNodes_SelectUsageBySystemId");
        }

        // ---------------------------------------------------------------------
        // C4 Diagram Connector CRUD
        // ---------------------------------------------------------------------

        /// <summary>Inserts a new connector between two nodes in the same diagram.</summary>
        public virtual async Task<C4DiagramConnectorModel> InsertConnectorAsync(C4DiagramConnectorModel connector, Guid correlationId)
        {
            // Insert sends the owning diagram id plus both endpoint node ids, the geometry (X1/Y1
            // to X2/Y2), the style flags and the generation source; the procedure's returned row
            // becomes the result.
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramId", connector.C4DiagramId);
            parameters.Add("@sourceC4DiagramNodeId", connector.SourceC4DiagramNodeId);
            parameters.Add("@targetC4DiagramNodeId", connector.TargetC4DiagramNodeId);
            parameters.Add("@label", connector.Label);
            parameters.Add("@protocol", connector.Protocol);
            parameters.Add("@direction", connector.Direction);
            parameters.Add("@relOrder", connector.RelOrder);
            parameters.Add("@x1", connector.X1);
            parameters.Add("@y1", connector.Y1);
            parameters.Add("@x2", connector.X2);
            parameters.Add("@y2", connector.Y2);
            parameters.Add("@isBidirectional", connector.IsBidirectional);
            parameters.Add("@isDashed", connector.IsDashed);
            parameters.Add("@messageTypeId", connector.MessageTypeId);
            parameters.Add("@generationSource", connector.GenerationSource);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);
            return await QuerySingleAsync<C4DiagramConnectorModel>(parameters, "cnfg_C4DiagramConnectors_Insert");
        }

        /// <summary>Updates an existing connector.</summary>
        public virtual async Task<C4DiagramConnectorModel> UpdateConnectorAsync(C4DiagramConnectorModel connector, Guid correlationId)
        {
            // Update sends the connector id but no diagram id, together with the same endpoint,
            // geometry and style fields as insert.
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramConnectorId", connector.C4DiagramConnectorId);
            parameters.Add("@sourceC4DiagramNodeId", connector.SourceC4DiagramNodeId);
            parameters.Add("@targetC4DiagramNodeId", connector.TargetC4DiagramNodeId);
            parameters.Add("@label", connector.Label);
            parameters.Add("@protocol", connector.Protocol);
            parameters.Add("@direction", connector.Direction);
            parameters.Add("@relOrder", connector.RelOrder);
            parameters.Add("@x1", connector.X1);
            parameters.Add("@y1", connector.Y1);
            parameters.Add("@x2", connector.X2);
            parameters.Add("@y2", connector.Y2);
            parameters.Add("@isBidirectional", connector.IsBidirectional);
            parameters.Add("@isDashed", connector.IsDashed);
            parameters.Add("@messageTypeId", connector.MessageTypeId);
            parameters.Add("@generationSource", connector.GenerationSource);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);
            return await QuerySingleAsync<C4DiagramConnectorModel>(parameters, "cnfg_C4DiagramConnectors_Update");
        }

        /// <summary>Deletes a connector.</summary>
        public virtual async Task DeleteConnectorAsync(int connectorId, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramConnectorId", connectorId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);
            // Removes one connector by its own id; DeleteConnectorsByDiagramIdAsync below clears
            // all connectors of a diagram instead.
            await ExecuteAsync(parameters, "cnfg_C4DiagramConnectors_Delete");
        }

        /// <summary>Deletes all connectors of a diagram.</summary>
        public virtual async Task DeleteConnectorsByDiagramIdAsync(int c4DiagramId, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramId", c4DiagramId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);
            await ExecuteAsync(parameters, "cnfg_C4DiagramConnectorsByC4DiagramId_Delete");
        }

        // ---------------------------------------------------------------------
        // Label Tag cross-reference (cnfg_TagsInC4Diagrams).
        // ---------------------------------------------------------------------

        /// <summary>Returns the Label Tags attached to a C4 diagram.</summary>
        public virtual async Task<List<ArticleTag>> GetTagsByC4DiagramIdAsync(int c4DiagramId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramId", c4DiagramId);
            // Always sent as false, so callers of this method cannot request deleted tags.
            parameters.Add("@includeDeleted", false);
            return await QueryAsync<ArticleTag>(parameters, "cnfg_Tags_SelectByC4DiagramId");
        }

        /// <summary>Inserts a Tag-to-C4Diagram cross-reference row.</summary>
        public virtual async Task InsertTagInC4DiagramAsync(int tagId, int c4DiagramId, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@tagId", tagId);
            parameters.Add("@c4DiagramId", c4DiagramId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);
            await ExecuteAsync(parameters, "cnfg_TagsInC4Diagrams_Insert");
        }

        /// <summary>Deletes a single Tag-to-C4Diagram cross-reference row.</summary>
        public virtual async Task DeleteTagInC4DiagramAsync(int tagId, int c4DiagramId, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@tagId", tagId);
            parameters.Add("@c4DiagramId", c4DiagramId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);
            await ExecuteAsync(parameters, "cnfg_TagsInC4Diagrams_Delete");
        }

        /// <summary>Deletes all Tag-to-C4Diagram cross-reference rows for a given C4 diagram.</summary>
        public virtual async Task DeleteAllTagsInC4DiagramAsync(int c4DiagramId, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramId", c4DiagramId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);
            await ExecuteAsync(parameters, "cnfg_TagsInC4Diagrams_DeleteByC4DiagramId");
        }

        /// <summary>Replaces all Label Tags of a C4 diagram with the given set.</summary>
        public virtual async Task ReplaceTagsInC4DiagramAsync(int c4DiagramId, IEnumerable<int> tagIds, Guid correlationId)
        {
            var cid = correlationId;
            // The delete-all and every insert share one scope with async flow, so an exception on
            // any insert rolls back the delete as well and the diagram keeps its previous tags.
            using var transaction = new TransactionScope(TransactionScopeOption.Required, TransactionScopeAsyncFlowOption.Enabled);
            await DeleteAllTagsInC4DiagramAsync(c4DiagramId, cid);
            // An empty sequence leaves the diagram with no tags; a null sequence throws here,
            // inside the scope, before Complete.
            foreach (var tagId in tagIds)
            {
                await InsertTagInC4DiagramAsync(tagId, c4DiagramId, cid);
            }
            transaction.Complete();
        }

        /// <summary>Role-aware variant of <see cref="SelectAllAsync"/>.</summary>
        public virtual Task<List<C4DiagramModel>> SelectAllByRolesAsync(
            List<int> roleIds,
            int? ownerId = null, bool? isShared = null, int numberOfItems = -1, int page = -1,
            string filter = "", string orderBy = "Name",
            int? diagramState = null, int? level = null,
            List<int> tagIds = null, List<KeyValuePair<int, int>> scopeEntities = null,
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            string diagramSetName = null,
            int? c4DiagramSetId = null)
        {
            // Same core as SelectAllAsync, but the role ids are sent with filterByRoles true.
            return SelectAllCoreAsync(ownerId, isShared, numberOfItems, page, filter, orderBy,
                diagramState, level, tagIds, scopeEntities, customMetaDataFilters,
                diagramSetName, c4DiagramSetId, roleIds, true);
        }

        /// <summary>Role-aware variant of <see cref="CountAllAsync"/>.</summary>
        public virtual Task<int> CountAllByRolesAsync(
            List<int> roleIds,
            string filter = "", int? diagramState = null, int? level = null, bool? isShared = null,
            List<int> tagIds = null, List<KeyValuePair<int, int>> scopeEntities = null,
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            string diagramSetName = null,
            int? c4DiagramSetId = null)
        {
            // Same core as CountAllAsync, with the role ids sent and filterByRoles true.
            return CountAllCoreAsync(filter, diagramState, level, isShared, tagIds, scopeEntities, customMetaDataFilters, diagramSetName, c4DiagramSetId, roleIds, true);
        }
    }
}
