/*
 * Provides data access for C4 architecture diagrams by calling stored procedures through Dapper.
 * It lists, counts, loads, creates, updates, promotes and deletes diagrams, and also manages their
 * connectors and tag bindings. List queries build one parameter set, run the select, and then
 * bulk-load tags and, when filters ask for it, custom metadata for the returned ids on the same
 * connection. Single-diagram reads and writes get the header row and then the boundary, node,
 * connector and link result sets from one multi-result call. Update, delete and promote run inside
 * a TransactionScope, and update also syncs the diagram's custom metadata within that scope.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using System.Threading.Tasks;

using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.DAL.Config
{
    public class C4Diagrams : DataAccess
    {
        /// <summary>
        /// Both arguments go straight to DataAccess; currentUser later identifies the writer on
        /// every insert, update and delete procedure call.
        /// </summary>
        public C4Diagrams(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        /// <summary>
        /// Returns every matching diagram without restricting to readable sets; it passes a null
        /// set list and filterBySets false to the shared core.
        /// </summary>
        public virtual Task<List<C4DiagramModel>> SelectAllAsync(
            int? ownerId = null,
            bool? isShared = null,
            int numberOfItems = -1,
            int page = -1,
            string filter = "",
            string orderBy = "Name",
            int? diagramState = null,
            int? level = null,
            List<int> tagIds = null,
            List<KeyValuePair<int, int>> scopeEntities = null,
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            string? diagramSetName = null,
            int? c4DiagramSetId = null,
            string? generationSource = null)
        {
            return this.SelectAllCoreAsync(
                ownerId,
                isShared,
                numberOfItems,
                page,
                filter,
                orderBy,
                diagramState,
                level,
                tagIds,
                scopeEntities,
                customMetaDataFilters,
                diagramSetName,
                c4DiagramSetId,
                generationSource,
                readableSetIds: null,
                filterBySets: false);
        }

        /// <summary>
        /// Same query as SelectAllAsync, but sends the caller's readable set ids with filterBySets
        /// true so the procedure is told to restrict to those sets.
        /// </summary>
        public virtual Task<List<C4DiagramModel>> SelectAllInSetsAsync(
            IReadOnlyCollection<int> readableSetIds,
            int? ownerId = null,
            bool? isShared = null,
            int numberOfItems = -1,
            int page = -1,
            string filter = "",
            string orderBy = "Name",
            int? diagramState = null,
            int? level = null,
            List<int> tagIds = null,
            List<KeyValuePair<int, int>> scopeEntities = null,
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            string? diagramSetName = null,
            int? c4DiagramSetId = null,
            string? generationSource = null)
        {
            return this.SelectAllCoreAsync(
                ownerId,
                isShared,
                numberOfItems,
                page,
                filter,
                orderBy,
                diagramState,
                level,
                tagIds,
                scopeEntities,
                customMetaDataFilters,
                diagramSetName,
                c4DiagramSetId,
                generationSource,
                readableSetIds: readableSetIds,
                filterBySets: true);
        }

        /// <summary>
        /// Runs the select procedure, then fills Tags and, when custom-metadata filters are given,
        /// CustomMetaDatas on each returned model, all on one connection so the follow-up lookups
        /// cost two extra round-trips at most regardless of row count.
        /// </summary>
        private async Task<List<C4DiagramModel>> SelectAllCoreAsync(
            int? ownerId,
            bool? isShared,
            int numberOfItems,
            int page,
            string filter,
            string orderBy,
            int? diagramState,
            int? level,
            List<int>? tagIds,
            List<KeyValuePair<int, int>>? scopeEntities,
            List<CustomMetaDataFilter>? customMetaDataFilters,
            string? diagramSetName,
            int? c4DiagramSetId,
            string? generationSource,
            IReadOnlyCollection<int>? readableSetIds,
            bool filterBySets)
        {
            // This must happen before BuildParameters runs, because the local function captures
            // orderBy and so sends the rewritten value.
            orderBy = NormalizeC4OrderBy(orderBy);

            // The using declaration keeps this connection open for the select and both follow-up
            // lookups, and disposes it when the method returns.
            using var connection = this.CreateConnection();
            // Extended filters are always requested here, so tag, scope, custom-metadata,
            // set-name, set-id and generation-source filters reach the procedure on every call.
            var diagrams = await this.QueryAsync<C4DiagramModel>(BuildParameters(includeExtendedFilters: true), "cnfg_C4Diagrams_SelectAll", connection);

            // Bulk-load entity tags for every returned C4 diagram in a single round-trip.
            if (diagrams.Count > 0)
            {
                // Only ids of the page actually returned are used, so tags are loaded for at most
                // numberOfItems diagrams when paging is on.
                var diagramIds = diagrams.Select(d => d.C4DiagramId).ToList();

                var tagParams = new DynamicParameters();
                // The id list is sent as a table-valued parameter named itemIds so one call covers
                // every diagram.
                IdArrayTableType.AddIdTable(tagParams, diagramIds, "itemIds");
                tagParams.Add("@itemType", (int)ConfigItemTypes.C4Diagram, DbType.Int32);
                tagParams.Add("@includeDeleted", false, DbType.Boolean);

                // Filled as a side effect of the map callback below; the value Dapper returns from
                // QueryAsync is discarded.
                var tagLookup = new Dictionary<int, List<Tag>>();
                // Dapper multi-mapping splits each row at the TagId column: the columns before it
                // bind to the diagram id, the rest bind to a Tag, and the callback groups tags per
                // diagram.
                await connection.QueryAsync<int, Tag, int>(
                    sql: "cnfg_Tags_SelectByItemIds",
                    map: (c4DiagramId, tag) =>
                    {
                        if (!tagLookup.ContainsKey(c4DiagramId))
                        {
                            tagLookup[c4DiagramId] = new List<Tag>();
                        }
                        tagLookup[c4DiagramId].Add(tag);
                        return c4DiagramId;
                    },
                    param: tagParams,
                    splitOn: "TagId",
                    commandType: CommandType.StoredProcedure);

                // Diagrams with no tag rows are not touched, so their Tags keep whatever the
                // select mapping produced.
                foreach (var diagram in diagrams)
                {
                    if (tagLookup.TryGetValue(diagram.C4DiagramId, out var tags))
                    {
                        diagram.Tags = tags;
                    }
                }

                // Bulk-load CustomMetaData for custom-metadata filter matching (if any filters requested).
                if (customMetaDataFilters != null && customMetaDataFilters.Count > 0)
                {
                    // Note the different table type here (IntArrayTableType under c4DiagramIds)
                    // compared with the tag lookup; the filters are resent so the procedure can
                    // return the rows relevant to them.
                    var customMetaParams = new DynamicParameters();
                    IntArrayTableType.AddIntTable(customMetaParams, diagramIds, "c4DiagramIds");
                    CustomMetaDataFilterTableType.AddCustomMetaDataFilters(customMetaParams, customMetaDataFilters, "customMetaDataFilters");

                    var cmLookup = new Dictionary<int, List<CustomMetaData>>();
                    // Rows come back dynamic, so each column is cast by hand below instead of
                    // being mapped to a type.
                    var cmRows = await this.QueryAsync<dynamic>(
                        customMetaParams, "cnfg_CustomMetaDatas_SelectByC4DiagramIds", connection);

                    foreach (var row in cmRows)
                    {
                        // The explicit casts on dynamic values throw at runtime if a column is
                        // missing or its value is null for the int fields.
                        var entityId = (int)row.C4DiagramId;
                        var customMetaDataId = (int)row.CustomMetaDataId;
                        var dataType = (int)row.DataType;
                        string value = (string)row.Value;

                        if (!cmLookup.TryGetValue(entityId, out var entityCmList))
                        {
                            entityCmList = new List<CustomMetaData>();
                            cmLookup[entityId] = entityCmList;
                        }

                        // Rows are grouped first by diagram and then by CustomMetaDataId; for
                        // example rows (7,3,"a"), (7,3,"b"), (7,4,"x") give diagram 7 two entries,
                        // id 3 with values a and b and id 4 with value x.
                        var cmd = entityCmList.FirstOrDefault(c => c.CustomMetaDataId == customMetaDataId);
                        if (cmd == null)
                        {
                            cmd = new CustomMetaData
                            {
                                CustomMetaDataId = customMetaDataId,
                                CustomValues     = new List<CustomValue>(),
                                DataType         = (CustomMetaDataType)dataType
                            };
                            entityCmList.Add(cmd);
                        }
                        // Each row adds exactly one CustomValue holding only the Value text, so
                        // CustomValueId stays unset on these loaded values.
                        cmd.CustomValues.Add(new CustomValue { Value = value });
                    }

                    // As with tags, diagrams without metadata rows keep their CustomMetaDatas from
                    // the select mapping.
                    foreach (var diagram in diagrams)
                    {
                        if (cmLookup.TryGetValue(diagram.C4DiagramId, out var cmList))
                        {
                            diagram.CustomMetaDatas = cmList;
                        }
                    }
                }
            }

            return diagrams;

            // A local function so it captures the outer parameters directly; every call builds a
            // fresh DynamicParameters.
            DynamicParameters BuildParameters(bool includeExtendedFilters)
            {
                var queryParameters = new DynamicParameters();
                queryParameters.Add("@numberOfItems", numberOfItems);
                queryParameters.Add("@page", page);
                queryParameters.Add("@filter", filter);
                queryParameters.Add("@ownerId", ownerId);
                queryParameters.Add("@isShared", isShared);
                queryParameters.Add("@orderBy", orderBy);
                queryParameters.Add("@diagramState", diagramState);
                // The public level filter is sent under the procedure's DiagramType name, matching
                // the rename done for orderBy.
                queryParameters.Add("@diagramType", level);
                // readableSetIds is null from SelectAllAsync, and the separate flag below is what
                // tells the procedure whether set filtering applies at all.
                IdArrayTableType.AddIdTable(queryParameters, readableSetIds, "readableC4DiagramSetIds");
                // Sending the flag apart from the id table lets the procedure tell an empty
                // readable list under filterBySets true from no set filtering.
                queryParameters.Add("@filterBySets", filterBySets);

                if (includeExtendedFilters)
                {
                    IdArrayTableType.AddIdTable(queryParameters, tagIds, "tagIds");
                    IntKeyValuePairArrayTableType.AddIntKeyValuePairTable(queryParameters, scopeEntities, "scopeEntities");
                    CustomMetaDataFilterTableType.AddCustomMetaDataFilters(queryParameters, customMetaDataFilters, "customMetaDataFilters");
                    // Blank or whitespace names are sent as null, so "" and "   " both mean no
                    // set-name filter.
                    queryParameters.Add("@diagramSetName", string.IsNullOrWhiteSpace(diagramSetName) ? null : diagramSetName);
                    queryParameters.Add("@c4DiagramSetId", c4DiagramSetId);
                    // Blank values become null and others are trimmed, so "  api " is sent as
                    // "api".
                    queryParameters.Add("@generationSource", string.IsNullOrWhiteSpace(generationSource) ? null : generationSource.Trim());
                }

                return queryParameters;
            }
        }

        /// <summary>
        /// Maps the public "Level" UpTo-filter name to the underlying proc sortable column "DiagramType"
        /// so that the same public filter contract works across every entity-type endpoint. Preserves
        /// the optional <c>?</c> nullability suffix and ASC/DESC direction modifier.
        /// </summary>
        private static string? NormalizeC4OrderBy(string? orderBy)
        {
            // Null, empty or whitespace input is returned unchanged, leaving the procedure to
            // handle the missing value.
            if (string.IsNullOrWhiteSpace(orderBy))
            {
                return orderBy;
            }

            // Use a regex word-boundary so we don't accidentally rewrite a longer identifier
            // that happens to contain the substring "Level" (e.g. "MyLevelField"). The bare
            // token "Level" matches both the plain ("Level") and ?-suffixed ("Level?") forms.
            const string pattern = @"\bLevel\b";
            // Case-insensitive, so "level? desc" becomes "DiagramType? desc" and "Name" is
            // untouched; each whole-word Level in the string is replaced.
            return System.Text.RegularExpressions.Regex.Replace(
                orderBy,
                pattern,
                "DiagramType",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// <inheritdoc cref="SelectAllAsync" /> only using the totalCountOfFilteredItems.
        /// </summary>
        public virtual Task<int> CountAllAsync(
            string filter = "",
            int? diagramState = null,
            int? level = null,
            bool? isShared = null,
            List<int> tagIds = null,
            List<KeyValuePair<int, int>>? scopeEntities = null,
            List<CustomMetaDataFilter>? customMetaDataFilters = null,
            string? diagramSetName = null,
            int? c4DiagramSetId = null,
            string? generationSource = null)
        {
            // Counts matches without readable-set restriction, mirroring SelectAllAsync's null set
            // list and false flag.
            return this.CountAllCoreAsync(
                filter,
                diagramState,
                level,
                isShared,
                tagIds,
                scopeEntities,
                customMetaDataFilters,
                diagramSetName,
                c4DiagramSetId,
                generationSource,
                readableSetIds: null,
                filterBySets: false);
        }

        /// <summary>
        /// Counts matches limited to the given readable sets, mirroring SelectAllInSetsAsync.
        /// </summary>
        public virtual Task<int> CountAllInSetsAsync(
            IReadOnlyCollection<int> readableSetIds,
            string filter = "",
            int? diagramState = null,
            int? level = null,
            bool? isShared = null,
            List<int> tagIds = null,
            List<KeyValuePair<int, int>>? scopeEntities = null,
            List<CustomMetaDataFilter>? customMetaDataFilters = null,
            string? diagramSetName = null,
            int? c4DiagramSetId = null,
            string? generationSource = null)
        {
            return this.CountAllCoreAsync(
                filter,
                diagramState,
                level,
                isShared,
                tagIds,
                scopeEntities,
                customMetaDataFilters,
                diagramSetName,
                c4DiagramSetId,
                generationSource,
                readableSetIds: readableSetIds,
                filterBySets: true);
        }

        /// <summary>
        /// Runs the count procedure with the same filter set as the select, minus paging, ordering
        /// and owner, and returns the scalar count.
        /// </summary>
        private async Task<int> CountAllCoreAsync(
            string filter,
            int? diagramState,
            int? level,
            bool? isShared,
            List<int>? tagIds,
            List<KeyValuePair<int, int>>? scopeEntities,
            List<CustomMetaDataFilter>? customMetaDataFilters,
            string? diagramSetName,
            int? c4DiagramSetId,
            string? generationSource,
            IReadOnlyCollection<int>? readableSetIds,
            bool filterBySets)
        {
            // No connection is passed, so this call uses whatever connection handling
            // ExecuteScalarAsync applies.
            return await this.ExecuteScalarAsync<int>(BuildParameters(includeExtendedFilters: true), "cnfg_C4Diagrams_CountAll");

            DynamicParameters BuildParameters(bool includeExtendedFilters)
            {
                var queryParameters = new DynamicParameters();
                // Unlike the select core, orderBy is not sent here, so no Level-to-DiagramType
                // rewrite is needed.
                queryParameters.Add("@filter", filter);
                queryParameters.Add("@isShared", isShared);
                queryParameters.Add("@diagramState", diagramState);
                queryParameters.Add("@diagramType", level);
                IdArrayTableType.AddIdTable(queryParameters, readableSetIds, "readableC4DiagramSetIds");
                queryParameters.Add("@filterBySets", filterBySets);

                if (includeExtendedFilters)
                {
                    IdArrayTableType.AddIdTable(queryParameters, tagIds, "tagIds");
                    IntKeyValuePairArrayTableType.AddIntKeyValuePairTable(queryParameters, scopeEntities, "scopeEntities");
                    CustomMetaDataFilterTableType.AddCustomMetaDataFilters(queryParameters, customMetaDataFilters, "customMetaDataFilters");
                    queryParameters.Add("@diagramSetName", string.IsNullOrWhiteSpace(diagramSetName) ? null : diagramSetName);
                    queryParameters.Add("@c4DiagramSetId", c4DiagramSetId);
                    queryParameters.Add("@generationSource", string.IsNullOrWhiteSpace(generationSource) ? null : generationSource.Trim());
                }

                return queryParameters;
            }
        }

        /// <summary>
        /// Asks the procedure whether name is free within the given set; excludeId lets an existing
        /// diagram keep its own name during an edit.
        /// </summary>
        public virtual async Task<bool> IsNameAvailableAsync(
            string name,
            int? excludeId = null,
            int? c4DiagramSetId = null)
        {
            var parameters = new DynamicParameters();

            parameters.Add("@name", name, DbType.String);
            parameters.Add("@c4DiagramId", excludeId, DbType.Int32); // null = new row
            parameters.Add("@c4DiagramSetId", c4DiagramSetId, DbType.Int32);
            int result = await this.ExecuteScalarAsync<int>(parameters, "cnfg_C4Diagrams_IsNameAvailable");
            // Only a scalar of exactly 1 means available; 0 or any other value yields false.
            return result == 1;
        }

        /// <summary>
        /// Loads one diagram with its children from a multi-result call; returns null when the
        /// header result set is empty.
        /// </summary>
        public virtual async Task<C4DiagramModel> SelectByIdAsync(int c4DiagramId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramId", c4DiagramId);

            return await this.QueryMultipleAsync<C4DiagramModel>(parameters, "cnfg_C4Diagrams_SelectById",
                async grid =>
                {
                    var diagram = (await grid.ReadAsync<C4DiagramModel>()).FirstOrDefault();
                    // Returning here skips reading the child result sets, which is fine because
                    // the grid is only consumed inside this callback.
                    if (diagram == null) return null;
                    return await ReadDiagramChildrenAsync(grid, diagram);
                });
        }

        /// <summary>
        /// Reads two result sets in fixed order, node bindings then owners; swapping the reads
        /// would map rows to the wrong type.
        /// </summary>
        public virtual async Task<C4SetNavigationFacts> SelectNavigationFactsBySetAsync(int c4DiagramSetId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramSetId", c4DiagramSetId);

            return await this.QueryMultipleAsync<C4SetNavigationFacts>(parameters, "cnfg_C4DiagramSets_SelectNavigationFacts",
                async grid =>
                {
                    var facts = new C4SetNavigationFacts();
                    // Each result set is materialised into a list so the facts object holds no
                    // open reader.
                    facts.NodeBindings = (await grid.ReadAsync<C4NodeBindingFact>()).ToList();
                    facts.Owners = (await grid.ReadAsync<C4EntityOwnerFact>()).ToList();
                    return facts;
                });
        }

        /// <summary>
        /// Public inserts always send the model's DiagramState.
        /// </summary>
        public virtual async Task<C4DiagramModel> InsertAsync(C4DiagramModel diagram, Guid correlationId)
        {
            return await InsertInternalAsync(diagram, includeDiagramState: true, correlationId);
        }

        /// <summary>
        /// Sends every header field to the insert procedure and returns the created diagram with
        /// its child collections read from the same call.
        /// </summary>
        private async Task<C4DiagramModel> InsertInternalAsync(C4DiagramModel diagram, bool includeDiagramState, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@name", diagram.Name, DbType.String);
            parameters.Add("@description", diagram.Description, DbType.String);
            parameters.Add("@diagramType", (int)diagram.DiagramType, DbType.Int32);
            // When includeDiagramState is false the @diagramState parameter is left out entirely
            // rather than sent as null.
            if (includeDiagramState)
            {
                parameters.Add("@diagramState", (int)diagram.DiagramState, DbType.Int32);
            }
            parameters.Add("@c4DiagramSetId", diagram.C4DiagramSetId, DbType.Int32);
            parameters.Add("@scopeEntityType", diagram.ScopeEntityType, DbType.Int32);
            parameters.Add("@scopeEntityId", diagram.ScopeEntityId, DbType.Int32);
            parameters.Add("@diagramMode", (int)diagram.DiagramMode, DbType.Int32);
            parameters.Add("@isShared", diagram.IsShared, DbType.Boolean);
            parameters.Add("@ownerId", diagram.OwnerId, DbType.Int32);
            parameters.Add("@webSite", diagram.WebSite, DbType.String);
            parameters.Add("@generationKey", diagram.GenerationKey, DbType.String);
            parameters.Add("@isGenerated", diagram.IsGenerated, DbType.Boolean);
            // Converts the nullable enum to a nullable int so a missing subject type is sent as
            // null instead of a numeric value.
            parameters.Add("@subjectEntityType", diagram.SubjectEntityType.HasValue ? (int?)diagram.SubjectEntityType : null, DbType.Int32);
            parameters.Add("@subjectEntityId", diagram.SubjectEntityId, DbType.Int32);
            parameters.Add("@clonedFromC4DiagramId", diagram.ClonedFromC4DiagramId, DbType.Int32);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            // The insert procedure must return the created header followed by the four child
            // result sets that ReadDiagramChildrenAsync expects.
            return await this.QueryMultipleAsync<C4DiagramModel>(parameters, "cnfg_C4Diagrams_Insert",
                async grid =>
                {
                    // Single throws if the procedure returns no header row or more than one.
                    var created = (await grid.ReadAsync<C4DiagramModel>()).Single();
                    return await ReadDiagramChildrenAsync(grid, created);
                });
        }

        /// <summary>
        /// Looks up a diagram in one set by its generation key, returning the first matching row
        /// through QueryFirstOrDefaultAsync.
        /// </summary>
        public virtual async Task<C4DiagramModel> SelectByGenerationKeyAsync(int setId, string generationKey)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramSetId", setId);
            parameters.Add("@generationKey", generationKey);

            return await this.QueryFirstOrDefaultAsync<C4DiagramModel>(parameters, "cnfg_C4DiagramsByGenerationKey_Select");
        }

        /// <summary>
        /// Persists the diagram header fields and the diagram's CustomMetaDatas in one TransactionScope.
        /// </summary>
        public virtual async Task<C4DiagramModel> UpdateAsync(C4DiagramModel diagram, Guid correlationId)
        {
            // Unlike insert, DiagramState is always sent here, and no set or cloned-from id is
            // passed, so those are not changed by this call.
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramId", diagram.C4DiagramId);
            parameters.Add("@name", diagram.Name, DbType.String);
            parameters.Add("@description", diagram.Description, DbType.String);
            parameters.Add("@diagramType", (int)diagram.DiagramType, DbType.Int32);
            parameters.Add("@diagramState", (int)diagram.DiagramState, DbType.Int32);
            parameters.Add("@diagramMode", (int)diagram.DiagramMode, DbType.Int32);
            parameters.Add("@scopeEntityType", diagram.ScopeEntityType, DbType.Int32);
            parameters.Add("@scopeEntityId", diagram.ScopeEntityId, DbType.Int32);
            parameters.Add("@isShared", diagram.IsShared, DbType.Boolean);
            parameters.Add("@ownerId", diagram.OwnerId, DbType.Int32);
            parameters.Add("@webSite", diagram.WebSite, DbType.String);
            parameters.Add("@generationKey", diagram.GenerationKey, DbType.String);
            parameters.Add("@isGenerated", diagram.IsGenerated, DbType.Boolean);
            parameters.Add("@subjectEntityType", diagram.SubjectEntityType.HasValue ? (int?)diagram.SubjectEntityType : null, DbType.Int32);
            parameters.Add("@subjectEntityId", diagram.SubjectEntityId, DbType.Int32);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            // Wrap the UPDATE proc round-trip + the trailing CustomMetaData persistence in one
            // TransactionScope so a failure mid-pipeline cannot leave a Diagram updated without
            // its metadata.
            using var scope = new TransactionScope(
                TransactionScopeOption.Required,
                TransactionScopeAsyncFlowOption.Enabled);

            // The multi-result call runs inside the scope, so the header change is only committed
            // together with the metadata sync below.
            var result = await this.QueryMultipleAsync<C4DiagramModel>(parameters, "cnfg_C4Diagrams_Update",
                async grid =>
                {
                    // Single throws when the update procedure returns no row, which aborts before
                    // metadata is touched and lets the scope roll back.
                    var updated = (await grid.ReadAsync<C4DiagramModel>()).Single();
                    return await ReadDiagramChildrenAsync(grid, updated);
                });

            // Persist whatever CustomMetaDatas the model carries in one shot.
            // null  → preserve DB-loaded values;
            // empty → drop every prior entry.
            PersistC4CustomMetaDatas(diagram, correlationId);

            // If anything above throws, Complete is never reached and disposing the scope rolls
            // back both the header and metadata writes.
            scope.Complete();
            return result;
        }

        /// <summary>
        /// Reads the four child result sets in fixed order: boundaries, nodes, connectors, links;
        /// every procedure feeding this helper must emit them in that order.
        /// </summary>
        private static async Task<C4DiagramModel> ReadDiagramChildrenAsync(SqlMapper.GridReader grid, C4DiagramModel diagram)
        {
            diagram.Boundaries = (await grid.ReadAsync<C4DiagramBoundaryModel>()).ToList();
            diagram.Nodes = (await grid.ReadAsync<C4DiagramNodeModel>()).ToList();
            diagram.Connectors = (await grid.ReadAsync<C4DiagramConnectorModel>()).ToList();
            diagram.Links = (await grid.ReadAsync<C4DiagramLinkModel>()).ToList();
            return diagram;
        }

        /// <summary>
        /// Persist a fully-formed list of <see cref="C4DiagramModel.CustomMetaDatas"/>
        /// entries by syncing the per-row CustomValues and the C4Diagram-to-CustomMetaData join table.
        ///
        /// Entries with a CustomMetaDataId get their CustomValues re-synced; values new to the
        /// diagram are joined, and values present in the database but missing from the supplied
        /// list are removed from the join table.
        /// </summary>
        private void PersistC4CustomMetaDatas(C4DiagramModel diagram, Guid correlationId)
        {
            // null = preserve DB-loaded values (diagram caller didn't load metadata at all).
            // empty + non-null = explicit clear (caller asked for "no metadata on this diagram").
            if (diagram.CustomMetaDatas == null)
                return;

            // Both accessors are built from this instance's connection string and user, so their
            // writes use the same database and audit user.
            var metadata = new CustomMetaDatas(connectionString, currentUser);
            var values   = new CustomValues(connectionString, currentUser);

            // A null result from the lookup is treated as no existing metadata, which makes every
            // input value count as newly added.
            var dbCustomMetaDatas = metadata.SelectByC4DiagramId(diagram.C4DiagramId) ?? new List<CustomMetaData>();
            // The ids of values already joined to the diagram form the "before" side of the set
            // difference below.
            var dbValueIds        = GetCustomValueIds(dbCustomMetaDatas);
            var dbValueDataTypes  = BuildValueDataTypeLookup(dbCustomMetaDatas);
            // Collects the value ids that exist after syncing, the "after" side of the difference.
            var inputValueIds     = new HashSet<int>();

            foreach (var customMetaData in diagram.CustomMetaDatas)
            {
                // Entries without a CustomMetaDataId are skipped, so their values never enter
                // inputValueIds and any matching joined values get unjoined below.
                if (customMetaData?.CustomMetaDataId == null) continue;

                // Wipe per-row values for the parent CustomMetaData before re-syncing the
                // full per-row set.
                var normalizedMetaData = values.WithoutTransaction_DeleteCustomValuesForCustomMetadataDynamic(
                    customMetaData,
                    correlationId);

                // The ids returned after this insert-or-update are what gets compared with the
                // database, so ids created here count as added.
                var synchronizedCustomMetaData = values.WithoutTransaction_InsertOrUpdateCustomValuesForCustomMetadataDynamic(
                    normalizedMetaData,
                    correlationId);

                // A synced entry with null CustomValues contributes no ids, so any of its
                // previously joined values are removed.
                if (synchronizedCustomMetaData.CustomValues != null)
                {
                    foreach (var customValue in synchronizedCustomMetaData.CustomValues)
                    {
                        if (customValue?.CustomValueId != null)
                        {
                            inputValueIds.Add(customValue.CustomValueId.Value);
                        }
                    }
                }
            }

            // Added entries: in input but not yet joined to the diagram.
            foreach (var addedValueId in inputValueIds.Except(dbValueIds))
            {
                // Example: database ids {10, 11} and input ids {11, 12} join only 12 here.
                metadata.UpsertCustomFieldInC4Diagram(
                    addedValueId,
                    diagram.C4DiagramId,
                    true,
                    correlationId);
            }

            // Removed entries: in DB but missing from input. Unjoin them from the diagram; if the
            // definition is primitive, also hard-delete the per-row CustomValue so it stops showing
            // the stale value.
            foreach (var removedValueId in dbValueIds.Except(inputValueIds))
            {
                // With the same example, value 10 is unjoined here while 11 stays untouched.
                metadata.DeleteCustomFieldFromC4Diagram(
                    removedValueId,
                    diagram.C4DiagramId,
                    correlationId);

                // Values whose type is Image, URL or Site are only unjoined and keep their
                // CustomValue row; a value id missing from the type lookup is also kept.
                if (dbValueDataTypes.TryGetValue(removedValueId, out var removedDataType)
                    && removedDataType != CustomMetaDataType.Image
                    && removedDataType != CustomMetaDataType.Link
                    && removedDataType != CustomMetaDataType.Site)
                {
                    // Every other removed value is hard-deleted by id after it has been unjoined.
                    values.DeleteHard(
                        new CustomValue { CustomValueId = removedValueId },
                        correlationId);
                }
            }
        }

        /// <summary>
        /// Builds the set of value ids already present; null input or null CustomValues lists yield
        /// no ids.
        /// </summary>
        private static HashSet<int> GetCustomValueIds(IEnumerable<CustomMetaData> customMetaDatas)
        {
            var ids = new HashSet<int>();
            if (customMetaDatas == null) return ids;

            foreach (var cmd in customMetaDatas)
            {
                var values = cmd.CustomValues ?? Enumerable.Empty<CustomValue>();
                foreach (var v in values)
                {
                    // Values without an id are ignored, so they can never be treated as removed.
                    if (v.CustomValueId.HasValue) ids.Add(v.CustomValueId.Value);
                }
            }
            return ids;
        }

        /// <summary>
        /// If one value id appears under several definitions, GroupBy keeps first-seen order and
        /// the first definition's DataType wins.
        /// </summary>
        private static Dictionary<int, CustomMetaDataType> BuildValueDataTypeLookup(IEnumerable<CustomMetaData> customMetaDatas)
        {
            // Maps each per-row CustomValue.Id → its parent definition's DataType so the
            // delete loop can decide whether to also hard-delete the per-row entry.
            return customMetaDatas
                .SelectMany(cmd => (cmd.CustomValues ?? Enumerable.Empty<CustomValue>())
                    .Where(v => v.CustomValueId.HasValue)
                    .Select(v => new { CustomValueId = v.CustomValueId!.Value, cmd.DataType }))
                .GroupBy(x => x.CustomValueId)
                .ToDictionary(g => g.Key, g => g.First().DataType);
        }

        /// <summary>
        /// Deletes a diagram through one procedure inside a TransactionScope; with Required it
        /// joins a caller's ambient transaction instead of committing on its own.
        /// </summary>
        public virtual async Task DeleteAsync(int c4DiagramId, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramId", c4DiagramId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            // Async flow is enabled so the ambient transaction stays attached across the await
            // below.
            using var scope = new TransactionScope(
                TransactionScopeOption.Required,
                TransactionScopeAsyncFlowOption.Enabled);

            // Any exception skips Complete, and the scope's disposal rolls back the delete.
            await this.ExecuteAsync(parameters, "cnfg_C4Diagrams_Delete");

            scope.Complete();
        }

        /// <summary>
        /// Transitions a Work-in-Progress C4 diagram to Published.
        /// </summary>
        public virtual async Task<C4DiagramModel> PromoteAsync(int c4DiagramId, Guid correlationId)
        {
            // Sends only the id and audit fields; the procedure decides the state change and
            // returns the promoted diagram with its children.
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramId", c4DiagramId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            // Same scope pattern as UpdateAsync, but there is no metadata step, so the scope
            // guards only the promote procedure.
            using var scope = new TransactionScope(
                TransactionScopeOption.Required,
                TransactionScopeAsyncFlowOption.Enabled);

            var result = await this.QueryMultipleAsync<C4DiagramModel>(parameters, "cnfg_C4Diagrams_Promote",
                async grid =>
                {
                    // Single throws when the promote procedure returns no header row, so a failed
                    // promotion surfaces as an exception rather than null.
                    var promoted = (await grid.ReadAsync<C4DiagramModel>()).Single();
                    return await ReadDiagramChildrenAsync(grid, promoted);
                });

            // Commits only after the result and all child sets have been read.
            scope.Complete();
            return result;
        }

        /// <summary>
        /// Lists where a service appears as a diagram node, one usage model per row returned.
        /// </summary>
        public virtual async Task<List<C4DiagramUsageModel>> SelectServiceUsageByServiceIdAsync(int serviceId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@serviceId", serviceId);
            return await this.QueryAsync<C4DiagramUsageModel>(parameters, "cnfg_C4DiagramNodes_SelectUsageByServiceId");
        }

        /// <summary>
        /// Lists diagram node usages for the given system id through the system-usage procedure.
        /// </summary>
        public virtual async Task<List<C4DiagramUsageModel>> SelectActorUsageBySystemIdAsync(int systemId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@systemId", systemId);
            return await this.QueryAsync<C4DiagramUsageModel>(parameters, "cnfg_C4DiagramNodes_SelectUsageBySystemId");
        }

        /// <summary>
        /// Lists diagram node usages for the given endpoint id.
        /// </summary>
        public virtual async Task<List<C4DiagramUsageModel>> SelectEndPointUsageByEndPointIdAsync(int endPointId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@endPointId", endPointId);
            return await this.QueryAsync<C4DiagramUsageModel>(parameters, "cnfg_C4DiagramNodes_SelectUsageByEndPointId");
        }

        /// <summary>
        /// Inserts one connector between two nodes of a diagram and returns the stored row, which
        /// must be exactly one.
        /// </summary>
        public virtual async Task<C4DiagramConnectorModel> InsertConnectorAsync(C4DiagramConnectorModel connector, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramId", connector.C4DiagramId);
            parameters.Add("@sourceC4DiagramNodeId", connector.SourceC4DiagramNodeId);
            parameters.Add("@targetC4DiagramNodeId", connector.TargetC4DiagramNodeId);
            parameters.Add("@label", connector.Label, DbType.String);
            parameters.Add("@protocol", connector.Protocol, DbType.String);
            parameters.Add("@direction", connector.Direction, DbType.String);
            // RelOrder is sent as a string parameter, as are label, protocol and direction.
            parameters.Add("@relOrder", connector.RelOrder, DbType.String);
            parameters.Add("@x1", connector.X1);
            parameters.Add("@y1", connector.Y1);
            parameters.Add("@x2", connector.X2);
            parameters.Add("@y2", connector.Y2);
            parameters.Add("@isBidirectional", connector.IsBidirectional);
            parameters.Add("@isDashed", connector.IsDashed);
            parameters.Add("@messageTypeId", connector.MessageTypeId);
            parameters.Add("@generationSource", connector.GenerationSource, DbType.String);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            // QuerySingleAsync requires exactly one returned row; zero or several rows throw.
            return await this.QuerySingleAsync<C4DiagramConnectorModel>(parameters, "cnfg_C4DiagramConnectors_Insert");
        }

        /// <summary>
        /// Updates a connector by its own id, sending the same field set as insert except the
        /// diagram id.
        /// </summary>
        public virtual async Task<C4DiagramConnectorModel> UpdateConnectorAsync(C4DiagramConnectorModel connector, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            // No diagram id is passed, so the connector stays attached to the diagram it already
            // belongs to.
            parameters.Add("@c4DiagramConnectorId", connector.C4DiagramConnectorId);
            parameters.Add("@sourceC4DiagramNodeId", connector.SourceC4DiagramNodeId);
            parameters.Add("@targetC4DiagramNodeId", connector.TargetC4DiagramNodeId);
            parameters.Add("@label", connector.Label, DbType.String);
            parameters.Add("@protocol", connector.Protocol, DbType.String);
            parameters.Add("@direction", connector.Direction, DbType.String);
            parameters.Add("@relOrder", connector.RelOrder, DbType.String);
            parameters.Add("@x1", connector.X1);
            parameters.Add("@y1", connector.Y1);
            parameters.Add("@x2", connector.X2);
            parameters.Add("@y2", connector.Y2);
            parameters.Add("@isBidirectional", connector.IsBidirectional);
            parameters.Add("@isDashed", connector.IsDashed);
            parameters.Add("@messageTypeId", connector.MessageTypeId);
            parameters.Add("@generationSource", connector.GenerationSource, DbType.String);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            // The updated row is read back, so the caller receives the values as stored.
            return await this.QuerySingleAsync<C4DiagramConnectorModel>(parameters, "cnfg_C4DiagramConnectors_Update");
        }

        /// <summary>
        /// Deletes a single connector by id and returns nothing.
        /// </summary>
        public virtual async Task DeleteConnectorAsync(int connectorId, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramConnectorId", connectorId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            await this.ExecuteAsync(parameters, "cnfg_C4DiagramConnectors_Delete");
        }

        /// <summary>
        /// Deletes every connector of one diagram in one procedure call.
        /// </summary>
        public virtual async Task DeleteConnectorsByDiagramIdAsync(int c4DiagramId, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramId", c4DiagramId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            await this.ExecuteAsync(parameters, "cnfg_C4DiagramConnectorsByC4DiagramId_Delete");
        }

        // Tag bindings for C4Diagram.

        public virtual async Task<List<Tag>> GetTagsByC4DiagramIdAsync(int c4DiagramId)
        {
            // Tag bindings are stored against a shared item id plus ItemType, so the C4Diagram
            // type is always sent to keep ids from other item kinds out.
            var parameters = new DynamicParameters();
            parameters.Add("@itemId", c4DiagramId);
            parameters.Add("@itemType", (int)ConfigItemTypes.C4Diagram);
            parameters.Add("@includeDeleted", false);
            return await this.QueryAsync<Tag>(parameters, "cnfg_Tags_SelectByItemId");
        }

        /// <summary>
        /// Binds one tag to the diagram through the generic tag-item procedure.
        /// </summary>
        public virtual async Task InsertTagInC4DiagramAsync(int tagId, int c4DiagramId, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@tagId", tagId);
            parameters.Add("@itemId", c4DiagramId);
            parameters.Add("@itemType", (int)ConfigItemTypes.C4Diagram);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            await this.ExecuteAsync(parameters, "cnfg_TagsInItems_Insert");
        }

        /// <summary>
        /// Removes one tag binding for this diagram only.
        /// </summary>
        public virtual async Task DeleteTagInC4DiagramAsync(int tagId, int c4DiagramId, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@tagId", tagId);
            parameters.Add("@itemId", c4DiagramId);
            parameters.Add("@itemType", (int)ConfigItemTypes.C4Diagram);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            await this.ExecuteAsync(parameters, "cnfg_TagsInItems_Delete");
        }

        /// <summary>
        /// Removes every tag binding of this diagram in one call.
        /// </summary>
        public virtual async Task DeleteAllTagsInC4DiagramAsync(int c4DiagramId, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@itemId", c4DiagramId);
            parameters.Add("@itemType", (int)ConfigItemTypes.C4Diagram);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            await this.ExecuteAsync(parameters, "cnfg_TagsInItems_DeleteByItem");
        }

        /// <summary>
        /// Replaces the tag set by deleting all bindings and then inserting each id in order; an
        /// empty tagIds leaves the diagram with no tags.
        /// </summary>
        public virtual async Task ReplaceTagsInC4DiagramAsync(int c4DiagramId, IEnumerable<int> tagIds, Guid correlationId)
        {
            using var transaction = new TransactionScope(TransactionScopeOption.Required, TransactionScopeAsyncFlowOption.Enabled);
            // The delete must run first, so ids that are already bound are inserted fresh rather
            // than colliding with old bindings.
            await this.DeleteAllTagsInC4DiagramAsync(c4DiagramId, correlationId);
            // Inserts run one at a time inside the TransactionScope, so if one throws, the earlier
            // delete and inserts are rolled back.
            foreach (var tagId in tagIds)
            {
                await this.InsertTagInC4DiagramAsync(tagId, c4DiagramId, correlationId);
            }
            transaction.Complete();
        }

        /// <summary>
        ///   Returns the Map objects and relations aggregated from C4 diagrams; returns empty
        ///   lists when the stored procedure does not exist.
        /// </summary>
        public virtual async Task<(List<MapObject> Objects, List<MapRelation> Relations)> SelectMapRelationsAsync()
        {
            try
            {
                return await QueryMultipleAsync(
                    new DynamicParameters(),
                    "cnfg_C4Diagrams_SelectMapRelations",
                    async grid =>
                    {
                        var objects = (await grid.ReadAsync<MapObject>()).ToList();
                        var relations = (await grid.ReadAsync<MapRelation>()).ToList();
                        return (objects, relations);
                    });
            }
            catch (global::Microsoft.Data.SqlClient.SqlException ex) when (ex.Message.Contains("Could not find stored procedure 'cnfg_C4Diagrams_SelectMapRelations'", StringComparison.OrdinalIgnoreCase))
            {
                // With the procedure absent, the map simply shows nothing rather than failing.
                return (new List<MapObject>(), new List<MapRelation>());
            }
        }
    }
}
